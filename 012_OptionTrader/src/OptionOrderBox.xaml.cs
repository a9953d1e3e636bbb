/*
 * Confirms and sends option, futures and stock orders from a WPF panel. Rows arrive through
 * framework messages, appear in an editable grid with generated description sentences, and drive
 * the point, used-margin, market-value and excess-equity figures. AddOrderData adds rows and
 * LoadSlicedSetting then gives them iceberg defaults, while rows' PriceChanged_Ins events call
 * UpdatePointAndMargin, whose Equity text CalcCost parses back. The radio buttons switch
 * Common.newOrderType between single mode and combined mode. In single mode NewOrder sends each
 * detail row, tagging it from the dict_ fields; in combined mode ChangeNewOrderTypeSetting inserts
 * a synthetic spread row at index 0 and NewOrderSpread sends one spread order. Submission runs
 * account, exchange, product-type, market-order and stock-position checks in that order, and
 * message registrations are released when the hosting window raises Closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using static I4Framework.Define;
using TCTradeWrapperAPILib;
using System.ComponentModel;
using System.Timers;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using System.Runtime.Remoting.Messaging;
using System.Windows.Threading;

namespace OptionTrader
{
    public partial class OptionOrderBox : UserControl
    {
        /// <summary>
        /// Owner for the message dialogs, and the window closed after an exchange or position check
        /// fails. When it is null, dialogs fall back to the application's main window and nothing
        /// is closed.
        /// </summary>
        public Window parent_window;
        /// <summary>
        /// Rows bound to the grid. In single mode these are the rows kept by AddOrderData. In
        /// combined mode ChangeNewOrderTypeSetting puts a synthetic spread row at index 0 ahead of
        /// the leg rows, and NewOrderSpread reads its order fields from that position.
        /// </summary>
        private ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        /// <summary>
        /// This box's own point, margin and market-value figures, which its panels bind to; the
        /// opener may fill them before the box is shown.
        /// </summary>
        public SOData sodata = new SOData();

        /// <summary>
        /// Group identifiers written by btn_submit_Click from rows whose IsDetail is false.
        /// NewOrder reads them when it builds the GroupID of detail rows with the same Group
        /// number. Entries are overwritten on each submit and never removed.
        /// </summary>
        private Dictionary<int, string> dict_uid = new Dictionary<int, string>();
        /// <summary>
        /// Quantity of the group's non-detail row. A zero quantity makes NewOrder leave GroupID
        /// unset for that group's rows.
        /// </summary>
        private Dictionary<int, int> dict_qty = new Dictionary<int, int>();
        /// <summary>
        /// The group's StrikePrice_SetPRIADJ text, written as the PRICE part of the GroupID. An
        /// empty text also leaves GroupID unset.
        /// </summary>
        private Dictionary<int, string> dict_price = new Dictionary<int, string>();

        /// <summary>
        /// With type 0 the box listens for OptionTrader_AddOrderData, and with type 1 for
        /// OptionTrader_AddOrderData2, so each box receives rows from only one of the two groups.
        /// Any other value registers for neither of them.
        /// </summary>
        public OptionOrderBox(int type = 0)
        {
            InitializeComponent();

            // Because the grid is bound to the observable collection, later Add, Insert, Remove
            // and Clear calls on orderDatas refresh the grid without further code.
            myDataGrid.ItemsSource = orderDatas;
            // Both panels bind to sodata, which UpdatePointAndMargin and OptionOrderBox_Loaded
            // write to.
            this.stackPanel.DataContext = sodata;
            this.stackPanel2.DataContext = sodata;

            // The label resources contain a [DollarSign] placeholder, which is replaced with the
            // application's currency sign.
            text_EquityText.Text = Func.GetResource("OptionTrader.k1026").ToString().Replace("[DollarSign]", Common.DollarSign);
            text_ExcessEquityText.Text = Func.GetResource("OptionTrader.k1027").ToString().Replace("[DollarSign]", Common.DollarSign);
            
            // Any selection is cleared right after it happens, so grid rows do not stay
            // highlighted. The clear is posted to the dispatcher so that it runs after the current
            // selection change has finished, not inside its handler.
            this.myDataGrid.SelectionChanged += delegate (object obj, SelectionChangedEventArgs e)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    myDataGrid.UnselectAll();
                }));
            };

            // Excess equity, market-value visibility and the window Closing hook are set up on
            // Loaded. Window.GetWindow finds a window only once the control sits in one.
            this.Loaded += new RoutedEventHandler(OptionOrderBox_Loaded);
            this.btn_submit.Click += new RoutedEventHandler(btn_submit_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            if (type == 0)
                Func.RegisterMessage(this, "OptionTrader_AddOrderData");
            else if (type == 1)
                Func.RegisterMessage(this, "OptionTrader_AddOrderData2");
            
            // These four groups are registered whatever the type argument is. OnFrameworkMessageEx
            // dispatches on the group name.
            Func.RegisterMessage(this, "OptionTrader_CalcCost");
            Func.RegisterMessage(this, "OptionTrader_ShowHidePriceColumn_OrderBox");
            Func.RegisterMessage(this, "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
            Func.RegisterMessage(this, "OptionTrader_UpdateMarginData");


            // Counts the analysis rows in the shared Common.orderDatas list. With one or no such
            // row, the single/combined choice stays hidden.
            int cnt = 0;
            foreach (OrderData od in Common.orderDatas)
            {
                if (od.IsAnalysis)
                    cnt++;
            }

            // The single/combined panel is shown only when all of these hold: scenarioType is 1,
            // scenarioSelect is in array_spread, the build is not the ETF version or IsSSE is
            // true, spread orders are enabled, and there is more than one analysis row. For
            // example, scenarioType 1 with two analysis rows but enable_spread_order false
            // collapses the panel.
            if (Common.scenarioType == 1 && Common.array_spread.Contains(Common.scenarioSelect))
            {
                if (Common.is_ETF_Ver == false || Common.IsSSE)
                {
                    if (Common.enable_spread_order && cnt > 1)
                        stackPanel_newOrderType.Visibility = System.Windows.Visibility.Visible;
                    else
                        stackPanel_newOrderType.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    stackPanel_newOrderType.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
                stackPanel_newOrderType.Visibility = System.Windows.Visibility.Collapsed;


            // Under the Dark extended resources, the three group boxes take the OptionTrader_Group
            // style. If that resource lookup returns null, the default styles stay.
            if (Common.strAppExtendedResources == "Dark")
            {
                object gs = Func.GetResource("OptionTrader_Group", null);
                if (gs != null)
                {
                    groupBox_description.Style = gs as Style;
                    groupBox_cost.Style = gs as Style;
                    groupBox_equity.Style = gs as Style;
                }
            }

            // Visibility of the used-margin panel comes from a persistent global setting that
            // defaults to "1". The panel is shown unless the stored value is something other than
            // "1".
            if (Func.GetAppGlobalPermanentData("OptionTrader_ShowUsedMargin", "1") == "1")
                stackPanel_equity.Visibility = Visibility.Visible;
            else
                stackPanel_equity.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Picks or sums ExcessEquity for the logged-in account from Order.Common.marginData and
        /// shows it with the N format. Without a logged-in account the text is left unchanged.
        /// </summary>
        private void UpdateExcessEquity()
        {
            try
            {
                if(Common.m_trade_account != null)
                {
                    // Margin rows and account groups are both keyed by the "BrokerID-Account"
                    // string, so this composite is the lookup key throughout.
                    string brokerAccount = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                    // Starts at zero. An account with no margin row, or whose row carries the
                    // long.MinValue marker, therefore shows zero.
                    decimal ExcessEquity = 0;
                    // When the account has an entry in accountGroupDetail, the figure is the sum
                    // over the member accounts listed there. Otherwise it is the account's own
                    // value.
                    if (AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                    {
                        foreach (string ba in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                        {
                            // Blank member entries in the group list are skipped.
                            if (!string.IsNullOrWhiteSpace(ba))
                            {
                                // First counts this member's margin rows. With more than one row,
                                // only the row in Order.Common.BaseCurrencyString is used; with
                                // exactly one row, that row is used whatever its currency. For
                                // example, one base-currency row and one row in another currency
                                // give cnt 2, so only the base-currency row is added.
                                int cnt = 0;
                                foreach (Order.MarginData md in Order.Common.marginData)
                                {
                                    if ((md.BrokerID + "-" + md.Account) == ba)
                                        cnt++;
                                }

                                // The second pass picks the row. It needs the complete count from
                                // the first pass, which is why the margin list is walked twice.
                                foreach (Order.MarginData md in Order.Common.marginData)
                                {
                                    if (cnt > 1)
                                    {
                                        if ((md.BrokerID + "-" + md.Account) == ba && md.CurrencyToClient == Order.Common.BaseCurrencyString)
                                        {
                                            // long.MinValue marks a missing value and is not
                                            // added. The break still ends the search, so a later
                                            // row for the same member is not tried.
                                            if (md.ExcessEquity != long.MinValue)
                                            {
                                                // Group members accumulate: members with 1,000 and
                                                // 2,500 show 3,500.
                                                ExcessEquity += md.ExcessEquity;
                                            }
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if ((md.BrokerID + "-" + md.Account) == ba)
                                        {
                                            if (md.ExcessEquity != long.MinValue)
                                            {
                                                ExcessEquity += md.ExcessEquity;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Uses the same row choice as the group branch, but assigns instead of
                        // adding, so only one margin row contributes.
                        if (!string.IsNullOrWhiteSpace(brokerAccount))
                        {
                            int cnt = 0;
                            foreach (Order.MarginData md in Order.Common.marginData)
                            {
                                if ((md.BrokerID + "-" + md.Account) == brokerAccount)
                                    cnt++;
                            }

                            foreach (Order.MarginData md in Order.Common.marginData)
                            {
                                if (cnt > 1)
                                {
                                    if ((md.BrokerID + "-" + md.Account) == brokerAccount && md.CurrencyToClient == Order.Common.BaseCurrencyString)
                                    {
                                        if (md.ExcessEquity != long.MinValue)
                                        {
                                            ExcessEquity = md.ExcessEquity;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((md.BrokerID + "-" + md.Account) == brokerAccount)
                                    {
                                        if (md.ExcessEquity != long.MinValue)
                                        {
                                            ExcessEquity = md.ExcessEquity;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    text_ExcessEquity.Text = ExcessEquity.ToString("N");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with their stack trace, and the previous text stays in
                // place.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs once the control is in a window. It refreshes excess equity, shows the market-value
        /// panel when any row symbol starts with TC.S., and hooks the window's Closing event so the
        /// message registrations are released.
        /// </summary>
        private void OptionOrderBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateExcessEquity();
                bool hasStock = false;
                foreach (OrderData od in orderDatas)
                {
                    // This only turns the panel on. UpdatePointAndMargin is what recomputes
                    // visibility from the rows and can hide it again.
                    if (od.Symbol.StartsWith("TC.S."))
                    {
                        hasStock = true;
                        break;
                    }
                }
                if (hasStock)
                    sodata.MarketValueVisibility = Visibility.Visible;

                Window win = Window.GetWindow(this);
                // If the control is not hosted in a Window, no Closing handler is attached and
                // Win_Closing does not run for it.
                if (win != null)
                    win.Closing += new System.ComponentModel.CancelEventHandler(Win_Closing);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
                
        /// <summary>
        /// 讀取處理方式
        /// </summary>
        private void LoadSlicedSetting()
        {
            // Sets each row's disclose (iceberg) quantity and type. OnFrameworkMessageEx calls
            // this after AddOrderData because it iterates orderDatas, so the rows must already be
            // in the collection.
            try
            {
                // With scenarioType 1 no file is read. Each row's disclose increment and quantity
                // default to its QtyIncrement with type 0, and the method returns.
                if (Common.scenarioType == 1)
                {
                    foreach (OrderData od in orderDatas)
                    {
                        od.DiscloseQtyIncrement = od.QtyIncrement;
                        od.DiscloseQtyType = 0;
                        od.DiscloseQty = od.QtyIncrement;
                    }
                    return;
                }

                string BrokerAcc = "";
                // Without a logged-in account the file lookup is skipped, and rows keep their
                // current disclose settings.
                if (Common.m_trade_account != null)
                    BrokerAcc = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                else
                    return;

                // Two files are tried in this order: SlicedSetting.ini, then
                // SlicedSetting_default.ini. Both are looked for in AppManagerPath when it is set,
                // and in AppRootPath otherwise.
                List<string> List_Path = new List<string>();
                if (Prop.AppManagerPath != "")
                {
                    List_Path.Add(Prop.AppManagerPath + "SlicedSetting.ini");
                    List_Path.Add(Prop.AppManagerPath + "SlicedSetting_default.ini");
                }
                else
                {
                    List_Path.Add(Prop.AppRootPath + "SlicedSetting.ini");
                    List_Path.Add(Prop.AppRootPath + "SlicedSetting_default.ini");
                }
                
                foreach (OrderData od in orderDatas)
                {
                    // res becomes true once a file yields a value for this row. The second file is
                    // consulted only when the first is missing or has no matching entry.
                    bool res = false;
                    foreach (string strPath in List_Path)
                    {
                        if (!res)
                        {
                            if (File.Exists(strPath))
                            {
                                // Sections are account keys. When the account has no section in
                                // this file, the ALL section is read instead.
                                string[] accounts = Common.ReadSections(strPath);
                                if (!accounts.Contains(BrokerAcc))
                                    BrokerAcc = "ALL";

                                // Only the section whose name equals BrokerAcc exactly is read.
                                foreach (string s in accounts)
                                {
                                    if (s == BrokerAcc)
                                    {
                                        string[] myKeys = Common.ReadKeys(s, strPath);
                                        // A symbol with more than four dot-separated parts also
                                        // gets a wildcard key built from its first four parts, so
                                        // A.B.C.D.E.F becomes A.B.C.D.*. A shorter symbol uses the
                                        // symbol itself.
                                        string sym = od.Symbol;
                                        string[] tmp = od.Symbol.Split('.');
                                        if (tmp.Length > 4)
                                        {
                                            sym = tmp[0] + "." + tmp[1] + "." + tmp[2] + "." + tmp[3] + ".*";
                                        }

                                        // Within a section the lookup order is the exact symbol,
                                        // then the wildcard key, then a product-type key. The
                                        // first key present supplies the value.
                                        string value = null;
                                        if (myKeys.Contains(od.Symbol))
                                        {
                                            value = Common.ReadValue(s, od.Symbol, strPath, null);
                                        }
                                        else if (myKeys.Contains(sym))
                                        {
                                            value = Common.ReadValue(s, sym, strPath, null);
                                        }
                                        else
                                        {
                                            // The product-type key comes from the symbol prefix.
                                            // TC.F. gives FUTURE and TC.O. gives OPTION. TC.S. is
                                            // split by GetBondsType into STOCK, BOND or one of two
                                            // literal prefix keys. Other cases leave type empty.
                                            string type = "";
                                            if (od.Symbol.StartsWith("TC.F."))
                                                type = "FUTURE";
                                            else if (od.Symbol.StartsWith("TC.O."))
                                                type = "OPTION";
                                            else if (od.Symbol.StartsWith("TC.S."))
                                            {
                                                string bont = QuasaVan.Util.GetBondsType(od.Symbol);
                                                if (bont == "")
                                                    type = "STOCK";
                                                else if (bont == "0")
                                                    type = "BOND";
                                                else if (bont == "1")
                                                {
                                                    // When GetBondsType returns "1", the key is
                                                    // whichever of the two literal prefixes the symbol
                                                    // contains.
                                                    if (od.Symbol.Contains("TC.S.SSE.204"))
                                                        type = "TC.S.SSE.204";
                                                    else if (od.Symbol.Contains("TC.S.SZSE.131"))
                                                        type = "TC.S.SZSE.131";
                                                }
                                            }

                                            if (Array.Exists(myKeys, element => element == type))
                                            {
                                                value = Common.ReadValue(s, type, strPath, null);
                                            }
                                        }

                                        // A found value ends the search for this row even if it
                                        // holds neither QTY nor TYPE, because res is set before
                                        // parsing.
                                        if (value != null)
                                        {
                                            res = true;
                                            // The value is a comma-separated list of NAME:number
                                            // pairs. QTY sets DiscloseQty and TYPE sets
                                            // DiscloseQtyType, as in QTY:5,TYPE:0. Unknown names
                                            // and numbers that fail to parse are ignored. A pair
                                            // without a colon makes dic[1] throw; the catch then
                                            // ends the method and later rows are left untouched.
                                            foreach (string str in value.Split(','))
                                            {
                                                string[] dic = str.Split(':');
                                                if (dic[0] == "QTY")
                                                {
                                                    int qty = 0;
                                                    if (int.TryParse(dic[1], out qty))
                                                    {
                                                        od.DiscloseQty = qty;
                                                    }
                                                }
                                                else if (dic[0] == "TYPE")
                                                {
                                                    int type = 0;
                                                    if (int.TryParse(dic[1], out type))
                                                    {
                                                        od.DiscloseQtyType = type;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops processing of the remaining rows and is only logged.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unregisters both AddOrderData groups whatever type the constructor was given. It then
        /// sets EnableOrderType2 back to true on every row, undoing the change AddOrderData made
        /// when it took the rows, and shows their prices.
        /// </summary>
        private void Win_Closing(object sender, CancelEventArgs e)
        {
            Func.UnRegisterMessage(this, "OptionTrader_AddOrderData");
            Func.UnRegisterMessage(this, "OptionTrader_AddOrderData2");
            Func.UnRegisterMessage(this, "OptionTrader_CalcCost");
            Func.UnRegisterMessage(this, "OptionTrader_ShowHidePriceColumn_OrderBox");
            Func.UnRegisterMessage(this, "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
            Func.UnRegisterMessage(this, "OptionTrader_UpdateMarginData");

            foreach (OrderData od in orderDatas)
            {
                od.EnableOrderType2 = true;
                od.SetShowPrice(true);
            }
        }

        /// <summary>
        /// Closes the hosting OptionOrderBoxWindow with a false result. Any other parent is left
        /// open.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OptionOrderBoxWindow win = this.Parent as OptionOrderBoxWindow;
                if (win != null)
                {
                    try
                    {
                        // Setting DialogResult closes a window opened with ShowDialog. On a window
                        // opened another way WPF throws InvalidOperationException, so the catch
                        // falls back to Close.
                        win.DialogResult = false;
                    }
                    catch (Exception)
                    {
                        win.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Validates the rows and then sends them. The checks run in this order: login, exchange,
        /// account product type, market-order support, stock sell position. A failed check shows a
        /// dialog and returns before any order is sent. Orders go out through NewOrderSpread in
        /// combined spread mode, or through NewOrder for each detail row otherwise, and the host
        /// window then closes with a true result.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No logged-in account: the dialog is a message with both buttons hidden, owned by
                // the main window, and nothing is sent.
                if (Common.m_trade_account == null)
                {
                    QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(true) { Owner = Application.Current.MainWindow };
                    dlg.btn_ok.Visibility = Visibility.Hidden;
                    dlg.btn_no.Visibility = Visibility.Hidden;
                    dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString();
                    dlg.ShowDialog();
                    return;
                }

                
                // The exchange is the third dot-separated part of the symbol, for example EX in
                // TC.O.EX.P, and it must be in Common.OrderExchange. A failure also closes
                // parent_window. A symbol with fewer than three parts throws; the catch logs it
                // and returns.
                foreach (OrderData od in orderDatas.ToList())
                {
                    try
                    {
                        string exchange = od.Symbol.Split('.')[2];
                        if (!Common.OrderExchange.Contains(exchange))
                        {
                            QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                            if (parent_window != null)
                                dlg.Owner = parent_window;
                            else
                                dlg.Owner = Application.Current.MainWindow;
                            dlg.btn_no.Visibility = Visibility.Hidden;
                            dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1406", "Account can not trade in this exchange.").ToString();
                            dlg.ShowDialog();

                            if (parent_window != null)
                                parent_window.Close();

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        return;
                    }
                }

                // The product type must match a letter in the account's AccountType: symbols
                // starting with TC.S need S, TC.F need F and TC.O need O. Other prefixes pass
                // unchecked. Unlike the exchange check, a failure here does not close
                // parent_window.
                foreach (OrderData od in orderDatas.ToList())
                {
                    string msg = "";
                    if(od.Symbol.StartsWith("TC.S"))
                    {
                        if(!Common.m_trade_account.AccountType.Contains("S"))
                        {
                            msg = Func.GetResource("OptionTrader.NotSupportStock", "Account not support STOCK").ToString();
                        }
                    }
                    else if (od.Symbol.StartsWith("TC.F"))
                    {
                        if (!Common.m_trade_account.AccountType.Contains("F"))
                        {
                            msg = Func.GetResource("OptionTrader.NotSupportFuture", "Account not support FUTURE").ToString();
                        }
                    }
                    else if (od.Symbol.StartsWith("TC.O"))
                    {
                        if (!Common.m_trade_account.AccountType.Contains("O"))
                        {
                            msg = Func.GetResource("OptionTrader.NotSupportOption", "Account not support OPTION").ToString();
                        }
                    }
                    if(!string.IsNullOrEmpty(msg))
                    {
                        QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                        if (parent_window != null)
                            dlg.Owner = parent_window;
                        else
                            dlg.Owner = Application.Current.MainWindow;
                        dlg.btn_no.Visibility = Visibility.Hidden;
                        dlg.txtBlock1.Text = msg;
                        dlg.ShowDialog();
                        return;
                    }
                }

                // Only the first row with OrderType 1 (market) is checked, because every branch
                // after that test either breaks or returns. The warning names the symbol when
                // there is a single row and uses generic text otherwise. The submit is cancelled
                // only when the dialog returns false; null or true go on.
                foreach (OrderData od in orderDatas)
                {
                    if (od.OrderType == 1)
                    {
                        // The reply to argument 6 is upper-cased and compared with FALSE. Any
                        // other reply counts as allowed.
                        string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, od.Symbol, 6).ToUpper();
                        Func.SystemLogger(Define.LogStatus.SUCC, this, "GetOrderTypeMatrix BrokerID=" + Common.m_trade_account.BrokerID + 
                            " Account=" + Common.m_trade_account.Account + " Symbol=" + od.Symbol + " canMarket=" + canMarket);
                        
                        if (canMarket.ToUpper() == "FALSE")
                        {
                            string name = QuasaVan.Util.GetSymbolName(od.Symbol);
                            string message = "";
                            if (orderDatas.Count() == 1)
                                message = name;
                            else
                                message = Func.GetResource("OptionTrader.k1411", "部份商品").ToString();

                            // ShowDialogMessage returns the closed dialog, and its DialogResult is
                            // read afterwards.
                            Window dlg = QuasaVan.Util.ShowDialogMessage(1, message, Window.GetWindow(this));

                            if (dlg.DialogResult == null)
                                break;
                            else if (dlg.DialogResult == false)
                                return;
                            else
                                break;
                        }
                        else
                            break;
                    }
                }

                // Stock sells (TC.S. with Side 2) need an existing position. positionQty is
                // negated when the position side is "2". The order is rejected when positionQty is
                // zero or less, or when OrderQty exceeds LongAvailable. For example, a position of
                // 500 with 300 available rejects an order of 400.
                foreach (OrderData od in orderDatas.ToList())
                {
                    try
                    {
                        if (od.Symbol.StartsWith("TC.S.") && od.Side == 2)
                        {
                            int positionQty = 0;
                            int availableQty = 0;
                            // positionDatas is locked while a ToList snapshot of it is read. If
                            // several visible rows match, the last one seen supplies the figures.
                            lock (Order.Common.positionDatas)
                            {
                                foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                                {
                                    if (pd.Account == Common.m_trade_account.Account && pd.Symbol == od.Symbol && pd.IsShow)
                                    {
                                        positionQty = pd.Qty;
                                        if (pd.Side == "2")
                                            positionQty = -pd.Qty;
                                        availableQty = pd.LongAvailable;
                                    }
                                }
                            }

                            if (positionQty <= 0 || od.OrderQty > availableQty)
                            {
                                QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                                if (parent_window != null)
                                    dlg.Owner = parent_window;
                                else
                                    dlg.Owner = Application.Current.MainWindow;
                                dlg.btn_no.Visibility = Visibility.Hidden;
                                // [product] in the message is replaced with the row's Name.
                                dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1407", "[product] Available position not enough.").ToString().Replace("[product]", od.Name);
                                dlg.ShowDialog();

                                if (parent_window != null)
                                    parent_window.Close();

                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        return;
                    }
                }

                // Combined sending applies only when the scenario is in array_spread and
                // newOrderType is 1. Otherwise each detail row is sent on its own.
                if (Common.array_spread.Contains(Common.scenarioSelect) && Common.newOrderType == 1)
                {
                    // The list is a snapshot of orderDatas taken before sending, and it is what
                    // NewOrderSpread reads.
                    List<OrderData> list_orderData = new List<OrderData>();
                    foreach (OrderData od in orderDatas.ToList())
                    {
                        list_orderData.Add(od);
                    }
                    
                    // The placement-count message is shown before anything is sent, and only when
                    // there is at least one row.
                    if(orderDatas.Count > 0)
                    {
                        Common.ShowNewOrderPlaceCountMessage();
                    }

                    NewOrderSpread(list_orderData);
                }
                else
                {
                    // Group data must be recorded before sending, because NewOrder reads these
                    // dictionaries to build each detail row's GroupID. Under its Group number,
                    // each non-detail row stores a new 32-hex-digit identifier (the N format), its
                    // OrderQty and its StrikePrice_SetPRIADJ.
                    foreach (OrderData od in orderDatas.ToList())
                    {
                        if(od.IsDetail == false)
                        {
                            string uid = Guid.NewGuid().ToString("N");
                            dict_uid[od.Group] = uid;
                            dict_qty[od.Group] = od.OrderQty;
                            dict_price[od.Group] = od.StrikePrice_SetPRIADJ;
                        }
                    }

                    if (orderDatas.Count > 0)
                    {
                        Common.ShowNewOrderPlaceCountMessage();
                    }

                    // Only detail rows become orders. Non-detail rows are not sent themselves and
                    // only supply the group data above.
                    foreach (OrderData od in orderDatas.ToList())
                    {
                        if (od.IsDetail == true)
                        {
                            NewOrder(od);
                        }
                    }
                }
                
                // Closes with a true result after sending, using the same DialogResult-or-Close
                // fallback as btn_cancel_Click. The tab switch happens only when the parent is an
                // OptionOrderBoxWindow.
                OptionOrderBoxWindow win = this.Parent as OptionOrderBoxWindow;
                if (win != null)
                {
                    try
                    {
                        win.DialogResult = true;
                    }
                    catch (Exception)
                    {
                        win.Close();
                    }

                    // Selects the main page tab whose header is the k0600 resource. Both sides of
                    // == are typed object here, so the comparison is by reference.
                    TabControl tabControl = Prop.MainPage.FindName("myTabControl") as TabControl;
                    if (tabControl != null)
                    {
                        foreach (TabItem ti in tabControl.Items)
                        {
                            if (ti.Header == Func.GetResource("OptionTrader.k0600"))
                            {
                                tabControl.SelectedItem = ti;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds and sends one spread order from list_orderData. Row 0 is expected to be the
        /// combined row, and rows 1 and 2 the legs. The spread type and the two leg sides come from
        /// the legs or from a table keyed by scenario. Price, quantity, side, symbol and order type
        /// come from row 0. The return code is only logged; unlike NewOrder, no error dialog is
        /// shown.
        /// </summary>
        private void NewOrderSpread(List<OrderData> list_orderData)
        {
            try
            {
                // The login check is repeated because m_trade_account is read below.
                if (Common.m_trade_account == null)
                {
                    QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(true) { Owner = Application.Current.MainWindow };
                    dlg.btn_ok.Visibility = Visibility.Hidden;
                    dlg.btn_no.Visibility = Visibility.Hidden;
                    dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString();
                    dlg.ShowDialog();
                    return;
                }

                NOPFutOpt order2 = new TCTradeWrapperAPILib.NOPFutOpt();

                // With three or more rows, legs 1 and 2 define the spread. Equal
                // StrikePrice_SetPRIADJ texts give SpreadType 3 and different ones give 4; Side1
                // and Side2 copy the legs' sides. For example, two legs at the same strike, one
                // bought and one sold, give SpreadType 3 with Side1 1 and Side2 2.
                if (list_orderData.Count > 2)
                {
                    int isType = 0;
                    int a1 = 0;
                    int a2 = 0;
                    if (list_orderData[1].StrikePrice_SetPRIADJ == list_orderData[2].StrikePrice_SetPRIADJ)
                        isType = 3;
                    else
                        isType = 4;

                    a1 = list_orderData[1].Side;
                    a2 = list_orderData[2].Side;

                    order2.SpreadType = isType;
                    order2.Side1 = a1;
                    order2.Side2 = a2;
                }
                else
                {
                    // With two rows or fewer, the spread shape is fixed per scenarioSelect. A
                    // scenario not listed leaves SpreadType, Side1 and Side2 unassigned.
                    switch (Common.scenarioSelect)
                    {
                        case "5":
                            order2.SpreadType = 3;
                            order2.Side1 = 1;
                            order2.Side2 = 1;
                            break;

                        case "11":
                            order2.SpreadType = 4;
                            order2.Side1 = 1;
                            order2.Side2 = 1;
                            break;

                        case "12":
                            order2.SpreadType = 3;
                            order2.Side1 = 2;
                            order2.Side2 = 2;
                            break;

                        case "6":
                            order2.SpreadType = 4;
                            order2.Side1 = 2;
                            order2.Side2 = 2;
                            break;

                        case "7":
                            order2.SpreadType = 1;
                            order2.Side1 = 1;
                            order2.Side2 = 2;
                            break;
                        case "9":
                            order2.SpreadType = 1;
                            order2.Side1 = 1;
                            order2.Side2 = 2;
                            break;
                        case "8":
                            order2.SpreadType = 1;
                            order2.Side1 = 2;
                            order2.Side2 = 1;
                            break;
                        case "10":
                            order2.SpreadType = 1;
                            order2.Side1 = 2;
                            order2.Side2 = 1;
                            break;
                        case "104":
                            order2.SpreadType = 3;
                            order2.Side1 = 1;
                            order2.Side2 = 1;
                            break;

                        case "106":
                            order2.SpreadType = 4;
                            order2.Side1 = 2;
                            order2.Side2 = 2;
                            break;
                    }
                }

                order2.BrokerID = Common.m_trade_account.BrokerID;
                order2.Account = Common.m_trade_account.Account;

                // This first price converts row 0's LimitPrice using row 1's symbol, and several
                // order types below overwrite it. With fewer than two rows the index throws and
                // the catch logs it, so nothing is sent.
                long price = QuasaVan.Util.ConvertToTrade(list_orderData[1].Symbol, list_orderData[0].LimitPrice);

                order2.Price = price.ToString();
                order2.Side = list_orderData[0].Side;
                order2.Symbol = list_orderData[0].Symbol;
                order2.OrderQty = list_orderData[0].OrderQty;
                // Strategy carries the application-name resource and UserKey1 the member id.
                order2.Strategy = Func.GetResource("App.Name").ToString();
                order2.UserKey1 = QuasaVan.Member.MemberID;
                order2.UserKey3 = "Blocktrader";
                // ExtCommands is the fixed text FitOrderFreq=1 on every order built in this file.
                order2.ExtCommands = "FitOrderFreq=1";
                // PositionIndex maps to PositionEffect as follows: 1 gives 0, 2 gives 1, 3 gives
                // 10 and 4 gives 11. Any other index keeps 4.
                int PositionEffect = 4;
                if (list_orderData[0].PositionIndex == 1)
                    PositionEffect = 0;
                else if (list_orderData[0].PositionIndex == 2)
                    PositionEffect = 1;
                else if (list_orderData[0].PositionIndex == 3)
                    PositionEffect = 10;
                else if (list_orderData[0].PositionIndex == 4)
                    PositionEffect = 11;

                order2.PositionEffect = PositionEffect;
                // UserKey2 carries an empty JSON object serialised without indentation, that is
                // {}.
                JObject optionalFieldJObject = new JObject();
                order2.UserKey2 = optionalFieldJObject.ToString(Newtonsoft.Json.Formatting.None);


                // od is row 0, and every price conversion in the switch uses it.
                OrderData od = list_orderData[0];
                order2.OrderType = list_orderData[0].OrderType;
                order2.TimeInForce = list_orderData[0].TimeInForce;

                // The reply to argument 0 is upper-cased and searched below for STOP:, STOPLIMIT:,
                // STOP_LIMIT:, STPLMT:, HIT:, JOIN: and MID:.
                string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(order2.BrokerID, order2.Account, order2.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.SUCC, this, "GetOrderTypeMatrix BrokerID=" + order2.BrokerID +
                            " Account=" + order2.Account + " Symbol=" + order2.Symbol + " ret=" + canMarket);

                // Each order type fills its own price fields. Stop and stop-limit orders are sent
                // with Synthetic 0 when the reply lists their token, and with 1 otherwise. Types
                // 300 and 400 are rewritten to synthetic stop and stop-limit. Types 7 and 8 become
                // touch orders. Types 10, 11 and 15 fall back to limit orders priced by
                // quote-relative text when the tested token is missing. Type 699 becomes a limit.
                // Unlisted types, such as 1, keep the first price.
                switch (order2.OrderType)
                {
                    case 2:   //   Limit
                        order2.Price = QuasaVan.Util.ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        break;

                    case 3:    //   Stop
                        if (canMarket.Contains("STOP:"))
                            order2.Synthetic = 0;
                        else
                            order2.Synthetic = 1;
                        order2.StopPrice = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    case 4:   //   StopLimit
                        if (canMarket.Contains("STOPLIMIT:") || canMarket.Contains("STOP_LIMIT:") || canMarket.Contains("STPLMT:"))
                            order2.Synthetic = 0;
                        else
                            order2.Synthetic = 1;
                        order2.Price = QuasaVan.Util.ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        order2.StopPrice = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    case 300: //MIT
                        // Type 300 becomes the API stop type with Synthetic 1 and the row's
                        // StopPrice. Type 400 below becomes a synthetic stop-limit with both
                        // prices.
                        order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStop;
                        order2.Synthetic = 1;
                        order2.StopPrice = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    case 400: //LIT
                        order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStopLimit;
                        order2.Synthetic = 1;
                        order2.Price = QuasaVan.Util.ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        order2.StopPrice = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    // Touch orders use StopPrice as the trigger on TouchField 1. They watch tcLAsk
                    // when Side is 1 and tcLBid for any other side.
                    case 7: //TOUCH
                        long touchPrice7 = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice);
                        order2.TouchPrice = touchPrice7.ToString();
                        order2.TouchField = 1;
                        if (od.Side == 1)
                            order2.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                        else
                            order2.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                        break;
                    case 8: //TOUCH LIMIT
                        long touchPrice8 = QuasaVan.Util.ConvertToTrade(od.Symbol, od.StopPrice);
                        order2.TouchPrice = touchPrice8.ToString();
                        long limitPrice8 = QuasaVan.Util.ConvertToTrade(od.Symbol, od.LimitPrice);
                        order2.Price = limitPrice8.ToString();
                        order2.TouchField = 1;
                        if (od.Side == 1)
                            order2.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                        else
                            order2.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                        break;
                    // If HIT: is missing, a limit is sent with price text chosen by side: Side 1
                    // gets ASK+0T and Side 2 gets BID+0T. Any other side keeps the earlier price.
                    case 10: //Hit
                        if (!canMarket.Contains("HIT:"))
                        {
                            order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                            if (order2.Side == 1)
                            {
                                order2.Price = "ASK+0T"; 
                            }
                            else if (order2.Side == 2)
                            {
                                order2.Price = "BID+0T"; 
                            }
                        }
                        break;
                    // Tests the JOIN: token. When it is absent, Side 1 is priced BID+0T and Side 2
                    // ASK+0T, the reverse of case 10.
                    case 11: //MID
                        if (!canMarket.Contains("JOIN:"))
                        {
                            order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                            if (order2.Side == 1)
                            {
                                order2.Price = "BID+0T"; 
                            }
                            else if (order2.Side == 2)
                            {
                                order2.Price = "ASK+0T"; 
                            }
                        } 
                        break;
                    // Tests the MID: token. When it is absent, the order is a limit at MID+0T
                    // whatever the side.
                    case 15: //JOIN
                        if (!canMarket.Contains("MID:"))
                        {
                            order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                            order2.Price = "MID+0T"; 
                        }
                        break;
				     // NewOrder sends the text LAST+0T for this type; here the price is the row's
				     // TradingPrice converted to trade units.
				     case 699: //Last Limit 
                        order2.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                        order2.Price = QuasaVan.Util.ConvertToTrade(od.Symbol, od.TradingPrice).ToString();
                        break;
                }

                // Iceberg uses SlicedType 4. A disclose quantity is set only when DiscloseQtyType
                // is 0, so other types send no DiscloseQty from here.
                if (list_orderData[0].EnableIceberg)
                {
                    order2.SlicedType = 4;
                    if (list_orderData[0].DiscloseQtyType == 0)
                    {
                        order2.DiscloseQty = list_orderData[0].DiscloseQty;
                    }
                }

                // A zero or negative quantity sends nothing and shows no message. btn_submit_Click
                // still closes the window with a true result.
                int q = list_orderData[0].OrderQty;
                if (q > 0)
                {
                    order2.OrderQty = q;
                    // Spread orders are sent with the futures order kind, and the log line records
                    // every field of the order.
                    int ret = AccountSelector.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.FutOptOrderKindConstants.fokFut, order2);

                    Func.SystemLogger(Define.LogStatus.SUCC, this,
                        "[New Order Spread] ret=" + ret +
                        " ●[Symbol]" + order2.Symbol.ToString() +
                        " ●[BrokerID]" + order2.BrokerID.ToString() +
                        " ●[Account]" + order2.Account.ToString() +
                        " ●[OrderQty]" + order2.OrderQty.ToString() +
                        " ●[UserKey1]" + order2.UserKey1.ToString() +
                        " ●[UserKey2]" + order2.UserKey2.ToString() +
                        " ●[Side]" + order2.Side.ToString() +
                        " ●[Side1]" + order2.Side1.ToString() +
                        " ●[Side2]" + order2.Side2.ToString() +
                        " ●[OrderType]" + order2.OrderType.ToString() +
                        " ●[PositionEffect]" + order2.PositionEffect.ToString() +
                        " ●[TimeInForce]" + order2.TimeInForce.ToString() +
                        " ●[Price]" + order2.Price.ToString() +
                        " ●[StopPrice]" + order2.StopPrice.ToString() +
                        " ●[TouchPrice]" + order2.TouchPrice.ToString() +
                        " ●[TouchField]" + order2.TouchField.ToString() +
                        " ●[TouchCondition]" + order2.TouchCondition.ToString() +
                        " ●[GroupType]" + order2.GroupType.ToString() +
                        " ●[GroupID]" + order2.GroupID.ToString() +
                        " ●[ExtCommands]" + order2.ExtCommands.ToString() +
                        " ●[Synthetic]" + order2.Synthetic.ToString() +
                        " ●[SlicedType]" + order2.SlicedType.ToString() +
                        " ●[DiscloseQty]" + order2.DiscloseQty.ToString() +
                        " ●[Variance]" + order2.Variance.ToString() +
                        " ●[SpreadType]" + order2.SpreadType.ToString()
                        );
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an index beyond the list, is logged and nothing else
                // happens, so the caller still closes the window with a true result.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one row as an order. Symbols starting with TC.O. or TC.F. use the futures/options
        /// order object and TC.S. symbols the stock order object; any other prefix sends nothing.
        /// When GroupType and uid are both given, they set the group tagging. Otherwise rows with a
        /// positive Group number are tagged from the dict_ fields filled by btn_submit_Click. A
        /// negative return code is turned into a message and shown.
        /// </summary>
        private void NewOrder(OrderData data, int GroupType = 0, string uid = "")
        {
            try
            {
                if (Common.m_trade_account == null)
                {
                    QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(true) { Owner = Application.Current.MainWindow };
                    dlg.btn_ok.Visibility = Visibility.Hidden;
                    dlg.btn_no.Visibility = Visibility.Hidden;
                    dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString();
                    dlg.ShowDialog();
                    return;
                }

                if (data.Symbol.StartsWith("TC.O.") || data.Symbol.StartsWith("TC.F."))
                {
                    NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();

                    // Same PositionIndex mapping as NewOrderSpread: 1, 2, 3 and 4 become 0, 1, 10
                    // and 11, and anything else gives 4.
                    int PositionEffect = 4;
                    if (data.PositionIndex == 1)
                        PositionEffect = 0;
                    else if (data.PositionIndex == 2)
                        PositionEffect = 1;
                    else if (data.PositionIndex == 3)
                        PositionEffect = 10;
                    else if (data.PositionIndex == 4)
                        PositionEffect = 11;

                    // Broker and account come from the current login, not from the row.
                    order.BrokerID = Common.m_trade_account.BrokerID;
                    order.Account = Common.m_trade_account.Account;
                    order.Symbol = data.Symbol;
                    order.OrderQty = data.OrderQty;
                    order.Strategy = Func.GetResource("App.Name").ToString();
                    order.UserKey1 = QuasaVan.Member.MemberID;
                    order.UserKey3 = "Blocktrader";
                    order.ExtCommands = "FitOrderFreq=1";
                    order.PositionEffect = PositionEffect;
                    JObject optionalFieldJObject = new JObject();
                    order.UserKey2 = optionalFieldJObject.ToString(Newtonsoft.Json.Formatting.None);
                    order.OrderType = data.OrderType;
                    order.Side = data.Side;
                    order.TimeInForce = data.TimeInForce;

                    // This reply decides native or synthetic stops and the fallbacks for types 10,
                    // 11 and 15 below, as in NewOrderSpread.
                    string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(order.BrokerID, order.Account, order.Symbol, 0).ToUpper();
                    Func.SystemLogger(Define.LogStatus.SUCC, this, "GetOrderTypeMatrix BrokerID=" + order.BrokerID +
                                " Account=" + order.Account + " Symbol=" + order.Symbol + " ret=" + canMarket);

                    switch (order.OrderType)
                    {
                        case 2:   //   Limit
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            break;

                        case 3:    //   Stop
                            if (canMarket.Contains("STOP:"))
                                order.Synthetic = 0;
                            else
                                order.Synthetic = 1;
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 4:   //   StopLimit
                            if (canMarket.Contains("STOPLIMIT:") || canMarket.Contains("STOP_LIMIT:") || canMarket.Contains("STPLMT:"))
                                order.Synthetic = 0;
                            else
                                order.Synthetic = 1;
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 300: //MIT
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStop;
                            order.Synthetic = 1;
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 400: //LIT
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStopLimit;
                            order.Synthetic = 1;
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 7: //TOUCH
                            long touchPrice7 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice);
                            order.TouchPrice = touchPrice7.ToString();
                            order.TouchField = 1;
                            if(data.Side == 1)
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                            else
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                            break;
                        case 8: //TOUCH LIMIT
                            long touchPrice8 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice);
                            order.TouchPrice = touchPrice8.ToString();
                            long limitPrice8 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice);
                            order.Price = limitPrice8.ToString();
                            order.TouchField = 1;
                            if(data.Side == 1)
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                            else
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                            break;
                        case 10: //Hit
                            if (!canMarket.Contains("HIT:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                if (order.Side == 1)
                                {
                                    order.Price = "ASK+0T"; 
                                }
                                else if (order.Side == 2)
                                {
                                    order.Price = "BID+0T"; 
                                }
                            }
                            break;
                        case 11: //MID
                            if (!canMarket.Contains("JOIN:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                if (order.Side == 1)
                                {
                                    order.Price = "BID+0T"; 
                                }
                                else if (order.Side == 2)
                                {
                                    order.Price = "ASK+0T"; 
                                }
                            }
                            break;
                        case 15: //JOIN
                            if (!canMarket.Contains("MID:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                order.Price = "MID+0T";
                            }
                            break;
                        // The last-price limit is sent as the text LAST+0T rather than a converted
                        // number.
                        case 699: //Last Limit
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                            order.Price = "LAST+0T";
                            break;
                    }

                    // Iceberg for futures and options uses the manual sliced type, and copies
                    // DiscloseQty only when DiscloseQtyType is 0.
                    if (data.EnableIceberg)
                    {
                        order.SlicedType = (int)TCTradeWrapperAPILib.SlicedTypeConstants.fosManu;
                        if (data.DiscloseQtyType == 0)
                        {
                            order.DiscloseQty = data.DiscloseQty;
                        }
                    }

                    // Explicit group arguments win. btn_submit_Click calls this with the defaults,
                    // so its orders take the else branch.
                    if (GroupType != 0 && uid != "")
                    {
                        order.GroupType = GroupType;
                        order.GroupID = uid;
                    }
                    else
                    {
                        // Rows with a Group above zero are always marked GroupType 1. GroupID is
                        // set only when all three dictionary entries exist with a non-empty uid
                        // and price and a non-zero quantity. Example: group uid u, StrategyNo 7,
                        // group quantity 3 and price 100 give GROUPID=u|STRATEGY=7|QTY=3|PRICE=100
                        // for a buy, and QTY=-3 for any other side.
                        if (data.Group > 0)
                        {
                            string uuid = "";
                            if (dict_uid.ContainsKey(data.Group))
                                uuid = dict_uid[data.Group];

                            int qty = 0;
                            if (dict_qty.ContainsKey(data.Group))
                                qty = dict_qty[data.Group];

                            string sp = "";
                            if (dict_price.ContainsKey(data.Group))
                                sp = dict_price[data.Group];

                            if (uuid != "" && qty != 0 && sp != "")
                                order.GroupID = "GROUPID=" + uuid + "|STRATEGY=" + data.StrategyNo + "|QTY=" + (data.Side == 1 ? qty : -qty) + "|PRICE=" + sp;

                            order.GroupType = 1;
                        }
                    }


                    int q2 = data.OrderQty;
                    if (q2 > 0)
                    {
                        order.OrderQty = q2;

                        // Futures and options share the fokFut kind, while stocks use fokStock
                        // below.
                        int ret = AccountSelector.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.FutOptOrderKindConstants.fokFut, order);

                        Func.SystemLogger(Define.LogStatus.SUCC, this,
                            "[New Order] ret=" + ret +
                            " ●[Symbol]" + order.Symbol.ToString() +
                            " ●[BrokerID]" + order.BrokerID.ToString() +
                            " ●[Account]" + order.Account.ToString() +
                            " ●[OrderQty]" + order.OrderQty.ToString() +
                            " ●[UserKey1]" + order.UserKey1.ToString() +
                            " ●[UserKey2]" + order.UserKey2.ToString() +
                            " ●[Side]" + order.Side.ToString() +
                            " ●[OrderType]" + order.OrderType.ToString() +
                            " ●[PositionEffect]" + order.PositionEffect.ToString() +
                            " ●[TimeInForce]" + order.TimeInForce.ToString() +
                            " ●[Price]" + order.Price.ToString() +
                            " ●[StopPrice]" + order.StopPrice.ToString() +
                            " ●[TouchPrice]" + order.TouchPrice.ToString() +
                            " ●[TouchField]" + order.TouchField.ToString() +
                            " ●[TouchCondition]" + order.TouchCondition.ToString() +
                            " ●[GroupType]" + order.GroupType.ToString() +
                            " ●[GroupID]" + order.GroupID.ToString() +
                            " ●[ExtCommands]" + order.ExtCommands.ToString() +
                            " ●[Synthetic]" + order.Synthetic.ToString() +
                            " ●[SlicedType]" + order.SlicedType.ToString() +
                            " ●[DiscloseQty]" + order.DiscloseQty.ToString() +
                            " ●[Variance]" + order.Variance.ToString()
                            );

                        // A negative return code is logged and shown in a dialog owned by
                        // parent_window or the main window. The dialog is modal, so the caller's
                        // loop sends the next row only after it is dismissed.
                        if (ret < 0)
                        {
                            string ErrMsg = QuasaVan.Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.SUCC, this, "[New Order] error message = " + ErrMsg);
                            QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                            if (parent_window != null)
                                dlg.Owner = parent_window;
                            else
                                dlg.Owner = Application.Current.MainWindow;
                            dlg.txtBlock1.Text = ErrMsg;
                            dlg.btn_no.Visibility = Visibility.Hidden;
                            dlg.ShowDialog();
                        }
                    }
                }
                else if (data.Symbol.StartsWith("TC.S."))
                {
                    // Stock orders carry no PositionEffect.
                    NOPStock order = new TCTradeWrapperAPILib.NOPStock();
                    
                    order.BrokerID = Common.m_trade_account.BrokerID;
                    order.Account = Common.m_trade_account.Account;
                    order.Symbol = data.Symbol;
                    order.OrderQty = data.OrderQty;
                    order.Strategy = Func.GetResource("App.Name").ToString();
                    order.UserKey1 = QuasaVan.Member.MemberID;
                    order.UserKey3 = "Blocktrader";
                    order.ExtCommands = "FitOrderFreq=1";
                    JObject optionalFieldJObject = new JObject();
                    order.UserKey2 = optionalFieldJObject.ToString(Newtonsoft.Json.Formatting.None);
                    order.OrderType = data.OrderType;
                    order.Side = data.Side;
                    order.TimeInForce = data.TimeInForce;

                    string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(order.BrokerID, order.Account, order.Symbol, 0).ToUpper();
                    Func.SystemLogger(Define.LogStatus.SUCC, this, "GetOrderTypeMatrix BrokerID=" + order.BrokerID +
                                " Account=" + order.Account + " Symbol=" + order.Symbol + " ret=" + canMarket);

                    switch (order.OrderType)
                    {
                        // Market orders get a second check. When the reply to argument 6 is FALSE,
                        // a warning shows the symbol name, and a false dialog result drops this
                        // row only; btn_submit_Click's loop still sends the remaining rows.
                        case 1:  //   Market
                            string canMarket1 = AccountSelector.TradeAPI.GetOrderTypeMatrix(order.BrokerID, order.Account, order.Symbol, 6).ToUpper();
                            Func.SystemLogger(Define.LogStatus.SUCC, this, "GetOrderTypeMatrix BrokerID=" + order.BrokerID +
                                        " Account=" + order.Account + " Symbol=" + order.Symbol + " canMarket=" + canMarket1);
                            if (canMarket1.ToUpper() == "FALSE")
                            {
                                string name = QuasaVan.Util.GetSymbolName(order.Symbol);

                                Window dlg = QuasaVan.Util.ShowDialogMessage(1, name, Window.GetWindow(this));

                                if (dlg.DialogResult == false)
                                    return;
                            }
                            break;
                        case 2:   //   Limit
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            break;
                        case 3:    //   Stop
                            if(canMarket.Contains("STOP:"))
                                order.Synthetic = 0;
                            else
                                order.Synthetic = 1;
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 4:   //   StopLimit
                            if (canMarket.Contains("STOPLIMIT:") || canMarket.Contains("STOP_LIMIT:") || canMarket.Contains("STPLMT:"))
                                order.Synthetic = 0;
                            else
                                order.Synthetic = 1;
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 300: //MIT
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStop;
                            order.Synthetic = 1;
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 400: //LIT
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otStopLimit;
                            order.Synthetic = 1;
                            order.Price = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            order.StopPrice = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 7: //TOUCH
                            long touchPrice7 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice);
                            order.TouchPrice = touchPrice7.ToString();
                            order.TouchField = 1;
                            if(data.Side == 1)
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                            else
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                            break;
                        case 8: //TOUCH LIMIT
                            long touchPrice8 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.StopPrice);
                            order.TouchPrice = touchPrice8.ToString();
                            long limitPrice8 = QuasaVan.Util.ConvertToTrade(data.Symbol, data.LimitPrice);
                            order.Price = limitPrice8.ToString();
                            order.TouchField = 1;
                            if(data.Side == 1)
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLAsk;
                            else
                                order.TouchCondition = (int)TCTradeWrapperAPILib.TouchConditionConstants.tcLBid;
                            break;
                        case 10: //Hit
                            if (!canMarket.Contains("HIT:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                if (order.Side == 1)
                                {
                                    order.Price = "ASK+0T"; 
                                }
                                else if (order.Side == 2)
                                {
                                    order.Price = "BID+0T"; 
                                }
                            }
                            break;
                        case 11: //MID
                            if (!canMarket.Contains("JOIN:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                if (order.Side == 1)
                                {
                                    order.Price = "BID+0T"; 
                                }
                                else if (order.Side == 2)
                                {
                                    order.Price = "ASK+0T"; 
                                }
                            }
                            break;
                        case 15: //JOIN
                            if (!canMarket.Contains("MID:"))
                            {
                                order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                                order.Price = "MID+0T";
                            }
                            break;
						case 699: //Last Limit
                            order.OrderType = (int)TCTradeWrapperAPILib.OrderTypeConstants.otLimit;
                            order.Price = "LAST+0T";
                            break;
                    }

                    // Stock iceberg: with DiscloseQtyType 0, DiscloseQty is sent as it is. Any
                    // other type treats DiscloseQty as a percentage of Qty, rounded up and then
                    // cut to whole trading units, with a minimum of one unit.
                    if (data.EnableIceberg)
                    {
                        order.SlicedType = (int)TCTradeWrapperAPILib.SlicedTypeConstants.fosManu;
                        if (data.DiscloseQtyType == 0)
                        {
                            order.DiscloseQty = data.DiscloseQty;
                        }
                        else
                        {
                            // Rounding up: Qty 250 at 15 percent gives 3750, which leaves 50 over
                            // 100, so q = 37 + 1 = 38.
                            int q;
                            if ((data.Qty * data.DiscloseQty % 100) != 0)
                                q = (data.Qty * data.DiscloseQty / 100) + 1;
                            else
                                q = (data.Qty * data.DiscloseQty / 100);

                            // Bond symbols use the long or short trading unit, matched to the
                            // side. Other stocks use a unit of 100.
                            decimal bondsUnit = 0;
                            if (QuasaVan.Util.GetBondsType(data.Symbol) != "")
                            {
                                if (data.Side == (int)TCFutOptSideConstants.fosBuy)
                                    bondsUnit = (decimal)QuasaVan.Util.GetBondsLongTradingUnit(data.Symbol);
                                else
                                    bondsUnit = (decimal)QuasaVan.Util.GetBondsShortTradingUnit(data.Symbol);
                            }
                            else
                                bondsUnit = 100;

                            // Units are truncated. q 150 with unit 100 gives n 1.5 and a
                            // DiscloseQty of 100. q 38 gives n 0.38, which is raised to 1, so
                            // DiscloseQty is still 100.
                            double n = q / (double)bondsUnit;
                            if (n < 1)
                                n = 1;
                            q = (int)n * (int)bondsUnit;
                            order.DiscloseQty = q;
                        }
                    }

                    // Group tagging works as in the futures/options branch above.
                    if (GroupType != 0 && uid != "")
                    {
                        order.GroupType = GroupType;
                        order.GroupID = uid;
                    }
                    else
                    {
                        if (data.Group > 0)
                        {
                            string uuid = "";
                            if (dict_uid.ContainsKey(data.Group))
                                uuid = dict_uid[data.Group];

                            int qty = 0;
                            if (dict_qty.ContainsKey(data.Group))
                                qty = dict_qty[data.Group];

                            string sp = "";
                            if (dict_price.ContainsKey(data.Group))
                                sp = dict_price[data.Group];

                            if (uuid != "" && qty != 0 && sp != "")
                                order.GroupID = "GROUPID=" + uuid + "|STRATEGY=" + data.StrategyNo + "|QTY=" + (data.Side == 1 ? qty : -qty) + "|PRICE=" + sp;

                            order.GroupType = 1;
                        }
                    }

                    int q2 = data.OrderQty;
                    if (q2 > 0)
                    {
                        order.OrderQty = q2;
                        int ret = AccountSelector.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.FutOptOrderKindConstants.fokStock, order);

                        Func.SystemLogger(Define.LogStatus.SUCC, this,
                            "[New Order] ret=" + ret +
                            " ●[Symbol]" + order.Symbol.ToString() +
                            " ●[BrokerID]" + order.BrokerID.ToString() +
                            " ●[Account]" + order.Account.ToString() +
                            " ●[OrderQty]" + order.OrderQty.ToString() +
                            " ●[UserKey1]" + order.UserKey1.ToString() +
                            " ●[UserKey2]" + order.UserKey2.ToString() +
                            " ●[Side]" + order.Side.ToString() +
                            " ●[OrderType]" + order.OrderType.ToString() +
                            " ●[TimeInForce]" + order.TimeInForce.ToString() +
                            " ●[Price]" + order.Price.ToString() +
                            " ●[StopPrice]" + order.StopPrice.ToString() +
                            " ●[GroupType]" + order.GroupType.ToString() +
                            " ●[GroupID]" + order.GroupID.ToString() +
                            " ●[ExtCommands]" + order.ExtCommands.ToString() +
                            " ●[Synthetic]" + order.Synthetic.ToString() +
                            " ●[SlicedType]" + order.SlicedType.ToString() +
                            " ●[DiscloseQty]" + order.DiscloseQty.ToString() +
                            " ●[Variance]" + order.Variance.ToString()
                            );

                        // Error handling is the same as in the futures/options branch.
                        if (ret < 0)
                        {
                            string ErrMsg = QuasaVan.Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.SUCC, this, "[New Order] error message = " + ErrMsg);
                            QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                            if (parent_window != null)
                                dlg.Owner = parent_window;
                            else
                                dlg.Owner = Application.Current.MainWindow;
                            dlg.txtBlock1.Text = ErrMsg;
                            dlg.btn_no.Visibility = Visibility.Hidden;
                            dlg.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends this row only, and btn_submit_Click continues with the next
                // one.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the description panel from the current rows. Single mode gives one sentence per
        /// row with a non-zero OrderQty; spread mode gives one combined sentence.
        /// </summary>
        private void SetSetOrderBoxDescriptionText()
        {
            try
            {
                // The panel is cleared first, so each call replaces the description instead of
                // adding to it.
                this.wrapPanel.Children.Clear();
                if (Common.newOrderType == 0)
                {
                    foreach (OrderData od in orderDatas)
                    {
                        if (od.OrderQty != 0)
                            SetDescriptionText(od, null);
                    }
                }
                else
                {
                    // A copy is passed because SetDescriptionText removes spread rows from the
                    // list it receives.
                    List<OrderData> list_od = new List<OrderData>();
                    foreach (OrderData od in orderDatas)
                    {
                        list_od.Add(od);
                    }
                    // Spread mode checks only the first row's OrderQty. With no rows,
                    // orderDatas[0] throws and the catch only logs, leaving the panel empty.
                    if (orderDatas[0].OrderQty != 0)
                        SetDescriptionText(null, list_od);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds incoming rows, then refreshes the description, the price column and the cost text.
        /// A null list clears the grid and the description instead.
        /// </summary>
        private void AddOrderData(List<OrderData> list)
        {
            try
            {
                if (list != null)
                {
                    // In single mode, rows whose OrderQty is zero are skipped. For each other row,
                    // OrderQty is reset to Qty, the order-type-2 choice is disabled, prices are
                    // shown and PriceChanged_Ins is wired to UpdatePointAndMargin before the row
                    // is added.
                    if (Common.newOrderType == 0)
                    {
                        foreach (OrderData od in list)
                        {
                            if (od.OrderQty != 0)
                            {
                                od.OrderQty = od.Qty;

                                od.EnableOrderType2 = false;
                                od.SetShowPrice(true);
                                od.PriceChanged_Ins += new OrderData.PriceChanged_InsEventHandler(UpdatePointAndMargin);
                                orderDatas.Add(od);
                                SetDescriptionText(od, null);
                            }
                        }
                    }
                    else
                    {
                        // In spread mode the rows are only described, not added to the grid. An
                        // empty list makes list_od[0] throw, and the catch skips the cost update.
                        List<OrderData> list_od = new List<OrderData>();
                        foreach (OrderData od in list)
                        {
                            list_od.Add(od);
                        }
                        if (list_od[0].OrderQty != 0)
                            SetDescriptionText(null, list_od);
                    }
                    // Price-column visibility is rechecked after the rows change.
                    ShowHidePriceColumn();

                    // Same cost text as CalcCost: cost, market value and the used margin parsed
                    // from sodata.Equity are summed. The sign picks the k1017 or k10171 wording,
                    // and the absolute value fills [money]. For example, cost -1,200 with market
                    // value 0 and equity 500 gives -700, shown as 700 with k10171.
                    decimal cost = Common.CalcCost(orderDatas);
                    decimal marketValue = Common.CalcMarketValue(orderDatas.ToList());
                    decimal equity = 0;
                    // sodata.Equity is the N-formatted text set by UpdatePointAndMargin.
                    // decimal.TryParse accepts its group separators in the current culture, and a
                    // failed parse leaves equity at 0.
                    decimal.TryParse(sodata.Equity, out equity);
                    decimal willBeCost = cost + marketValue + equity;
                    if (willBeCost >= 0)
                        text_cost.Text = Func.GetResource("OptionTrader.k1017").ToString().Replace("[money]", Math.Abs(willBeCost).ToString("N"));
                    else
                        text_cost.Text = Func.GetResource("OptionTrader.k10171").ToString().Replace("[money]", Math.Abs(willBeCost).ToString("N"));
                }
                else
                {
                    // A null payload empties the grid and the description.
                    orderDatas.Clear();
                    this.wrapPanel.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The description message rebuilds the text, then point and margin, then cost, so
                // the cost uses the margin just written to sodata.Equity.
                if (Group.ToString() == "OptionTrader_SetOrderBoxDescriptionText_OrderBox")
                {
                    SetSetOrderBoxDescriptionText();
                    UpdatePointAndMargin();
                    CalcCost();
                }
                else if (Group.ToString() == "OptionTrader_AddOrderData" || Group.ToString() == "OptionTrader_AddOrderData2")
                {
                    // A payload that is not a List<OrderData> becomes null, which AddOrderData
                    // treats as a request to clear.
                    List<OrderData> list = MsgData as List<OrderData>;

                    AddOrderData(list);
                    // LoadSlicedSetting runs second because it walks orderDatas, which
                    // AddOrderData has just filled.
                    LoadSlicedSetting();
                }
				else if (Group.ToString() == "OptionTrader_CalcCost")
                {
                    CalcCost();
                }
				else if (Group.ToString() == "OptionTrader_ShowHidePriceColumn_OrderBox")
                {
                    ShowHidePriceColumn();	
                }
                else if (Group.ToString() == "OptionTrader_UpdateMarginData")
                {
                    UpdateExcessEquity();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recomputes the cost text from the current rows, with the same formula and sign rule as
        /// the end of AddOrderData.
        /// </summary>
        private void CalcCost()
        {
            try
            {
                decimal cost = Common.CalcCost(orderDatas);
                decimal marketValue = Common.CalcMarketValue(orderDatas.ToList());
                decimal equity = 0;
                decimal.TryParse(sodata.Equity, out equity);
                decimal willBeCost = cost + marketValue + equity;
                if (willBeCost >= 0)
                    text_cost.Text = Func.GetResource("OptionTrader.k1017").ToString().Replace("[money]", Math.Abs(willBeCost).ToString("N"));
                else
                    text_cost.Text = Func.GetResource("OptionTrader.k10171").ToString().Replace("[money]", Math.Abs(willBeCost).ToString("N"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Column 9 is shown when any row has order type 3, 4, 7, 8, 300 or 400; these are the
        /// types whose sending code uses StopPrice. The column indexes follow the column order in
        /// the XAML.
        /// </summary>
        private void ShowHidePriceColumn()
        {
            try
            {
                bool isShow = false;

                foreach (OrderData od in orderDatas)
                {
                    if (od.OrderType == 3 ||
                        od.OrderType == 4 ||
                        od.OrderType == 7 ||
                        od.OrderType == 8 ||
                        od.OrderType == 300 ||
                        od.OrderType == 400)
                        isShow = true;
                }
                if (isShow)
                    myDataGrid.Columns[9].Visibility = System.Windows.Visibility.Visible;
                else
                    myDataGrid.Columns[9].Visibility = System.Windows.Visibility.Collapsed;

                // Setting the widths to 0 and then back to Auto makes the grid re-measure columns
                // 0 and 7, so they can shrink to fit as well as grow.
                myDataGrid.Columns[0].Width = 0;
                myDataGrid.Columns[7].Width = 0;

                myDataGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                myDataGrid.Columns[7].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                myDataGrid.UpdateLayout();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Appends one description TextBlock, for a single row in single mode or for a list of rows
        /// in spread mode. Callers pass od in single mode and list_od in spread mode, with the
        /// other argument null.
        /// </summary>
        private void SetDescriptionText(OrderData od, List<OrderData> list_od)
        {
            try
            {
                // Non-detail rows produce no text.
                if (od != null && od.IsDetail == false)
                    return;

                if (Common.newOrderType == 0)
                {
                    TextBlock tb = new TextBlock();
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Margin = new Thickness(3, 1, 3, 1);

                    // Template choice: a row without CallPut uses k10162 for TC.S. symbols and
                    // k10161 otherwise, and a row with CallPut uses k1016.
                    if (od.CallPut == "")
                    {
                        if (od.Symbol.StartsWith("TC.S."))
                        {
                            tb.Text = Func.GetResource("OptionTrader.k10162").ToString();
                        }
                        else
                        {
                            tb.Text = Func.GetResource("OptionTrader.k10161").ToString();
                        }
                    }
                    else
                    {
                        tb.Text = Func.GetResource("OptionTrader.k1016").ToString();
                    }

                    // symbolSERIALNO is the first entry of Common.SetPRIADJ that the fourth symbol
                    // part ends with; it stays empty when none matches. A symbol with fewer than
                    // four parts throws into the catch.
                    string symbolSERIALNO = "";
                    string[] tmp1 = od.Symbol.Split('.');
                    foreach (string L in Common.SetPRIADJ)
                    {
                        if (tmp1[3].EndsWith(L))
                        {
                            symbolSERIALNO = L;
                            break;
                        }
                    }

                    // IsSSE only changes which Call and Put resource keys are used. The rest of
                    // the substitution is the same.
                    if(Common.IsSSE)
                    {
                        // Side 1 reads as Buy and any other side as Sell. A CallPut of c, in
                        // either case, reads as Call, and anything else as Put.
                        tb.Text = tb.Text.Replace("[buysell]", od.Side == 1 ? Func.GetResource("OptionTrader.k1024", "Buy").ToString() : Func.GetResource("OptionTrader.k1025", "Sell").ToString())
                            .Replace("[qty]", od.OrderQty.ToString())
                            .Replace("[date]", od.EndDate)
                            .Replace("[product]", QuasaVan.Util.GetProductShowNameWithSetPRIADJ(od.Symbol, symbolSERIALNO))
                            .Replace("[callput]", od.CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k100311", "Call").ToString() : Func.GetResource("OptionTrader.k100321", "Put").ToString());
                    }
                    else
                    {
                        tb.Text = tb.Text.Replace("[buysell]", od.Side == 1 ? Func.GetResource("OptionTrader.k1024", "Buy").ToString() : Func.GetResource("OptionTrader.k1025", "Sell").ToString())
                            .Replace("[qty]", od.OrderQty.ToString())
                            .Replace("[date]", od.EndDate)
                            .Replace("[product]", QuasaVan.Util.GetProductShowNameWithSetPRIADJ(od.Symbol, symbolSERIALNO))
                            .Replace("[callput]", od.CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString());
                    }


                    wrapPanel.Children.Add(tb);
                }
                else
                {
                    // Spread mode: spread rows are dropped from list_od, and the remaining legs'
                    // limit prices are summed in trade units, negated for Side 2. A sum of zero or
                    // more reads Buy, and a sum below zero reads Sell. For example, a bought leg
                    // at 120 and a sold leg at 80 give 40 and Buy.
                    string s = "";
                    long price = 0;
                    foreach(OrderData odd in list_od.ToList())
                    {
                        if(odd.IsSpread)
                        {
                            // Removing from list_od inside the loop works because the loop walks a
                            // ToList snapshot.
                            list_od.Remove(odd);
                        }
                        else
                        {
                            long price1 = QuasaVan.Util.ConvertToTrade(odd.Symbol, odd.LimitPrice);
                            if (odd.Side == 2)
                                price1 = -price1;
                            price += price1;
                        }
                    }
                    if (price >= 0)
                        s = Func.GetResource("OptionTrader.k1024", "Buy").ToString();
                    else
                        s = Func.GetResource("OptionTrader.k1025", "Sell").ToString();

                    // The strategy name comes from the resource key Strategy.T followed by
                    // scenarioSelect.
                    string strategyM = Func.GetResource("Strategy.T" + Common.scenarioSelect).ToString();

                    string symbolSERIALNO = "";
                    string[] tmp1 = list_od[0].Symbol.Split('.');
                    foreach (string L in Common.SetPRIADJ)
                    {
                        if (tmp1[3].EndsWith(L))
                        {
                            symbolSERIALNO = L;
                            break;
                        }
                    }
                    // The sentence needs at least two legs after spread rows are removed. With
                    // fewer, list_od[1] throws and the catch logs it.
                    string symbolSERIALNO1 = "";
                    {
                        string[] tmp2 = list_od[1].Symbol.Split('.');
                        foreach (string L in Common.SetPRIADJ)
                        {
                            if (tmp2[3].EndsWith(L))
                            {
                                symbolSERIALNO1 = L;
                                break;
                            }
                        }

                        {
                            TextBlock tb1 = new TextBlock();
                            tb1.TextWrapping = TextWrapping.Wrap;
                            tb1.Margin = new Thickness(3, 1, 3, 1);
                            tb1.Text = Func.GetResource("OptionTrader.k1043").ToString();
                            // The quantity comes from the first leg and the date from the second.
                            tb1.Text = tb1.Text.Replace("[buysell]", s)
                                .Replace("[qty]", list_od[0].OrderQty.ToString())
                                .Replace("[date]", list_od[1].EndDate)
                                .Replace("[product1]", QuasaVan.Util.GetProductShowNameWithSetPRIADJ(list_od[0].Symbol, symbolSERIALNO))
                                .Replace("[product2]", QuasaVan.Util.GetProductShowNameWithSetPRIADJ(list_od[1].Symbol, symbolSERIALNO1))
                                .Replace("[callput1]", list_od[0].CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString())
                                .Replace("[callput2]", list_od[1].CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString())
                                .Replace("[strategy]", strategyM);

                            wrapPanel.Children.Add(tb1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking the bid figure switches the row to the order type given by its OrderType2, sets
        /// TimeInForce to 1 and uses the current bid as the limit price.
        /// </summary>
        private void text_bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                OrderData od = tb.Tag as OrderData;
                od.ChangeOrderTypeByOrderType2();
                od.TimeInForce = 1;
                od.LimitPrice = od.Bid;
            }
        }

        /// <summary>
        /// Same as text_bid_MouseLeftButtonUp, using the ask price.
        /// </summary>
        private void text_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                OrderData od = tb.Tag as OrderData;
                od.ChangeOrderTypeByOrderType2();
                od.TimeInForce = 1;
                od.LimitPrice = od.Ask;
            }
        }

        /// <summary>
        /// Opening the side drop-down never shows the list: it is closed at once, and the row's
        /// Side flips between 1 and 2. Any other value becomes 1.
        /// </summary>
        private void ComboBox_DropDownOpened_2(object sender, EventArgs e)
        {
            try
            {
                ComboBox combobox = sender as ComboBox;
                combobox.IsDropDownOpen = false;
                if (combobox.Tag != null)
                {
                    OrderData od = combobox.Tag as OrderData;
                    if (od != null)
                    {
                        if (od.Side == 1)
                            od.Side = 2;
                        else
                            od.Side = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mouse-wheel input is swallowed, so the combo boxes change only through explicit
        /// selection.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Key input is swallowed in the same way.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Removes a detail row on its own. A non-detail row removes every row that shares its
        /// Group, itself included. The ToList snapshot allows removal during the loop.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OrderData od = (sender as Button).Tag as OrderData;
            if (od != null)
            {
                if(od.IsDetail)
                {
                    orderDatas.Remove(od);
                }    
                else
                {
                    foreach (OrderData od2 in orderDatas.ToList())
                    {
                        if (od2.Group == od.Group)
                            orderDatas.Remove(od2);
                    }
                }
            }
        }

        /// <summary>
        /// OrderType is set from the selected item's Tag, which must parse as an integer. A
        /// non-numeric tag throws and is logged, and OrderType is left unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combobox = sender as ComboBox;
                if ((combobox.SelectedItem != null) && (combobox.Tag != null))
                {
                    ComboBoxItem cbi = combobox.SelectedItem as ComboBoxItem;
                    OrderData od = combobox.Tag as OrderData;
                    if ((cbi != null) && (od != null))
                    {
                        od.OrderType = int.Parse(cbi.Tag.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps LimitPrice one tick up or down with GetPriceByTick. Text that does not parse
        /// starts from 0, and results of zero or less are ignored.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                    direction = 1;
                else
                    direction = -1;

                Xceed.Wpf.Toolkit.ButtonSpinner fb = sender as Xceed.Wpf.Toolkit.ButtonSpinner;
                if (fb.Tag == null)
                    return;

                OrderData od = fb.Tag as OrderData;
                if (od == null)
                    return;

                // A spread row uses the symbol of the first leg stored in dataobj2, not its own
                // combined symbol, to find the tick.
                if (od.IsSpread)
                {                    
                        decimal number = 0;
                        decimal.TryParse(od.LimitPrice, out number);
                        decimal price = QuasaVan.Util.GetPriceByTick((od.dataobj2 as List<OrderData>)[0].Symbol, number, direction);
                        if (price > 0)
                            od.LimitPrice = price.ToString();
                }
                else
                {
                        decimal number = 0;
                        decimal.TryParse(od.LimitPrice, out number);
                        decimal price = QuasaVan.Util.GetPriceByTick(od.Symbol, number, direction);
                        if (price > 0)
                            od.LimitPrice = price.ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same stepping to StopPrice, always using the row's own symbol.
        /// </summary>
        private void buttonSpinner_price_Spin_1(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                    direction = 1;
                else
                    direction = -1;

                Xceed.Wpf.Toolkit.ButtonSpinner fb = sender as Xceed.Wpf.Toolkit.ButtonSpinner;
                if (fb.Tag == null)
                    return;

                OrderData od = fb.Tag as OrderData;
                if (od == null)
                    return;

                    decimal number = 0;
                    decimal.TryParse(od.StopPrice, out number);
                    decimal price = QuasaVan.Util.GetPriceByTick(od.Symbol, number, direction);
                    if (price > 0)
                        od.StopPrice = price.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles whether this row's iceberg settings are linked with the other linked rows.
        /// Turning the link on assigns DiscloseQtyType -1 and then its saved value, so the last
        /// assignment is always a change of value. This row's EnableIceberg is then copied to every
        /// other linked row. Turning the link off changes nothing else.
        /// </summary>
        private void image_chain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OrderData od = (sender as System.Windows.Controls.Image).Tag as OrderData;
                od.EnableIcebergChain = !od.EnableIcebergChain;

                if (od.EnableIcebergChain)
                {
                    int type = od.DiscloseQtyType;
                    od.DiscloseQtyType = -1;
                    od.DiscloseQtyType = type;
                    if (od.EnableIcebergChain)
                    {
                        foreach (OrderData od2 in orderDatas)
                        {
                            if ((od2 != od) && od2.EnableIcebergChain)
                            {
                                od2.EnableIceberg = od.EnableIceberg;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When this row is linked, its iceberg flag and disclose type are copied to every other
        /// linked row.
        /// </summary>
        private void checkBox_enableIceberg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrderData od = (sender as CheckBox).Tag as OrderData;
                if (od.EnableIcebergChain)
                {
                    foreach (OrderData od2 in orderDatas)
                    {
                        if ((od2 != od) && od2.EnableIcebergChain)
                        {
                            od2.EnableIceberg = od.EnableIceberg;
                            od2.DiscloseQtyType = od.DiscloseQtyType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Passes a disclose-quantity change on to other linked rows that have iceberg on. When
        /// both rows use type 0, the quantity is scaled by the ratio of their increments: 20 with
        /// increment 10 becomes 10 on a row with increment 5. When both use type 1, it is copied as
        /// it is. Mixed types, or a source quantity of 0 under type 0, leave the other row alone.
        /// </summary>
        private void intUpDown_discloseQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                OrderData od = (sender as Xceed.Wpf.Toolkit.IntegerUpDown).Tag as OrderData;
                if (od != null && od.EnableIcebergChain)
                {
                    foreach (OrderData od2 in orderDatas)
                    {
                        if ((od2 != od) && od2.EnableIcebergChain && od2.EnableIceberg)
                        {
                            if (od2.DiscloseQtyType == 0 && od.DiscloseQtyType == 0)
                            {
                                if (od.DiscloseQty != 0)
                                {
                                    od2.DiscloseQty = (int)((double)od.DiscloseQty * (double)od2.DiscloseQtyIncrement / (double)od.DiscloseQtyIncrement);
                                }
                            }                            
                            else if (od2.DiscloseQtyType == 1 && od.DiscloseQtyType == 1)
                            {
                                od2.DiscloseQty = od.DiscloseQty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches Common.newOrderType between single mode (0) and combined mode (1) from the
        /// radio buttons. Clicking the mode that is already active does nothing.
        /// </summary>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioBtn_single.IsChecked == true)
                {
                    if (Common.newOrderType == 0)
                        return;

                    // The flag is global, so the description and submission code read the new mode
                    // too.
                    Common.newOrderType = 0;                    
                }
                else
                {
                    if (Common.newOrderType == 1)
                        return;

                    Common.newOrderType = 1;
                }

                // The rows are rebuilt for the new mode before the account check, so the check
                // below runs on the combined rows.
                ChangeNewOrderTypeSetting();
                if(Common.newOrderType == 1)
                {                    
                    foreach (OrderData od in orderDatas)
                    {
                        // An empty reply for any row blocks combined mode. After the message, the
                        // single button is checked and this handler is re-entered with null
                        // arguments. The inner call sees mode 1 with single checked, switches to 0
                        // and rebuilds the single rows, and the outer call then returns.
                        string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, od.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.SUCC, this, "[radioBtn_Click] GetOrderTypeMatrix BrokerID=" + Common.m_trade_account.BrokerID +
                                    " Account=" + Common.m_trade_account.Account + " Symbol=" + od.Symbol + " ret=" + canMarket);
                        if (canMarket == "")
                        {
                            QuasaVan.DialogWindow dlg = new QuasaVan.DialogWindow(false);
                            Window win = Window.GetWindow(this);
                            dlg.Owner = win;

                            dlg.btn_no.Visibility = Visibility.Hidden;
                            dlg.txtBlock1.Text = Func.GetResource("OptionTrader.k1412", "Not support this order.").ToString();
                            dlg.ShowDialog();

                            radioBtn_single.IsChecked = true;
                            radioBtn_Click(null, null);

                            return;
                        }
                    }
                }

                // The description and the point and margin figures are refreshed only once a mode
                // change stands.
                SetSetOrderBoxDescriptionText();
                UpdatePointAndMargin();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds orderDatas for the mode now in Common.newOrderType. Single mode recreates the
        /// rows from the analysis rows in Common.orderDatas. Combined mode adjusts the leg rows and
        /// inserts one synthetic spread row at index 0, unless a spread row is already present.
        /// </summary>
        private void ChangeNewOrderTypeSetting()
        {
            try
            {
                if (Common.newOrderType == 0)
                {
                    orderDatas.Clear();

                    List<OrderData> odlist = new List<OrderData>();
                    // Each analysis row is copied into a new OrderData marked IsOrderBox, with its
                    // order settings carried over, so later edits change the copies rather than
                    // the shared list's objects. AddOrderData then skips copies whose OrderQty is
                    // 0.
                    foreach (OrderData od in Common.orderDatas.ToList())
                    {
                        if (od.IsAnalysis)
                        {
                            string p = od.StrikePrice_SetPRIADJ;
                            OrderData newod = new OrderData(od.Symbol, od.Name, od.SecurityName, od.Side, od.Price, od.AvgPrice, 0, p,
                                od.CallPut, od.EndDate, od.IV, od.BIV, od.SIV, od.Delta, od.Gamma, od.Theta, od.Vega,
                                od.Bid, od.Ask, od.TradingPrice, od.BidVolume, od.AskVolume, od.Position, od.ReferencePrice,
                                od.IsDetail, od.StrategyNo, od.HV20, od.PIV);
                            newod.Mid = od.Mid;
                            newod.IsOrderBox = true;
                            newod.dataobj = newod;

                            newod.Qty = od.Qty;
                            newod.OrderQty = od.OrderQty;
                            newod.Margin = od.Margin;

                            newod.OrderType = od.OrderType;
                            newod.OrderType2 = od.OrderType2;
                            newod.OrderTypeIndex = od.OrderTypeIndex;
                            newod.PositionEffect = od.PositionEffect;
                            newod.PositionIndex = od.PositionIndex;
                            newod.TimeInForce = od.TimeInForce;
                            newod.EnableOrderType2ComboBox = true;

                            odlist.Add(newod);
                        }
                    }

                    AddOrderData(odlist);

                    // In single mode the MID, HIT and JOIN choices of the second order-type list
                    // are offered again.
                    foreach (OrderData od in orderDatas)
                    {
                        od.OrderType2Visibility_MID = Visibility.Visible;
                        od.OrderType2Visibility_HIT = Visibility.Visible;
                        od.OrderType2Visibility_JOIN = Visibility.Visible;
                    }
                }
                else
                {
                    // When a spread row is already present, the conversion is skipped and only the
                    // visibility changes at the end are applied.
                    bool single = true;
                    foreach (OrderData od in orderDatas)
                    {
                        if (od.IsSpread)
                        {
                            single = false;
                            break;
                        }
                    }

                    if (single)
                    {

                        foreach (OrderData od in orderDatas)
                        {
                            if (od.IsAnalysis)
                            {
                                // For legs whose symbol starts with TC.O.CZCE and whose StrategyNo
                                // is one of the listed numbers: only the order-type entry tagged 2
                                // stays visible, ROD is hidden, TimeInForce becomes 2, and the
                                // side and order-type-2 choices are locked.
                                string[] strategy_no = new string[] { "5", "11", "12", "6", "104", "105", "106" };
                                if (od.Symbol.StartsWith("TC.O.CZCE") && strategy_no.Contains(od.StrategyNo))
                                {
                                    od.ChangeOrderTypeByOrderType2();
                                    foreach (ComboBoxItem o in od.OrderTypeList)
                                    {
                                        if (o.Tag.ToString() != "2")
                                            o.Visibility = Visibility.Collapsed;
                                    }
                                    od.RODVisibility = Visibility.Collapsed;
                                    od.IOCVisibility = Visibility.Visible;
                                    od.FOKVisibility = Visibility.Visible;
                                    od.TimeInForce = 2;
                                    od.EnableBuySell = false;
                                    od.EnableOrderType2ComboBox = false;
                                }
                                od.SetShowPrice(true);
                                // Called for each analysis leg. Each call rescans all rows, so the
                                // column reflects every row's order type at that point.
                                ShowHidePriceColumn();
                                od.Notify("EnableLimitPrice");
                                od.Notify("OrderTypeVisibility");
                                od.Notify("TimeInForceVisibility");
                                od.Notify("PositionEffectVisibility");
                                od.Notify("IcebergVisibility");
                            }
                        }

                        // The combined symbol starts from the first leg as TC.O2 followed by that
                        // leg's parts from the third on. Each later leg adds ^ and its parts from
                        // the fourth on. TC.O.EX.PR.M1.C.10 followed by TC.O.EX.PR.M1.P.9 gives
                        // TC.O2.EX.PR.M1.C.10^PR.M1.P.9.
                        int side = 0;
                        string symbol = "";
                        long sPrice = 0;
                        long lPrice = 0;
                        long bid = 0;
                        long ask = 0;
                        foreach (OrderData od2 in orderDatas)
                        {
                            if (od2.IsAnalysis)
                            {
                                string[] tmps = od2.Symbol.Split('.');
                                if (symbol == "")
                                {
                                    symbol = "TC.O2";
                                    for (int ii = 2; ii < tmps.Length; ii++)
                                    {
                                        symbol = symbol + "." + tmps[ii];
                                    }
                                }
                                else
                                {
                                    symbol += "^";
                                    for (int ii = 3; ii < tmps.Length; ii++)
                                    {
                                        if (ii == 3)
                                        {
                                            symbol += tmps[ii];
                                        }
                                        else
                                        {
                                            symbol = symbol + "." + tmps[ii];
                                        }
                                    }
                                }


                                // Prices are summed in trade units with sold legs negated, and the
                                // totals are then made positive: a bought leg with limit 120 and a
                                // sold leg with limit 80 give 40. side ends as the last leg's
                                // Side.
                                long se = QuasaVan.Util.ConvertToTrade(od2.Symbol, od2.TradingPrice);
                                long pr = QuasaVan.Util.ConvertToTrade(od2.Symbol, od2.LimitPrice);
                                long bi = QuasaVan.Util.ConvertToTrade(od2.Symbol, od2.Bid);
                                long asa = QuasaVan.Util.ConvertToTrade(od2.Symbol, od2.Ask);
                                if (od2.Side == 2)
                                {
                                    se = -se;
                                    pr = -pr;
                                    bi = -bi;
                                    asa = -asa;
                                }
                                sPrice += se;
                                lPrice += pr;
                                bid += bi;
                                ask += asa;
                                side = od2.Side;
                            }
                        }
                        sPrice = Math.Abs(sPrice);
                        lPrice = Math.Abs(lPrice);
                        bid = Math.Abs(bid);
                        ask = Math.Abs(ask);

                        // The spread row takes its name, dates, strategy and most order settings
                        // from orderDatas[0], and the B strike part from orderDatas[1], so at
                        // least two rows are needed. Its prices are the absolute sums converted
                        // back with the first row's symbol.
                        OrderData neworder = new OrderData(symbol, orderDatas[0].Name, orderDatas[0].SecurityName, side,
                            QuasaVan.Util.ConvertToDisplay(orderDatas[0].Symbol, lPrice), "", 0, "", "", orderDatas[0].EndDate, "", "", "",
                            "", "", "", "", QuasaVan.Util.ConvertToDisplay(orderDatas[0].Symbol, bid),
                            QuasaVan.Util.ConvertToDisplay(orderDatas[0].Symbol, ask), "",
                            0, 0, 0, "", false, orderDatas[0].StrategyNo, "", "");
                        neworder.IsOrderBox = true;
                        neworder.IsSpread = true;
                        neworder.StrikePrice_SetPRIADJ_A = orderDatas[0].StrikePrice_SetPRIADJ_A;
                        neworder.StrikePrice_SetPRIADJ_B = orderDatas[1].StrikePrice_SetPRIADJ_B;

                        neworder.OrderTypeList = orderDatas[0].OrderTypeList;
                        neworder.OrderTypeIndex = orderDatas[0].OrderTypeIndex;
                        neworder.OrderType = orderDatas[0].OrderType;
                        neworder.RODVisibility = orderDatas[0].RODVisibility;
                        neworder.IOCVisibility = orderDatas[0].IOCVisibility;
                        neworder.FOKVisibility = orderDatas[0].FOKVisibility;
                        neworder.TimeInForce = orderDatas[0].TimeInForce;
                        neworder.EnableBuySell = orderDatas[0].EnableBuySell;
                        neworder.PriceVisibility = Visibility.Visible;
                        neworder.OrderTypeVisibility = Visibility.Visible;
                        neworder.LimitPriceVisibility = Visibility.Visible;
                        neworder.TimeInForceVisibility = Visibility.Visible;
                        neworder.EnableOrderType2 = false;
                        neworder.TradingPrice = QuasaVan.Util.ConvertToDisplay(orderDatas[0].Symbol, sPrice);
                        neworder.LimitPrice = QuasaVan.Util.ConvertToDisplay(orderDatas[0].Symbol, lPrice);
                        neworder.OrderQty = orderDatas[0].OrderQty;
                        neworder.Qty = orderDatas[0].Qty;
                        neworder.CanUseIceberg = orderDatas[0].CanUseIceberg;
                        neworder.QtyIncrement = orderDatas[0].QtyIncrement;
                        neworder.DiscloseQtyIncrement = orderDatas[0].DiscloseQtyIncrement;
                        neworder.DiscloseQty = orderDatas[0].DiscloseQty;
                        neworder.DiscloseQtyMin = orderDatas[0].DiscloseQtyMin;
                        neworder.DiscloseQtyMax = orderDatas[0].DiscloseQtyMax;
                        // PositionIndex 1 maps to PositionEffect 0 when NewOrderSpread sends the
                        // order.
                        neworder.PositionIndex = 1;
                        neworder.dataobj = neworder;
                        List<OrderData> odataList = new List<OrderData>();
                        foreach (OrderData od2 in orderDatas)
                        {
                            if (od2.IsAnalysis)
                                odataList.Add(od2);
                        }
                        // dataobj2 keeps the legs for the spinner's tick lookup, and each row
                        // points back to the spread row through dataobj_spread.
                        neworder.dataobj2 = odataList;

                        neworder.Notify("EnableLimitPrice");
                        neworder.Notify("OrderTypeVisibility");
                        neworder.Notify("TimeInForceVisibility");
                        neworder.Notify("PositionEffectVisibility");
                        neworder.Notify("IcebergVisibility");
                        // Price changes on the spread row also refresh the point and margin
                        // figures.
                        neworder.PriceChanged_Ins += new OrderData.PriceChanged_InsEventHandler(UpdatePointAndMargin);

                        foreach (OrderData od in orderDatas)
                        {
                            od.dataobj_spread = neworder;
                        }

                        // Inserting at index 0 puts the spread row where NewOrderSpread reads its
                        // price, side, symbol and quantity, and moves the existing rows up by one.
                        orderDatas.Insert(0, neworder);
                    }

                    // In combined mode every row, the new spread row included, hides the MID, HIT
                    // and JOIN choices and has OrderType2 set to 4.
                    foreach(OrderData od2 in orderDatas)
                    {
                        od2.OrderType2Visibility_MID = Visibility.Collapsed;
                        od2.OrderType2Visibility_HIT = Visibility.Collapsed;
                        od2.OrderType2Visibility_JOIN = Visibility.Collapsed;
                        od2.OrderType2 = 4;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recomputes the box figures into sodata: the point as the absolute cost with a title
        /// chosen by sign, the used margin as Equity, and the market value only while some row has
        /// a TC.S. symbol. CalcCost and AddOrderData parse Equity back, so they see the margin from
        /// the last call here.
        /// </summary>
        private void UpdatePointAndMargin()
        {
            try
            {
                decimal p = Common.CalcCost(orderDatas);
                sodata.Point = Math.Abs(p).ToString("N");
                // A cost of zero or more uses the k1802 title and a negative cost uses k18021; for
                // example, -350 shows as 350 under k18021.
                if (p >= 0)
                    sodata.PointTitle = Func.GetResource("OptionTrader.k1802").ToString();
                else
                    sodata.PointTitle = Func.GetResource("OptionTrader.k18021").ToString();

                // The used margin from CalcUsedMargin goes into Equity, the field that is also
                // added in the cost formula.
                decimal m = Common.CalcUsedMargin(orderDatas);
                sodata.Equity = m.ToString("N");

                bool hasStock = false;
                foreach (OrderData od in orderDatas)
                {
                    if (od.Symbol.StartsWith("TC.S."))
                    {
                        hasStock = true;
                        break;
                    }
                }
                if (hasStock)
                {
                    sodata.MarketValueVisibility = Visibility.Visible;

                    decimal mv = Common.CalcMarketValue(orderDatas.ToList());
                    if (mv >= 0)
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1036").ToString();
                    else
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1037").ToString();
                    sodata.MarketValue = Math.Abs(mv).ToString("N");
                }
                else
                    sodata.MarketValueVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A typed character is kept only when IsTextAllowed_PosNum accepts it. Copy, cut and paste
        /// are blocked separately in textBox_PreviewExecuted.
        /// </summary>
        private void text_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        private void text_StopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Disclose-quantity input accepts only what IsTextAllowed_PosInt allows.
        /// </summary>
        private void intUpDown_discloseQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Blocks the copy, cut and paste commands, so text enters only through typed input that
        /// the PreviewTextInput filters check.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut ||
                        e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Changing the disclose type resets the disclose increment to the row's QtyIncrement for
        /// index 0 and to 1 otherwise, and sets DiscloseQty to one increment. Linked rows take the
        /// same type and are reset the same way. A SelectedIndex of -1 is ignored, and errors are
        /// swallowed without logging.
        /// </summary>
        private void comboBox_qtyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combobox = sender as ComboBox;
                OrderData od = combobox.Tag as OrderData;
                if (od != null)
                {
                    if (combobox.SelectedIndex == -1)
                        return;

                    if (combobox.SelectedIndex == 0)
                    {
                        od.DiscloseQtyIncrement = od.QtyIncrement;
                    }
                    else
                    {
                        od.DiscloseQtyIncrement = 1;
                    }
                    od.DiscloseQty = od.DiscloseQtyIncrement;

                    if (od.EnableIcebergChain)
                    {
                        foreach (OrderData od2 in orderDatas)
                        {
                            if ((od2 != od) && od2.EnableIcebergChain)
                            {
                                od2.DiscloseQtyType = od.DiscloseQtyType;
                                if (od2.DiscloseQtyType == 0)
                                {
                                    od2.DiscloseQtyIncrement = od2.QtyIncrement;
                                }
                                else
                                {
                                    od2.DiscloseQtyIncrement = 1;
                                }
                                od2.DiscloseQty = od2.DiscloseQtyIncrement;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }

    
}
