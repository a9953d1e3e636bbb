/*
 * Keeps the trading screens' shared account state in step with the trade and quote connections. It
 * opens both connections on first load and turns the trade connection's account, margin, position
 * and execution-report callbacks into static keyed maps and observable lists. It also subscribes
 * quotes for the selected account's held symbols, so each position row gets live prices and a
 * profit-and-loss figure. Handlers update the dictionaries directly but queue most changes to the
 * bound lists through the Dispatcher. Other parts learn of changes through framework messages, and
 * can ask for a margin refresh through one. Because all state is static, every instance shares the
 * same connections, maps and lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using TCTradeWrapperAPILib;
using QuasaVan;
using System.Collections.Concurrent;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;
using static QuasaVan.Util;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

namespace Q7_Trade
{
    /// <summary>
    /// AccountManager.xaml 的互動邏輯
    /// </summary>
    public partial class AccountManager : UserControl
    {
        /// <summary>
        /// Trade connection shared by every instance. ResetTradeAPI sets it before connecting, and
        /// every handler that fetches account or report data reads it.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// Quote connection set by ResetQuoteAPI; DoSubSymbol and DoUnSubSymbol do nothing while it
        /// is null.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Account code of the current selection. "" means none yet, which makes the full-account
        /// handler select the first row.
        /// </summary>
        public static string strSelectedAccount = "";
        public static ADIAccount selectedAccount = null;
        /// <summary>
        /// Accounts keyed by the Account code alone, without BrokerID; rebuilt from scratch on each
        /// full account update.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();

        /// <summary>
        /// Execution reports keyed by report ID; after a report reset the UI list is rebuilt from
        /// these values.
        /// </summary>
        public static Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        /// <summary>
        /// One margin row per account code. The same object sits in marginDataList, so setting its
        /// properties updates the display.
        /// </summary>
        public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();
        /// <summary>
        /// Position rows keyed by Account followed directly by Symbol, with no separator. Each
        /// value is the same object shown in positionDataList.
        /// </summary>
        public static Dictionary<string, PositionData> dict_positionData = new Dictionary<string, PositionData>();
        /// <summary>
        /// Maps account code to account name, used to fill the name column of report rows.
        /// </summary>
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
        /// <summary>
        /// These collections feed controls, so handlers queue their adds, removes and replacements
        /// through the Dispatcher.
        /// </summary>
        public static ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();
        public static ObservableCollection<ReportData> reportDataList = new ObservableCollection<ReportData>();
        public static ObservableCollection<PositionData> positionDataList = new ObservableCollection<PositionData>();
        public static ObservableCollection<MarginData> marginDataList = new ObservableCollection<MarginData>();
        /// <summary>
        /// Symbols subscribed for the selected account. Kept without duplicates so each symbol is
        /// subscribed once and unsubscribed when the selection changes or the position goes.
        /// </summary>
        private List<String> m_subSymbolList = new List<string>();
        private Dictionary<string, decimal> m_dict_AccPL = new Dictionary<string, decimal>();
        public AccountManager()
        {
            InitializeComponent();
            // The combo shares the static list, so rebuilding it in the account handler refreshes
            // the drop-down.
            comboAccount.ItemsSource = accountDataList;
            // Joins the message group that OnFrameworkMessageEx checks, so other parts can ask for
            // margin data.
            Func.RegisterMessage(this, "KeyTrader_QueryMarginData", false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each connection is created once per process on its own thread. A later instance sees
            // the static field already set and reuses it.
            if (TradeAPI == null)
            {
                new Thread(() =>
                {
                    ResetTradeAPI();
                }).Start();
            }
            if (QuoteAPI == null)
            {
                new Thread(() =>
                {
                    ResetQuoteAPI();
                }).Start();
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "KeyTrader_QueryMarginData")
            {
                // A null payload becomes "", which GetMarginData treats as every account.
                string strAccount = MsgData == null ? "" : MsgData.ToString();
                GetMarginData(strAccount);
            }
        }

        private void GetMarginData(string strAccount = "")
        {
            try
            {
                // The answers to these queries are read in the future-margin case of
                // TradeAPI_OnAccountUpdate.
                foreach (string accountKey in accountMap.Keys)
                {
                    // "" matches every account; otherwise only the account whose code equals
                    // strAccount matches, so an unknown code sends no query.
                    if (strAccount == "" || strAccount == accountKey)
                    {
                        ADIAccount account = accountMap[accountKey];
                        TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_MARGIN, account.BrokerID, account.Account);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AccountChanged()
        {
            try
            {
                // The selected value is read as a string. Anything else becomes null and ends in
                // an account-change message with a null payload.
                string selAccount = comboAccount.SelectedValue as string;

                if (selAccount != null && accountMap.ContainsKey(selAccount))
                {
                    ADIAccount account = accountMap[selAccount];
                    if (account != null)
                    {
                        // Old subscriptions are dropped first, so the previous account's quotes
                        // stop before the new account's symbols are subscribed.
                        foreach (string strSymbol in m_subSymbolList)
                        {
                            DoUnSubSymbol(strSymbol);
                        }
                        m_subSymbolList.Clear();

                        selectedAccount = account;
                        strSelectedAccount = account.Account;
                        // Subscribes each distinct symbol the new account holds. Two rows of one
                        // symbol subscribe it once.
                        foreach (PositionData pd in dict_positionData.Values)
                        {
                            if (pd.Account == strSelectedAccount)
                            {
                                if (!m_subSymbolList.Contains(pd.Symbol))
                                {
                                    m_subSymbolList.Add(pd.Symbol);
                                    DoSubSymbol(pd.Symbol);
                                }
                            }
                        }
                        // Tells listeners about the change: the payload is the account code, or
                        // null when no valid account is selected.
                        Func.SendMessage(null, Define.MessageType.Local, account.Account, "KeyTrader_ChangeAccount");
                    }
                    else
                        Func.SendMessage(null, Define.MessageType.Local, null, "KeyTrader_ChangeAccount");
                }
                else
                    Func.SendMessage(null, Define.MessageType.Local, null, "KeyTrader_ChangeAccount");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // The core names the account as "BrokerID-Account"; rows and the selection use the account.
            ADIAccount maskAccount = accountMap.Values.FirstOrDefault(a => a.BrokerID + "-" + a.Account == AccMask);
            // When no account matches, the raw mask itself is used as the account code, so rows
            // are still keyed.
            string strAccount = maskAccount != null ? maskAccount.Account : AccMask;
            switch (dataType)
            {
                // Full account list: indexes 0 to itemCount-1 are fetched, and only fetches
                // returning exactly one record are kept.
                case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ALL_ACCOUNT:
                    try
                    {
                        // Clearing first drops accounts that no longer exist. strSelectedAccount
                        // is kept so the selection can be restored below.
                        accountMap.Clear();
                        dict_accountName.Clear();
                        Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnAccountUpdate] itemCount=" + itemCount);
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount account = new ADIAccount();
                            int cnt = TradeAPI.GetAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ALL_ACCOUNT, i, "", account);
                            if (cnt == 1)
                            {
                                accountMap[account.Account] = account;
                                dict_accountName[account.Account] = account.AccountName;
                                Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnAccountUpdate] account = " + account.Account);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    // The list is rebuilt on the UI thread at ContextIdle. Only enabled accounts
                    // are listed, so a disabled account stays in accountMap but is not offered in
                    // the drop-down.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            accountDataList.Clear();
                            foreach (string accountKey in accountMap.Keys)
                            {
                                ADIAccount account = accountMap[accountKey];
                                if (account.Status == (int)ADIAccountStatus.ADI_ENABLE)
                                {
                                    AccountData data = new AccountData(account.Account, account.AccountName, account.BrokerID);
                                    accountDataList.Add(data);
                                }
                            }
                            // The previous selection is restored by its index in the new list. If
                            // that account is gone, the first row is selected and AccountChanged
                            // runs.
                            if (strSelectedAccount != "" && accountMap.ContainsKey(strSelectedAccount))
                            {
                                AccountData selAccountData = accountDataList.FirstOrDefault(p => p.Account == strSelectedAccount);
                                if (selAccountData != null)
                                    comboAccount.SelectedIndex = accountDataList.IndexOf(selAccountData);
                            }
                            else
                            {
                                comboAccount.SelectedIndex = 0;
                                AccountChanged();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    // BeginInvoke returns without waiting, so this message carries the selection
                    // as it stands before the queued rebuild runs.
                    Func.SendMessage(null, Define.MessageType.Local, strSelectedAccount, "KeyTrader_ChangeAccount");
                    break;
                case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_MARGIN:
                    try
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIFutureMargin margin = new ADIFutureMargin();
                            int cnt = TradeAPI.GetAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_MARGIN, i, AccMask, margin);
                            if (cnt == 1)
                            {
                                MarginData myData = null;
                                // One MarginData per account: the first reply creates and
                                // registers it, later replies overwrite the same object's fields.
                                if (dict_marginData.ContainsKey(strAccount))
                                {
                                    myData = dict_marginData[strAccount];
                                }
                                else
                                {
                                    // Created with blank fields and stored in the dictionary at
                                    // once, but added to marginDataList only when the UI thread
                                    // runs the queued add. The property updates below can land
                                    // before the row appears.
                                    myData = new MarginData("", margin.LoginID, strAccount, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                                    dict_marginData[strAccount] = myData;

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            marginDataList.Add(myData);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                // Each field is read by name as a raw integer.
                                Int64 beginningBalance = margin.GetMarginValue("BeginningBalance");
                                Int64 preCredit = margin.GetMarginValue("PreCredit");
                                Int64 preMortgage = margin.GetMarginValue("PreMortgage");
                                Int64 mortgage = margin.GetMarginValue("Mortgage");
                                Int64 deposit = margin.GetMarginValue("Deposit");
                                Int64 withdraw = margin.GetMarginValue("Withdraw");
                                Int64 endingBalance = margin.GetMarginValue("EndingBalance");
                                Int64 grossPL = margin.GetMarginValue("GrossPL");
                                Int64 grossOptionPL = margin.GetMarginValue("GrossOptionPL");
                                Int64 openTradeEquity = margin.GetMarginValue("OpenTradeEquity");
                                Int64 commission = margin.GetMarginValue("Commissions");
                                Int64 currMargin = margin.GetMarginValue("CurrMargin");
                                Int64 frozenMargin = margin.GetMarginValue("FrozenMargin");
                                Int64 frozenCommission = margin.GetMarginValue("FrozenCommission");
                                Int64 frozenCash = margin.GetMarginValue("FrozenCash");
                                Int64 credit = margin.GetMarginValue("Credit");
                                Int64 excessEquity = margin.GetMarginValue("ExcessEquity");
                                Int64 reserveBalance = margin.GetMarginValue("ReserveBalance");
                                Int64 drawQuota = margin.GetMarginValue("WithdrawQuota");
                                Int64 preMargin = margin.GetMarginValue("PreMargin");

                                // Each raw value is divided by MARGIN_FACTOR as a decimal and
                                // formatted with "N", which uses the culture's group separator and
                                // decimal digits. long.MinValue marks a missing field and becomes
                                // "".
                                myData.BeginningBalance = beginningBalance != long.MinValue ? (beginningBalance / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.PreCredit = preCredit != long.MinValue ? (preCredit / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.PreMortgage = preMortgage != long.MinValue ? (preMortgage / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.Mortgage = mortgage != long.MinValue ? (mortgage / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.Deposit = deposit != long.MinValue ? (deposit / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.Withdraw = withdraw != long.MinValue ? (withdraw / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.EndingBalance = endingBalance != long.MinValue ? (endingBalance / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.GrossPL = grossPL != long.MinValue ? (grossPL / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.GrossOptionPL = grossOptionPL != long.MinValue ? (grossOptionPL / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.Commission = commission != long.MinValue ? (commission / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.CurrMargin = currMargin != long.MinValue ? (currMargin / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.FrozenMargin = frozenMargin != long.MinValue ? (frozenMargin / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.FrozenCommission = frozenCommission != long.MinValue ? (frozenCommission / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.FrozenCash = frozenCash != long.MinValue ? (frozenCash / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.Credit = credit != long.MinValue ? (credit / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.ExcessEquity = excessEquity != long.MinValue ? (excessEquity / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.ReserveBalance = reserveBalance != long.MinValue ? (reserveBalance / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.WithdrawQuota = drawQuota != long.MinValue ? (drawQuota / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                                myData.PreMargin = preMargin != long.MinValue ? (preMargin / (decimal)Defines.MARGIN_FACTOR).ToString("N") : "";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    // Sent even when reading failed, and the payload is the raw mask rather than
                    // the resolved account code.
                    Func.SendMessage(this, Define.MessageType.Local, AccMask, "KeyTrader_Margin_RefreshData");
                    break;
                // The reply is treated as the account's whole position set: afterwards, rows of
                // this account whose symbol was not in it are removed.
                case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION:
                    Func.SystemLogger(Define.LogStatus.Debug, this, ".............ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);
                    List<string> holdSymbols = new List<string>();
                    try
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Nothing is read for an empty mask, so holdSymbols stays empty for
                            // that reply.
                            if (AccMask != "")
                            {
                                ADIFuturePosition pos = new ADIFuturePosition();
                                int cnt = TradeAPI.GetAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION, i, AccMask, pos);
                                // An entry needs a successful fetch, a symbol and a non-negative
                                // average price. Skipped entries are not counted as held, so any
                                // existing row for them is removed by the sweep below.
                                if (cnt == 1 && pos.Symbol != "" && pos.AvgPrice >= 0)
                                {
                                    Func.SystemLogger(Define.LogStatus.Debug, this, string.Format("Account={0},Security={1},Month={2},Side={3},Quantity={4},SumBuyQty={5},SumSellQty={6},AvgPrice={7},Symbol={8},StrikePrice={9}", pos.Account, pos.Security, pos.Month, pos.Side, pos.Quantity, pos.SumBuyQty, pos.SumSellQty, pos.AvgPrice, pos.Symbol, pos.StrikePrice));
                                    string symbol = pos.Symbol;

                                    //解決同步ADI Position data ，數量都是零，會產生大量空白行的問題
                                    if (pos.Quantity <= 0 && pos.SumBuyQty <= 0 && pos.SumSellQty <= 0)
                                    {
                                        // For an all-zero entry, the matching row's quantities are
                                        // zeroed. The continue keeps the symbol out of
                                        // holdSymbols, so the sweep then removes that row. For
                                        // example, a reply with A at quantity 3 and B all zero
                                        // updates A, then zeroes and removes B.
                                        foreach (PositionData posData in positionDataList)
                                        {
                                            if (posData.Account == strAccount && posData.Symbol == pos.Symbol)
                                            {
                                                posData.Qty = 0;
                                                posData.SumBuyQty = 0;
                                                posData.SumSellQty = 0;
                                                break;
                                            }
                                        }

                                        continue;
                                    }

                                    // Only symbols that reach this point count as held.
                                    holdSymbols.Add(symbol);


                                    // TryParse leaves 0 when the text is missing or not a number.
                                    Int64 commission = 0; Int64.TryParse(pos.GetItemData("Commission"), out commission);
                                    Int64 settlementPrice = 0; Int64.TryParse(pos.GetItemData("SettlementPrice"), out settlementPrice);

                                    // TQty and YQty are the Today and Yd buy-minus-sell
                                    // differences. Prices are converted for display, with "" for
                                    // Int64.MinValue, and UsedMargin and commission are scaled by
                                    // MARGIN_FACTOR.
                                    PositionData data = new PositionData(
                                    strAccount,
                                    QuasaVan.Util.GetProductShowName(pos.Symbol),
                                    pos.Side.ToString(),
                                    pos.Quantity,
                                     pos.TodayBuyQty - pos.TodaySellQty,
                                     pos.YdBuyQty - pos.YdSellQty,
                                    pos.SumBuyQty,
                                    pos.SumSellQty,
                                    pos.AvgPrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.AvgPrice) : "",
                                    pos.BuyAvgPrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.BuyAvgPrice) : "",
                                    pos.SellAvgPrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.SellAvgPrice) : "",
                                    pos.UnrealizedPL != Int64.MinValue ? pos.UnrealizedPL / Defines.PRICE_FACTOR : Int64.MinValue,
                                    pos.BrokerID,
                                    pos.Symbol,
                                    pos.CurrencyToSystem,
                                    pos.AccountName,
                                    pos.UsedMargin != Int64.MinValue ? (pos.UsedMargin / Defines.MARGIN_FACTOR).ToString("N") : "",
                                    commission != Int64.MinValue ? ((decimal)commission / Defines.MARGIN_FACTOR).ToString("N") : "",
                                    pos.StrikePrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.StrikePrice) : "",
                                    pos.CallPut,
                                    pos.SettlementPrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.SettlementPrice) : "",
                                    pos.PrevSettlementPrice != Int64.MinValue ? QuasaVan.Util.ConvertToDisplay(symbol, pos.PrevSettlementPrice) : "",
                                    "", "", "", 0, true);
                                    data.dataobj = data;
                                    // Merges into the existing row with the same account and
                                    // symbol, or adds this one as a new row.
                                    AddPositionData(data);

                                    // Only the selected account's symbols are subscribed; another
                                    // account's rows get prices once it is selected and
                                    // AccountChanged subscribes them.
                                    if (strAccount == strSelectedAccount)
                                    {
                                        if (!m_subSymbolList.Contains(data.Symbol))
                                        {
                                            m_subSymbolList.Add(data.Symbol);
                                            DoSubSymbol(data.Symbol);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // Sweep: every row of this account whose symbol is not held is collected. Its
                    // quote is dropped only if the account is selected, and its Future symbol is
                    // dropped whenever it is set and not held.
                    List<PositionData> removeList = new List<PositionData>();
                    foreach (PositionData posData2 in positionDataList)
                    {
                        if (posData2.Account == strAccount && !holdSymbols.Contains(posData2.Symbol))
                        {
                            removeList.Add(posData2);
                            if (strAccount == strSelectedAccount)
                            {
                                m_subSymbolList.Remove(posData2.Symbol);
                                DoUnSubSymbol(posData2.Symbol);
                            }

                            if (posData2.Future != "" && posData2.Future != null && !holdSymbols.Contains(posData2.Future))
                            {
                                DoUnSubSymbol(posData2.Future);
                            }
                        }
                    }

                    // Removal from both the dictionary and the list happens on the UI thread.
                    // Until it runs, quotes still reach the doomed rows through dict_positionData.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                   {
                       try
                       {
                           for (int i = 0; i < removeList.Count; i++)
                           {
                               dict_positionData.Remove(removeList[i].Account + removeList[i].Symbol);
                               positionDataList.Remove(removeList[i]);
                           }
                           removeList.Clear();
                       }
                       catch (Exception ex)
                       {
                           Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                       }
                   }));
                    // The payload is the raw mask, not the resolved account code.
                    Func.SendMessage(this, Define.MessageType.Local, AccMask, "KeyTrader_Position_RefreshData");
                    break;
            }
        }

        /// <summary>
        /// Merges a freshly built row into the shared position state by its Account+Symbol key.
        /// </summary>
        private void AddPositionData(PositionData pdata)
        {
            try
            {
                // For an existing row, values are copied onto the displayed object so bindings
                // update in place. Bid, Ask and TradingPrice are not copied, so the last quote
                // stays until the next tick.
                if (dict_positionData.ContainsKey(pdata.Account + pdata.Symbol))
                {
                    PositionData data = dict_positionData[pdata.Account + pdata.Symbol];
                    if (data != null)
                    {
                        data.Qty = 0; //先歸零解決Position下剛好歸零時有時會看到上一次的數據還留在Data Grid資料
                        data.Qty = pdata.Qty;
                        data.SumBuyQty = pdata.SumBuyQty;
                        data.SumSellQty = pdata.SumSellQty;
                        data.TQty = pdata.TQty;
                        data.YQty = pdata.YQty;
                        data.Side = pdata.Side;
                        data.AvgPrice = pdata.AvgPrice;
                        data.Fee = pdata.Fee;
                        data.StrikePrice = pdata.StrikePrice;
                        data.CallPut = pdata.CallPut;
                        data.UsedMargin = pdata.UsedMargin;
                        data.PL = pdata.PL;
                        data.ColorSide = pdata.ColorSide;
                        data.ColorQty = pdata.ColorQty;
                        data.ColorAvgPrice = pdata.ColorAvgPrice;
                        data.IsShow = true;
                    }
                }
                else
                {
                    // A new row enters the dictionary at once but reaches the bound list only when
                    // the queued add runs on the UI thread.
                    dict_positionData[pdata.Account + pdata.Symbol] = pdata;


                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        positionDataList.Add(pdata);
                    }));
                }

                // Without a point value, PL cannot be scaled, so pdata gets the resource text and
                // neutral color. CalculatePL leaves PL alone in that case unless its guard sets
                // "-".
                InstrumentInfo ii = Util.GetInstrumentInfo(pdata.Symbol);
                string pv = ii.PointValue;
                if (pv == "")
                {
                    pdata.PL = (Func.GetResource("PositionReport.k00", "No multiplier")).ToString();
                    pdata.ColorPL = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            // The text before the first '-' is the ID used to fetch the report; an ID with no '-'
            // is used whole. For example, "X-1" fetches "X".
            string reportID = recReportID.Split('-')[0];
            try
            {
                var report = new RPTExecutionReport();
                int ret = TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_EXECUTION_REPORT, reportID, report);
                if (ret == 1)
                {
                    // Stored under the full received ID, not the shortened one.
                    reportMap[recReportID] = report;


                    Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnExecutionReport] ReportID = " + report.ReportID + " ExecType = " + report.ExecType + " Symbol = " + report.Symbol);
                    try
                    {
                        AddReportData(report, DispatcherPriority.Normal);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else if (ret == -1)
                {
                    // A -1 result removes the entry kept under the shortened ID.
                    if (reportMap.ContainsKey(reportID))
                        reportMap.Remove(reportID);
                }

                // The refresh message goes out after each callback whatever the fetch returned,
                // unless an exception skipped it.
                Func.SendMessage(this, Define.MessageType.Local, "", "KeyTrader_Report_RefreshData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnReportReset()
        {
            try
            {
                // Does nothing before ResetTradeAPI has set the connection.
                if (TradeAPI == null) return;

                // The Clear is queued at Normal priority ahead of the adds that AddReportData
                // queues at the same priority. The Dispatcher runs equal-priority items in order,
                // so the list is emptied before the rebuilt rows arrive.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        reportDataList.Clear();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // The map is refilled from the full ID list, fetching each report by its own ID.
                reportMap.Clear();
                RPTReports reports = new RPTReports();
                TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_ALL_EXECUTION_REPORT, "", reports);
                Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);
                for (int i = 0; i < reports.Count; i++)
                {
                    string reportID = reports.GetReportID(i);
                    var report = new RPTExecutionReport();
                    int ret = TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_EXECUTION_REPORT, reportID, report);
                    if (ret == 1)
                        reportMap[reportID] = report;
                    else if (ret == -1)
                    {
                        if (reportMap.ContainsKey(reportID))
                            reportMap.Remove(reportID);
                    }
                }

                // The values are copied to a list before the rows are queued.
                var list = reportMap.Values.ToList();
                foreach (RPTExecutionReport report in list)
                {
                    AddReportData(report, DispatcherPriority.Normal);
                }
                Func.SendMessage(this, Define.MessageType.Local, "", "KeyTrader_Report_RefreshData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns one execution report into a display row and merges it into reportDataList on the
        /// UI thread.
        /// </summary>
        private void AddReportData(RPTExecutionReport report, DispatcherPriority priority)
        {
            // A null report is ignored.
            if (report == null) return;
            try

            {
                string transactDate = report.TransactDate.ToString();
                string transactTime = "";
                try
                {
                    // A date of at least eight characters is split as four, two and two characters
                    // joined by slashes.
                    if (transactDate.Length >= 8)
                        transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                    // TransactTime is packed as hhmmss digits: 93015 gives 9, 30 and 15, which are
                    // shown as "09:30:15".
                    transactTime = string.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000) % 100, (report.TransactTime / 100) % 100, report.TransactTime % 100);
                    // The time is taken as UTC and shown in local time, with the date in the
                    // culture's short format. If parsing fails, the time is blank and the date
                    // keeps its slash form, or its raw digits when shorter than eight.
                    DateTime time = DateTime.SpecifyKind(DateTime.Parse(transactDate + " " + transactTime), DateTimeKind.Utc);
                    DateTime newTime = time.ToLocalTime();
                    transactDate = newTime.ToShortDateString();
                    transactTime = newTime.TimeOfDay.ToString();
                }
                catch (Exception)
                {
                    transactTime = "";
                }
                string condName = "";
                Newtonsoft.Json.Linq.JObject json = null;
                // UserKey3 may hold JSON. If it parses to an object with a "COND" property, that
                // text becomes condName; anything else leaves condName blank.
                try
                {
                    json = Newtonsoft.Json.JsonConvert.DeserializeObject(report.UserKey3) as Newtonsoft.Json.Linq.JObject;
                }
                catch (Exception)
                {
                }
                if (json != null)
                {
                    if (json["COND"] != null)
                    {
                        condName = json["COND"].ToString();
                    }
                }

                // Strike and CallPut are filled only for symbols containing "TC.O.", and the
                // average price only when CumQty > 0. Negative stop or limit prices show blank,
                // and the account name is blank when the code is unknown.
                ReportData data = new ReportData(transactDate, transactTime, report.Account, report.ReportID.Split('-')[0], Util.GetProductShowName(report.Symbol), report.Side.ToString(), report.PositionEffect.ToString(), report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType), report.OrderQty, report.CumQty, (report.StopPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StopPrice)), (report.Price < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.Price)), report.CumQty > 0 ? Util.ConvertToDisplay(report.Symbol, report.AvgPrice) : "", report.ExecType.ToString(), report.OrderResult, report.UserKey1, (Func.GetResource("KeyTrader.TradeReport.orderType" + report.OrderType, null)).ToString(), (Func.GetResource("KeyTrader.TradeReport.k53" + report.TimeInForce, report.TimeInForce.ToString())).ToString(), report.OrderID, condName, report.GetItemData("ItsOdSeq"), report.ExecType, report.LeavesQty, report.Symbol.Contains("TC.O.") ? report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "", report.Symbol.Contains("TC.O.") ? report.CallPut : "", report.Symbol, dict_accountName.ContainsKey(report.Account) ? dict_accountName[report.Account] : "");
                // idx and orderPrice are captured by the queued lambda and set only when it runs
                // on the UI thread.
                int idx = -1;
                string orderPrice = "";
                // The existing row is found on the UI thread by account and short report ID.
                // Its order price is carried over so a later report without one keeps the earlier
                // price.
                this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                {
                    try
                    {
                        foreach (ReportData rd in reportDataList)
                        {
                            if (rd.Account == data.Account && rd.ReportID == data.ReportID)
                            {
                                orderPrice = rd.OrderPrice;
                                idx = reportDataList.IndexOf(rd);
                                break;
                            }
                        }

                        // On a matching row, ExecType 12 copies only the Note and leaves the other
                        // columns; any other type replaces the row. Without a match, the report is
                        // appended whatever its ExecType.
                        if (idx != -1)
                        {
                            if (orderPrice != "")
                                data.OrderPrice = orderPrice;
                            if (data.ExecType == 12)
                                reportDataList[idx].Note = data.Note;
                            else
                                reportDataList[idx] = data;
                        }
                        else
                            if (data.ExecType != 12)
                            reportDataList.Add(data);
                        else
                            reportDataList.Add(data);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates the part's trade connection (shared by the order screens) and attaches the account,
        /// report and reset handlers before connecting, so the first account list is not missed.
        /// </summary>
        private void ResetTradeAPI()
        {
            try
            {
                // Handlers are attached before Connect so no callback fires without a listener.
                CTCTradeAPIEx api = Trade.GetTradeAPI();
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                api.OnExecutionReport += TradeAPI_OnExecutionReport;
                api.OnReportReset += TradeAPI_OnReportReset;
                // The static field is set before Connect because the handlers fetch data through
                // TradeAPI.
                TradeAPI = api;
                // The order box gets the same connection instance.
                OrderBox.TradeAPI = api;
                Trade.Connect(api);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates the quote connection that prices the positions (and serves the symbol lookup).
        /// </summary>
        private void ResetQuoteAPI()
        {
            try
            {
                TCQuoteAPIEx api = new TCQuoteAPIEx();
                // Handlers are attached before connecting; the instrument-info handler is hooked
                // to this quote connection.
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;
                // Set before Connect so DoSubSymbol can subscribe as soon as positions arrive.
                QuoteAPI = api;
                // Host address and system name come from the app's global permanent data, with "."
                // and "" used when unset.
                api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DoSubSymbol(string symbol)
        {
            // Empty symbols are ignored, as are calls before the quote connection exists. Such a
            // symbol stays in m_subSymbolList without being subscribed.
            if (symbol == "" || QuoteAPI == null) return;
            Quote.SubSymbol(QuoteAPI, 1, symbol);
        }

        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null) return;
            Quote.UnSubSymbol(QuoteAPI, 1, symbol);
        }

        /// <summary>
        /// A real-time quote of a held symbol: its rows take the bid, ask and last price, and their PL
        /// is worked out at the last price.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Only DataType 1 is handled; all other data types return at once.
            if (DataType != 1) return;
            try
            {
                string symbol;
                Int64 bid, ask, last;
                // SecurityType picks the quote class to cast to; unknown types are ignored.
                switch (SecurityType)
                {
                    case 1:
                        QuoteDataStock stock = (QuoteDataStock)QuoteData;
                        symbol = stock.Symbol; bid = stock.Bid; ask = stock.Ask; last = stock.TradingPrice;
                        break;
                    case 2:
                        QuoteDataFuture future = (QuoteDataFuture)QuoteData;
                        symbol = future.Symbol; bid = future.Bid; ask = future.Ask; last = future.TradingPrice;
                        break;
                    case 3:
                        QuoteDataOption option = (QuoteDataOption)QuoteData;
                        symbol = option.Symbol; bid = option.Bid; ask = option.Ask; last = option.TradingPrice;
                        break;
                    default:
                        return;
                }
                // Iterates a snapshot and updates every row with this symbol, so a symbol held in
                // several accounts updates each of their rows.
                foreach (PositionData data in dict_positionData.Values.ToList())
                {
                    if (data.Symbol != symbol) continue;
                    data.Bid = bid == Int64.MinValue ? "" : Util.ConvertToDisplay(symbol, bid);
                    data.Ask = ask == Int64.MinValue ? "" : Util.ConvertToDisplay(symbol, ask);
                    // Int64.MinValue becomes "", which sends CalculatePL down its "-" branch, so
                    // that value never enters the arithmetic.
                    data.TradingPrice = last == Int64.MinValue ? "" : Util.ConvertToDisplay(symbol, last);
                    CalculatePL(data, last);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case (int)QuoteCmdCode.QUOTE_CMD_CONNECT:
                        break;
                    case (int)QuoteCmdCode.QUOTE_CMD_DISCONNECT:
                        break;
                }
            }
        }

        /// <summary>
        /// Recomputes each position row's cost on a separate thread when instrument information
        /// changes.
        /// </summary>
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAPI_OnInstrumentInfoUpdate]");
            new Thread(() =>
            {
                try
                {
                    foreach (PositionData data in positionDataList)
                    {
                        data.CalcCost();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        private void CalculatePL(PositionData data, Int64 price)
        {
            try
            {
                // A missing average or last price ("", "-" or null), or a zero quantity, gives PL
                // "-" and neutral colors.
                if (data.AvgPrice == null || data.AvgPrice == "-" || data.AvgPrice == "" || data.Qty == 0 || data.TradingPrice == null || data.TradingPrice == "-" || data.TradingPrice == "")
                {
                    data.PL = "-";
                    data.ColorPL = 0;
                    data.ColorDayPL = 0;
                }
                else
                {
                    int qty = data.Qty;
                    // The displayed average price is converted back to raw trade units so it can
                    // be compared with the raw quote price.
                    Int64 avgPrice = Util.ConvertToTrade(data.Symbol, data.AvgPrice);

                    decimal pl = 0;
                    // Buy is qty × (price − avg) / PRICE_FACTOR, and any other side reverses the
                    // difference. For example, Buy 2 at avg 10 000 with last 10 500 gives 1 000 /
                    // PRICE_FACTOR; the same numbers on a sell give −1 000 / PRICE_FACTOR.
                    if (data.Side == (int)QuasaVan.SIDE.Buy)
                    {
                        pl = qty * ((decimal)price - avgPrice) / Defines.PRICE_FACTOR;
                    }
                    else
                    {
                        pl = qty * ((decimal)avgPrice - price) / Defines.PRICE_FACTOR;
                    }

                    // The rate is asked for with the currency plus "/". It is applied only when it
                    // parses as a positive number; an empty reply leaves PL in the position's own
                    // currency.
                    string ret = QuoteAPI.GetCurrencyExchangeRate(data.Currency + "/");
                    if (ret != "" && decimal.Parse(ret) > 0)
                    {
                        decimal temp = 0;
                        if (decimal.TryParse(ret, out temp))
                        {
                            pl = pl * temp;
                        }
                    }

                    QuasaVan.Util.InstrumentInfo ii = Util.GetInstrumentInfo(data.Symbol);
                    string pv = ii.PointValue;
                    // PL is multiplied by the point value, then colored 0 when zero, 1 when
                    // positive and 2 when negative. Without a point value, PL and ColorPL are left
                    // as they were.
                    if (pv != "")
                    {
                        decimal tmp = decimal.Parse(pv);
                        pl *= tmp;
                        data.PL = ((double)pl).ToString("N");

                        int color = 0;
                        if (pl == 0)
                        {
                            color = 0;
                        }
                        else if (pl > 0)
                        {
                            color = 1;
                        }
                        else if (pl < 0)
                        {
                            color = 2;
                        }
                        data.ColorPL = color;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Returns 0 for a missing or zero value. Type 0 compares value with reference only; type 1
        /// also checks the upper and lower bands first. Example with type 1, reference 100, upper
        /// 110, lower 90: 105 gives 1, 95 gives 2, 112 gives 3, 90 gives 4, 100 gives 0. Setting
        /// upper to 0 falls back to type 0, so 112 gives 1.
        /// </summary>
        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            if (value == Int64.MinValue)
            {
                return 0;
            }
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                type = 0;
            }
            if (type == 0) // quote
            {
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                else if (value > reference)
                    return 1;
                else if (value < reference)
                    return 2;
                else
                    return 0;
            }
            else if (type == 1) // not quote
            {
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                if (value >= upper)
                    return 3;
                else if (value <= lower)
                    return 4;
                else if (value > reference)
                    return 1;
                else if (value < reference)
                    return 2;
                else
                    return 0;
            }
            else if (type == 2)
                return 0;
            else
                return 0;
        }

        /// <summary>
        /// Adds up the PL of one account's rows. Rows whose PL does not parse as a decimal, such as
        /// "-" or the no-multiplier text, are skipped. The default decimal style accepts group
        /// separators, so "1,250.00" and "-250.00" sum to 1 000 in an en-US culture.
        /// </summary>
        private decimal CountTotalPL(string acc)
        {
            try
            {
                decimal totalPL = 0;
                foreach (PositionData data in positionDataList)
                {
                    if (data.Account == acc)
                    {
                        decimal pl = 0;
                        if (decimal.TryParse(data.PL, out pl))
                            totalPL = totalPL + decimal.Parse(data.PL);
                    }
                }
                return totalPL;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Also runs when the account handler sets SelectedIndex, since that changes the selection.
        /// </summary>
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AccountChanged();
        }

        /// <summary>
        /// Clears every map and list directly on the calling thread. strSelectedAccount and
        /// m_subSymbolList are kept, so the next full account list restores the old selection if
        /// that account still exists.
        /// </summary>
        private void ResetData()
        {
            try
            {
                accountMap.Clear();
                dict_accountName.Clear();
                accountDataList.Clear();
                selectedAccount = null;
                marginDataList.Clear();
                dict_marginData.Clear();
                positionDataList.Clear();
                dict_positionData.Clear();
                reportDataList.Clear();
                reportMap.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
