/*
 * Setup starts in the first constructor, which builds the trade API on a background thread, hooks
 * its two events before publishing it in TradeAPI, and only then connects. The account-list reply
 * runs LoadAccounts, which fills the account map and asks for six kinds of data per account; every
 * one of those replies returns through TradeAPI_OnAccountUpdate, is serialized by lock(this), and
 * is routed by data type. Position rows go first into shared lists under the list's own lock, then
 * into the bound collections through the Dispatcher. The margin figures depend on one another:
 * CalcSumMarketValue fills the MVO/MVS maps that CalcNetMarketValue reads, and
 * CalcPositionLeverageRatio divides by the net value, so they must run in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using I4Framework;
using QuasaVan;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// The order part's account-data side: it connects the trade API, loads the accounts, asks for each one's
    /// positions, closed positions, margin, lock requests and combination orders, and turns the replies into
    /// Common's lists and the OrderManager_* messages. It also places and cancels what other parts send it.
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Static and shared by every ToggleButtons instance; it stays null until the background
        /// thread in the constructor assigns it.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI;
        /// <summary>Accounts' custom names by "BrokerID-Account".</summary>
        public static Dictionary<string, string> dict_brokerAcc_showName = new Dictionary<string, string>();
        /// <summary>The accounts ("BrokerID-Account") whose positions, closed positions or margin are still loading.</summary>
        public static List<string> list_showLoading_position = new List<string>();
        public static List<string> list_showLoading_closedPosition = new List<string>();
        public static List<string> list_showLoading_margin = new List<string>();

        /// <summary>
        /// Accounts waiting for DequeuePosition. The Contains check keeps a mask in the queue at
        /// most once at a time.
        /// </summary>
        private ConcurrentQueue<string> realTimePositionQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Only the latest item count per account is kept. For example, if realtime replies for
        /// "B-A" arrive with counts 5 and then 7 before the queue is drained, this map holds 7 and
        /// the queue holds "B-A" once.
        /// </summary>
        private ConcurrentDictionary<string, int> dict_position_accMask_itemCount = new ConcurrentDictionary<string, int>();
        private Dictionary<string, string> dict_accountSymbol_FloatProfitByDate = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by account followed directly by the symbol, which SendTotalPLToMargin takes apart
        /// with Substring(account.Length). Values are scaled profits stored as text, and
        /// long.MinValue written as text means there is no value.
        /// </summary>
        private Dictionary<string, string> dict_accountSymbol_FloatProfitByTrade = new Dictionary<string, string>();
        private Dictionary<string, string> dict_rt_position_log_string = new Dictionary<string, string>();
        private Dictionary<string, string> dict_q_position_log_string = new Dictionary<string, string>();
        private ConcurrentDictionary<string, string> dict_rt_margin_log_string = new ConcurrentDictionary<string, string>();
        private readonly object dict_rt_margin_log_string_lock_queryMargin = new object();
        /// <summary>The account the lock and combination reports are read for.</summary>
        private string BrokerId = "";
        private string Account = "";
        /// <summary>"1": the margin query also reads the extra (FIX) figures.</summary>
        private string OrderManager_Jalrelor = Func.GetAppGlobalPermanentData("OrderManager_Jalrelor", "0");

        public ToggleButtons()
        {
            InitializeComponent();
            Func.RegisterMessage(this, "OrderManager_ChangeAccount");
            Func.RegisterMessage(this, "Order.UserControl2.CancelReport");
            // The API is built off the UI thread. Until it is assigned, TradeAPI is null, so
            // cancel messages that arrive in the meantime are skipped by the null check in
            // OnFrameworkMessageEx.
            if (TradeAPI == null)
                new Thread(() =>
                {
                    CTCTradeAPIEx api = Trade.GetTradeAPI();
                    // Both handlers are attached before TradeAPI is published and before Connect,
                    // so no reply can arrive without a handler.
                    api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                    api.OnCommandMsg += TradeAPI_OnCommandMsg;
                    TradeAPI = api;
                    Trade.Connect(api);
                }).Start();
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                // One reply at a time: the replies come on the core's threads and share the lists.
                lock (this)
                switch (dataType)
                {
                    case Defines.ACCOUNT_DATA_TYPE_ACCOUNT:
                        LoadAccounts(itemCount);
                        break;
                    case Defines.ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                        // Only the count is overwritten here; the account itself is queued once,
                        // and DequeuePosition is then called on every realtime reply.
                        dict_position_accMask_itemCount[accMask] = itemCount;
                        if (!realTimePositionQueue.Contains(accMask))
                            realTimePositionQueue.Enqueue(accMask);
                        DequeuePosition(null);
                        break;
                    case Defines.ACCOUNT_DATA_TYPE_MARGIN:
                        QueryMargin(dataType, accMask, itemCount);
                        break;
                    case Defines.ACCOUNT_DATA_TYPE_POSITION:
                        // Each reply gets its own AccountDataReply, which carries the owner, the
                        // mask and the count it must read.
                        new AccountDataReply { owner = this, dataType = dataType, AccMask = accMask, itemCount = itemCount }.ReadPositions();
                        break;
                    case Defines.ACCOUNT_DATA_TYPE_FUTURE_CLOSED:
                        new AccountDataReply { owner = this, dataType = dataType, AccMask = accMask, itemCount = itemCount }.ReadClosedPositions();
                        break;
                    case (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK:
                    case (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_COMBINATION_ORDER:
                        // This replaces the same BrokerId/Account that the ChangeAccount message
                        // sets. Both paths run under lock(this), so setting the account and
                        // querying it cannot interleave with the other path.
                        SetAccount(accMask);
                        if (dataType == (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK)
                            QueryLockReport();
                        else
                            QueryCombReport();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so an exception never propagates back into
                // the API's callback.
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Keeps the accounts in Common.accountMap and asks for each one's account data.</summary>
        private void LoadAccounts(int itemCount)
        {
            List<ADIAccount> accounts = new List<ADIAccount>();
            for (int i = 0; i < itemCount; i++)
            {
                ADIAccount account = new ADIAccount();
                // Only a return of 1 counts as read; any other row is skipped, so itemCount can be
                // larger than the number of accounts kept.
                if (TradeAPI.GetAccountData(Defines.ACCOUNT_DATA_TYPE_ACCOUNT, i, "", account) != 1)
                    continue;
                // A repeated "BrokerID-Account" overwrites the earlier entry, and the same happens
                // for a broker's name.
                Common.accountMap[account.BrokerID + "-" + account.Account] = account;
                Common.dict_broker_id_name[account.BrokerID] = account.BrokerName;
                accounts.Add(account);
            }
            // All accounts are stored before this message is sent, and the queries below go out
            // only after it, so listeners see the full map first.
            Func.SendMessage(this, Define.MessageType.UI, null, "OrderManager_OnAccountUpdate");
            foreach (ADIAccount account in accounts)
            {
                string mask = account.BrokerID + "-" + account.Account;
                list_showLoading_position.Add(mask);
                list_showLoading_closedPosition.Add(mask);
                list_showLoading_margin.Add(mask);
                // Six queries go out per account; every one of their replies comes back through
                // TradeAPI_OnAccountUpdate.
                foreach (int dataType in new[] { Defines.ACCOUNT_DATA_TYPE_REALTIME_POSITION, Defines.ACCOUNT_DATA_TYPE_POSITION, Defines.ACCOUNT_DATA_TYPE_FUTURE_CLOSED, Defines.ACCOUNT_DATA_TYPE_MARGIN,
                    (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK, (int)ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_COMBINATION_ORDER })
                    TradeAPI.QueryAccountData(dataType, account.BrokerID, account.Account);
            }
        }

        /// <summary>The reply of a general query: "QueryHoldLimit,&lt;file&gt;" or "QueryHoldLimit,error:&lt;code&gt;".</summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            // Only general-query results are handled; a null string is ignored.
            if (nMsgType != Defines.COMMAND_MSG_GENERAL_QUERY_RESULT || strMsgString == null)
                return;
            // A split count of 2 keeps everything after the first comma whole:
            // "QueryHoldLimit,a,b" gives "a,b". A string with no comma yields one part and is
            // dropped; "QueryHoldLimit,error:5" is sent as the Error message carrying "error:5".
            string[] reply = strMsgString.Split(new[] { ',' }, 2);
            if (reply[0] == "QueryHoldLimit" && reply.Length == 2)
                Func.SendMessage(this, Define.MessageType.UI, reply[1], reply[1].StartsWith("error:") ? "OrderManager_QueryHoldLimit_Error" : "OrderManager_QueryHoldLimit");
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group or null MsgData on the cancel path throws here, and the catch below
                // logs it.
                if (Group.ToString() == "OrderManager_ChangeAccount" && MsgData != null)
                {
                    lock (this)
                    {
                        SetAccount(MsgData.ToString());
                        QueryLockReport();
                        QueryCombReport();
                    }
                }
                else if (Group.ToString() == "Order.UserControl2.CancelReport" && TradeAPI != null)
                {
                    // The API's return code is logged as it comes; nothing here branches on it.
                    int ret = TradeAPI.CancelOrder(MsgData.ToString(), "");
                    Func.SystemLogger(Define.LogStatus.Notice, this, "[CancelReport] reportID=" + MsgData + " ret=" + ret);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>"BrokerID-Account" as the account the lock and combination reports are read for.</summary>
        private void SetAccount(string accMask)
        {
            // Only the first dash splits: "B1-ACC-2" gives BrokerId "B1" and Account "ACC-2". With
            // no dash, dash is -1, so BrokerId is "" and Account is the whole string.
            int dash = accMask.IndexOf('-');
            BrokerId = dash < 0 ? "" : accMask.Substring(0, dash);
            Account = accMask.Substring(dash + 1);
        }

        /// <summary>
        /// A position row into the report's list (realtime: Common.list_all_position, else list_all_position2, the
        /// combination rows) and the rows the report shows (positionDatas), in place of the account's row of that symbol.
        /// </summary>
        private void SendMessageToUC4(PositionData data, bool realtime)
        {
            List<PositionData> list = realtime ? Common.list_all_position : Common.list_all_position2;
            System.Collections.ObjectModel.ObservableCollection<PositionData> rows = Common.positionDatas;
            Func<PositionData, bool> same = p => p.BrokerID == data.BrokerID && p.Account == data.Account && p.Symbol == data.Symbol;
            // The list itself is the lock; any other writer of these lists must lock the same
            // object.
            lock (list)
            {
                int index = list.FindIndex(p => same(p));
                if (index >= 0)
                    list[index] = data;
                else
                    list.Add(data);
            }
            // The bound collection is changed only on the UI thread. A match is replaced in place
            // at its index, which raises a Replace rather than a remove and an add.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PositionData old = rows.FirstOrDefault(same);
                if (old != null)
                    rows[rows.IndexOf(old)] = data;
                else
                    rows.Add(data);
            }));
        }

        private void SendMessageToLockReport(LockReportData data)
        {
            // Each call appends; nothing here removes earlier rows or checks for duplicates.
            Common.lockReportDatas.Add(data);
        }

        private void SendMessageToCombReport(CombReportData data)
        {
            Common.combReportDatas.Add(data);
        }

        /// <summary>
        /// The account's floating profit by trade, summed per currency over its positions, into its margin rows of
        /// that currency (the margin data does not report it), which are then told changed.
        /// </summary>
        private void SendTotalPLToMargin(string accMask)
        {
            // The account is taken from after the first dash of the mask.
            string account = accMask.Substring(accMask.IndexOf('-') + 1);
            Dictionary<string, decimal> byCurrency = new Dictionary<string, decimal>();
            lock (dict_accountSymbol_FloatProfitByTrade)
                foreach (KeyValuePair<string, string> item in dict_accountSymbol_FloatProfitByTrade)
                {
                    decimal profit, sum;
                    // Keys of other accounts are skipped, as are values marked with long.MinValue
                    // and text that does not parse as a number.
                    if (!item.Key.StartsWith(account + "TC.") || item.Value == long.MinValue.ToString() || !decimal.TryParse(item.Value, out profit))
                        continue;
                    string currency = Util.GetInstrumentInfo(item.Key.Substring(account.Length)).Currency;
                    byCurrency.TryGetValue(currency, out sum);
                    // This undoes the 10^10 scale: 25000000000 adds 2.5 to that currency's sum.
                    byCurrency[currency] = sum + profit / 10000000000m;
                }
            foreach (MarginData margin in Common.marginData.ToList())
            {
                decimal profit;
                // Margin rows are matched on CurrencyToSystem, but the message below names the row
                // by CurrencyToClient.
                if (margin.BrokerID + "-" + margin.Account != accMask || !byCurrency.TryGetValue(margin.CurrencyToSystem, out profit))
                    continue;
                Common.m_dict_AccPL[accMask + "-" + margin.CurrencyToSystem] = profit;
                margin.FloatProfitByTrade = profit;
                Func.SendMessage(this, Define.MessageType.Host, margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient, "OrderManager_AccountMarginUpdate");
            }
        }

        /// <summary>The account's closed legs summed per symbol (Common.dic_closedPositionSummary, closedPositionSummary).</summary>
        private void CreateClosedPositionSummary(string accMask)
        {
            List<ClosedPositionData> summary = new List<ClosedPositionData>();
            lock (Common.dic_closedPositionSummary)
            {
                // Only the account's legs are read, and legs whose ClosePrice is long.MinValue are
                // left out of the summary.
                foreach (ClosedPositionData leg in Common.closedPositionDatas.ToList().Where(c => c.BrokerID + "-" + c.Account == accMask && c.ClosePrice != long.MinValue))
                {
                    // The first leg of a symbol creates its sum. TodayProfit is carried over from
                    // the previous summary because the legs do not supply it.
                    ClosedPositionData sum = summary.FirstOrDefault(s => s.Symbol == leg.Symbol), old;
                    if (sum == null)
                    {
                        Common.dic_closedPositionSummary.TryGetValue(accMask + "-" + leg.Symbol, out old);
                        summary.Add(sum = new ClosedPositionData
                        {
                            Account = leg.Account, AccountName = leg.AccountName, BrokerID = leg.BrokerID, BrokerName = leg.BrokerName, Symbol = leg.Symbol,
                            Exchange = leg.Exchange, SetPRIADJ = leg.SetPRIADJ, CloseProfitByDate = 0, CloseProfitByTrade = 0, Fee = 0, Tax = 0,
                            TodayProfit = old == null ? long.MinValue : old.TodayProfit
                        });
                    }
                    sum.CloseVolume += leg.CloseVolume;
                    // A long.MinValue leg counts as 0: legs of 300 and long.MinValue sum to 300.
                    // CloseVolume is added without that check.
                    sum.CloseProfitByDate += leg.CloseProfitByDate == long.MinValue ? 0 : leg.CloseProfitByDate;
                    sum.CloseProfitByTrade += leg.CloseProfitByTrade == long.MinValue ? 0 : leg.CloseProfitByTrade;
                    sum.Fee += leg.Fee == long.MinValue ? 0 : leg.Fee;
                    sum.Tax += leg.Tax == long.MinValue ? 0 : leg.Tax;
                }
                // All of the account's old keys are removed before the new sums go in, so a symbol
                // that no longer has legs drops out.
                foreach (string key in Common.dic_closedPositionSummary.Keys.Where(k => k.StartsWith(accMask + "-")).ToList())
                    Common.dic_closedPositionSummary.Remove(key);
                foreach (ClosedPositionData sum in summary)
                    Common.dic_closedPositionSummary[accMask + "-" + sum.Symbol] = sum;
            }
            // The same sum objects go into both the dictionary and the bound collection, which is
            // rebuilt for this account on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (ClosedPositionData old in Common.closedPositionSummary.Where(c => c.BrokerID + "-" + c.Account == accMask).ToList())
                    Common.closedPositionSummary.Remove(old);
                foreach (ClosedPositionData sum in summary)
                    Common.closedPositionSummary.Add(sum);
            }));
        }

        /// <summary>The accounts' market values of options (MVO) and stocks (MVS) per currency, from their positions.</summary>
        private void CalcSumMarketValue()
        {
            // Positions are grouped per "BrokerID-Account-CurrencyToSystem", and values of
            // long.MinValue are excluded. Symbols that start with neither "TC.O." nor "TC.S."
            // count toward neither sum, and a group with none of one kind stores 0.
            foreach (IGrouping<string, PositionData> group in Common.list_all_position.ToList().Where(p => p.MarketValue != long.MinValue)
                .GroupBy(p => p.BrokerID + "-" + p.Account + "-" + p.CurrencyToSystem))
            {
                Common.m_dict_AccMVO[group.Key] = group.Where(p => p.Symbol.StartsWith("TC.O.")).Sum(p => p.MarketValue);
                Common.m_dict_AccMVS[group.Key] = group.Where(p => p.Symbol.StartsWith("TC.S.")).Sum(p => p.MarketValue);
            }
        }

        /// <summary>Net liquidity value = equity + MVO + MVS (the market values the margin data reports, else the positions').</summary>
        private void CalcNetMarketValue()
        {
            foreach (MarginData margin in Common.marginData.ToList())
            {
                // Dynamic is preferred, with Dynamic_Query as the fallback; a row where both are
                // long.MinValue is skipped. Missing map entries leave mvo and mvs at 0.
                decimal equity = margin.Dynamic != long.MinValue ? margin.Dynamic : margin.Dynamic_Query, mvo, mvs;
                if (equity == long.MinValue)
                    continue;
                string key = margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToSystem;
                Common.m_dict_AccMVO.TryGetValue(key, out mvo);
                Common.m_dict_AccMVS.TryGetValue(key, out mvs);
                // For example: equity 1000, a reported MVO of long.MinValue with 200 from the
                // positions, and a reported MVS of 50 give 1000 + 200 + 50 = 1250.
                margin.NetLiquidityValue = equity + (margin.MVO != long.MinValue ? margin.MVO : mvo) + (margin.MVS != long.MinValue ? margin.MVS : mvs);
            }
        }

        /// <summary>Leverage = the positions' absolute market value over the net liquidity value, per account and currency.</summary>
        private void CalcPositionLeverageRatio()
        {
            List<PositionData> positions = Common.list_all_position.ToList();
            // Only a positive net value is divided by; otherwise the earlier ratio is left
            // unchanged. For example, absolute values of 3000 and 2000 over a net of 2500 give 2.
            foreach (MarginData margin in Common.marginData.ToList())
                if (margin.NetLiquidityValue > 0)
                    margin.LeverageRatio = positions.Where(p => p.BrokerID == margin.BrokerID && p.Account == margin.Account && p.CurrencyToSystem == margin.CurrencyToSystem
                        && p.AbsMarketValue != long.MinValue).Sum(p => p.AbsMarketValue) / margin.NetLiquidityValue;
        }
    }
}
