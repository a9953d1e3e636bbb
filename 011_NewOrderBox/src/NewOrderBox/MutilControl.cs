/*
 * Holds the shared state behind the order-entry windows: a list of open order box windows with a
 * lock flag and screen position, plus account, account-group, position and margin tables filled
 * from trade API callbacks. ShowOrderBox either hands a new order to an open window whose contract
 * box is enabled, through that window's dispatcher, or creates and places a new window and then
 * makes sure the trade API is started. The API's account-update callback rebuilds the table that
 * matches each data type and broadcasts a signal code so listeners can refresh. A command message
 * of type 2, code 1 makes every open window recompute its underlying cover quantity.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    public static class MutilControl
    {
        /// <summary>
        /// Each entry is (window, lock flag, top, left). The flag is the SymLock value the window
        /// was opened or last set with, and ChangeStateWin can change it; ShowOrderBox counts an
        /// entry with a false flag as reusable. The stored top and left of the last entry place the
        /// next new window.
        /// </summary>
        public static List<Tuple<OrderBoxWindow, bool, double, double>> windowlist = new List<Tuple<OrderBoxWindow, bool, double, double>>();
        /// <summary>
        /// Stays null until InitTradeAPI's background thread creates it; the null test is what
        /// keeps InitTradeAPI from starting another thread.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;
        public static ConcurrentDictionary<string, List<CoverLockData>> dic_Account2CoverLockData = new ConcurrentDictionary<string, List<CoverLockData>>();
        //<BrokerID-Account,ADIAccount>
        public static ConcurrentDictionary<string, ADIAccount> dic_BrokerIDAccount2ADIAccount = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Filled by data type 31 with the same group objects that go into accountGroupMap, under
        /// the same "BrokerID-Account" key.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> dic_BrokerIDAccount2Group = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Offset added to the centred position of the first window; with left at -50 that window
        /// sits 50 pixels left of centre.
        /// </summary>
        private static double top = 0;
        private static double left = -50;

        /// <summary>
        /// Cleared and refilled on every data type 1 update, so accounts no longer reported drop
        /// out.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Maps a group's "BrokerID-Account" key to its members, each stored as
        /// "subBroker-subAccount".
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Keyed by the update's accMask. One list holds both kinds of position: a type 6 update
        /// replaces the entries whose symbol contains "^", and a type 7 update replaces the others.
        /// </summary>
        public static ConcurrentDictionary<string, List<PositionData>> dict_position = new ConcurrentDictionary<string, List<PositionData>>();
        /// <summary>
        /// Keyed "BrokerID-Account"; data type 9 updates it.
        /// </summary>
        public static ConcurrentDictionary<string, MarginData> marginMap = new ConcurrentDictionary<string, MarginData>();
        /// <summary>
        /// Construction, event wiring and Connect run on a new thread, so the calling UI thread is
        /// not blocked while connecting.
        /// </summary>
        public static void InitTradeAPI()
        {
            if (MutilControl.TradeAPI == null)
            {
                new Thread(() =>
                {
                    MutilControl.TradeAPI = new CTCTradeAPIEx();
                    MutilControl.TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                    MutilControl.TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                    QuasaVan.Trade.Connect(MutilControl.TradeAPI);
                }).Start();
            }
        }

        /// <summary>
        /// Only message type 2 with code 1 has an effect; every other message is ignored.
        /// </summary>
        static void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                if (nMsgType == 2 && nMsgCode == 1)
                {
                    // Each OrderBox belongs to its own window's dispatcher thread, so the
                    // recalculation is queued with BeginInvoke rather than called directly.
                    windowlist.AsParallel().ForAll(win =>
                        {
                            var wnd = win.Item1;
                            wnd.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                (wnd.Content as OrderBox).DoCoverQty_Underlying();
                            }));
                        });

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MutilControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// dataType selects the table to rebuild; afterwards a signal goes out with code 1, 6, 7, 5
        /// (for margin type 9) or 31. itemCount tells how many records GetAccountData can be asked
        /// for.
        /// </summary>
        public static void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {

                switch (dataType)
                {
                    case 1:
                        // Readers on other threads may see the maps empty while the loop refills
                        // them.
                        accountMap.Clear();
                        dic_BrokerIDAccount2ADIAccount.Clear();
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "[TradeAPI_OnAccountUpdate] Count=" + itemCount.ToString());
                        for (int i = 0; i < itemCount; i++)
                        {
                            var dataset = new ADIAccount();
                            // GetAccountData fills the passed object with record i; accounts are
                            // fetched with an empty mask.
                            MutilControl.TradeAPI.GetAccountData(dataType, i, "", dataset);
                            accountMap[dataset.BrokerID + "-" + dataset.Account] = dataset;

                            Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "dic_BrokerIDAccount2ADIAccount add account " + dataset.BrokerID + "-" + dataset.Account);
                            dic_BrokerIDAccount2ADIAccount[dataset.BrokerID + "-" + dataset.Account] = dataset;

                            //取账户属性
                            string level = dataset.GetStringItem("Level");
                        }

                        I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, 1, "NewOrderBox_OnAccountUpdate");
                        break;

                    case 6:
                        {
                            // With no items and no entries of the other type, the entry is removed,
                            // but an empty list is still stored under accMask further down.
                            if (itemCount == 0 && dict_position.ContainsKey(accMask) && dict_position[accMask].All(p => p.Symbol.Contains("^")))
                            {
                                if (dict_position.ContainsKey(accMask))
                                {
                                    List<PositionData> c;
                                    dict_position.TryRemove(accMask, out c);
                                }
                            }
                            // When accMask already has a list, list_pd is that same stored list
                            // and is edited in place; otherwise a new one starts.
                            var list_pd = new List<PositionData>();
                            if (dict_position.ContainsKey(accMask))
                            {
                                list_pd = dict_position[accMask];
                            }
                            // Iterates a ToList copy because removing from the list being
                            // enumerated would throw.
                            foreach (var item in list_pd.ToList())
                            {
                                if (item.Symbol.Contains("^"))
                                {
                                    list_pd.Remove(item);
                                }
                            }
                            for (var i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    // With an empty mask every record is skipped, so the list
                                    // keeps only the positions of the other kind.
                                    if (accMask == "") continue;

                                    var position = new ADIPosition();
                                    MutilControl.TradeAPI.GetAccountData(dataType, i, accMask, position);
                                    // Empty-symbol records are dropped, and this update only
                                    // accepts symbols containing "^".
                                    if(position.Symbol == "")
                                        continue;
                                    if (!position.Symbol.Contains("^"))
                                        continue;


                                    var pd = new PositionData();
                                    pd.BrokerID = position.BrokerID;
                                    pd.Account = position.Account;
                                    pd.Symbol = position.Symbol;
                                    // Side 1 keeps the quantity positive, any other side negates
                                    // it: Quantity 5 with side 2 gives -5. TQty is today long
                                    // minus today short, e.g. 3 and 1 give 2; YQty does the same
                                    // for previous-day quantities.
                                    pd.Qty = position.Side == 1 ? position.Quantity : -position.Quantity;
                                    pd.TQty = position.TodayLongQty - position.TodayShortQty;
                                    pd.YQty = position.YdLongQty - position.YdShortQty;
                                    // Available is taken from the long side only.
                                    pd.Available = position.LongAvailable;

                                    list_pd.Add(pd);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MutilControl", ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                            // Stored even when the list ends up empty.
                            dict_position[accMask] = list_pd;

                            I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, 6, "NewOrderBox_OnAccountUpdate");

                            break;
                        }

                    case 7:
                        {
                            // Mirrors case 6 for positions whose symbol has no "^".
                            if (itemCount == 0 && dict_position.ContainsKey(accMask) && dict_position[accMask].All(p => !p.Symbol.Contains("^")))
                            {
                                if (dict_position.ContainsKey(accMask))
                                {
                                    List<PositionData> c;
                                    dict_position.TryRemove(accMask, out c);
                                }
                            }
                            var list_pd = new List<PositionData>();
                            if (dict_position.ContainsKey(accMask))
                            {
                                list_pd = dict_position[accMask];
                            }
                            foreach (var item in list_pd.ToList())
                            {
                                if (!item.Symbol.Contains("^"))
                                {
                                    list_pd.Remove(item);
                                }
                            }
                            // Unlike case 6, there is no "^" test here: every record with a
                            // non-empty symbol is added.
                            for (var i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    if (accMask == "") continue;

                                    var position = new ADIPosition();
                                    MutilControl.TradeAPI.GetAccountData(dataType, i, accMask, position);

                                    if (position.Symbol == "") continue;

                                    var pd = new PositionData();
                                    pd.BrokerID = position.BrokerID;
                                    pd.Account = position.Account;
                                    pd.Symbol = position.Symbol;
                                    pd.Qty = position.Side == 1 ? position.Quantity : -position.Quantity;
                                    pd.TQty = position.TodayLongQty - position.TodayShortQty;
                                    pd.YQty = position.YdLongQty - position.YdShortQty;
                                    pd.Available = position.LongAvailable;

                                    list_pd.Add(pd);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MutilControl", ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                            dict_position[accMask] = list_pd;

                            I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, 7, "NewOrderBox_OnAccountUpdate");

                            break;
                        }

                    case 9:
                        {

                            // The entry keyed by accMask is removed first; the loop below stores
                            // entries under "BrokerID-Account".
                            if (marginMap.ContainsKey(accMask))
                            {
                                MarginData c = null;
                                marginMap.TryRemove(accMask, out c);
                            }
                            var list_margin = new List<ADIMargin>();

                            //遍历来自服务器的每条保证金信息，将其加入列表，并判断是否有BaseCurrency类型，如果有，则只选用该类型
                            bool hasBaseCrny = false;
                            for (var i = 0; i < itemCount; i++)
                            {
                                var margin = new ADIMargin();
                                MutilControl.TradeAPI.GetAccountData(dataType, i, accMask, margin);
                                if (margin.CurrencyToClient == "BaseCurrency")
                                    hasBaseCrny = true;
                                // Records with an empty account are not kept.
                                if (margin.Account != "")
                                    list_margin.Add(margin);
                            }

                            foreach (var margin in list_margin)
                            {
                                string curency = margin.CurrencyToClient;
                                string raw_curency = margin.CurrencyToSystem;
                                if (hasBaseCrny)
                                {
                                    if (curency != "BaseCurrency")//如果有BaseCurrency, 不处理类别不为BaseCurrency的信息
                                        continue;
                                }
                                // The cast to long drops any fractional part of the equity.
                                long excessEquity = (long)margin.ExcessEquity;
                                MarginData newdata = new MarginData();
                                // An existing entry is reused, so any field this loop does not set
                                // keeps its earlier value.
                                if (marginMap.ContainsKey(margin.BrokerID + "-" + margin.Account))
                                {
                                    newdata = marginMap[margin.BrokerID + "-" + margin.Account];
                                }
                                newdata.Account = margin.Account;
                                newdata.BrokerID = margin.BrokerID;

                                // long.MinValue passes through unscaled; any other value is
                                // divided by MARGIN_FACTOR.
                                newdata.ExcessEquityQuery = (excessEquity == long.MinValue ? long.MinValue : excessEquity / QuasaVan.Defines.MARGIN_FACTOR);
                                // The system currency is preferred, the client currency is the
                                // fallback, and if both are empty Currency2System is left as it
                                // was.
                                if (raw_curency != "")
                                {
                                    newdata.Currency2System = raw_curency;
                                }
                                else if (curency != "")
                                {
                                    newdata.Currency2System = curency;
                                }

                                marginMap[margin.BrokerID + "-" + margin.Account] = newdata;


                            }


                            // Margin updates are signalled with code 5, not 9.
                            I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, 5, "NewOrderBox_OnAccountUpdate");


                            break;
                        }
                    // Group records: each group's own account plus the list of member accounts it
                    // reports.
                    case 31:

                        accountGroupMap.Clear();
                        accountGroupDetail.Clear();
                        dic_BrokerIDAccount2Group.Clear();
                        for (var i = 0; i < itemCount; i++)
                        {
                            var dataset = new ADIAccount();
                            MutilControl.TradeAPI.GetAccountData(dataType, i, "", dataset);

                            accountGroupMap[dataset.BrokerID + "-" + dataset.Account] = dataset;


                            dic_BrokerIDAccount2Group[dataset.BrokerID + "-" + dataset.Account] = dataset;

                            var group_item_count = dataset.GetSubAccountCount();
                            var listSubAccount = new List<string>();
                            for (var index = 0; index < group_item_count; index++)
                            {
                                // Each member string is split on ':' into broker and account, so
                                // "B1:A1" is stored as "B1-A1". A string without ':' throws here;
                                // the outer catch logs it, and the remaining groups are not read.
                                var subAccountDatas = dataset.GetSubAccountData(index).Split(':');
                                var subBroker = subAccountDatas[0];
                                var subAccount = subAccountDatas[1];
                                listSubAccount.Add(subBroker + "-" + subAccount);
                            }
                            accountGroupDetail[dataset.BrokerID + "-" + dataset.Account] = listSubAccount;
                        }
                        I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.SendSignal, 31, "NewOrderBox_OnAccountUpdate");
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MultiControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 初始化，type：0买入/1卖出/2备兑，account：账号，brokerid：BrokerID，symbol：合约代码
        /// </summary>

        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0", bool SymLock = false)
        {
            try
            {
                // Symbols containing SHRQ88 or SZRQ88 open no order box at all.
                if (symbol.Contains("SHRQ88") || symbol.Contains("SZRQ88"))
                {
                    return;
                }
                // Stays false only if no open window can take the order, in which case a new
                // window is built below.
                bool canset = false;

                windowlist.AsParallel().ForAll((win) =>
                {
                    // An entry whose lock flag is false counts as reusable.
                    if (win.Item2 == false)
                    {
                        canset = true;
                    }
                    var wnd = win.Item1;
                    // Queued at Loaded priority. Any window whose contract box is enabled receives
                    // the new order data.
                    wnd.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                        {
                            if (wnd.Content != null)
                            {
                                var ob = wnd.Content as OrderBox;
                                if (ob.textBox_contract.IsEnabled)
                                {
                                    canset = true;
                                    // A different symbol means the old subscriptions and data are
                                    // dropped before SetData loads the new one.
                                    if (ob.m_symbol != symbol)
                                    {
                                        ob.UnSubProduct();
                                        ob.UnSubAll();
                                        ob.ClearData();
                                    }
                                    ob.SetData(type, account, brokerid, symbol, qty, side, underlying, null, OrderTypes, Price, SymLock);

                                    int index = windowlist.FindIndex((t) => { return t.Item1 == wnd; });
                                    if (index != -1)
                                    {
                                        // Tuples are immutable, so the entry is replaced to record
                                        // the new SymLock.
                                        windowlist[index] = Tuple.Create(windowlist[index].Item1, SymLock, windowlist[index].Item3, windowlist[index].Item4);
                                    }
                                }
                            }
                        }));
                });

                if (!canset)
                {
                    // Reached only when no existing window was found reusable.
                    var win = new OrderBoxWindow();
                    var ob = new OrderBox(type, account, brokerid, symbol, qty, side, underlying, null, OrderTypes, Price, SymLock);
                    win.Content = ob;
                    win.ShowInTaskbar = true;
                   
                    // The window is shown before positioning because the centring below reads its
                    // ActualHeight and ActualWidth, which WPF sets only once the window is laid
                    // out.
                    win.Show();
                    double top = 0,left = 0;
                    // Cascades from the last window: a last entry at top 100, left 200 puts this
                    // one at 120, 220.
                    if (windowlist.Count != 0)
                    {
                        top = windowlist[windowlist.Count - 1].Item3 + 20 ;
                        left = windowlist[windowlist.Count - 1].Item4 + 20;
                    }
                    else
                    {
                        // When the main window is maximized, the new window's own Top and Left are
                        // kept as they are.
                        if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                        {
                            win.VerticalAlignment = VerticalAlignment.Center;
                            win.HorizontalAlignment = HorizontalAlignment.Center;
                            top = win.Top;
                            left = win.Left;
                        }
                        else
                        {
                            // Centres on the main window, then adds the offsets. With main Left
                            // 100, main width 1000 and box width 400, left = 100 - 50 + 300 = 350.
                            top = Application.Current.MainWindow.Top + MutilControl.top + (Application.Current.MainWindow.ActualHeight - win.ActualHeight) / 2;
                            left = Application.Current.MainWindow.Left + MutilControl.left + (Application.Current.MainWindow.ActualWidth - win.ActualWidth) / 2;
                        }
                    }
                    win.Top = top;
                    win.Left = left;
                    // Recording the final position lets the next new window cascade from it.
                    windowlist.Add(Tuple.Create(win, SymLock, win.Top, win.Left));
                    // The trade API is started only once a window exists; later calls return
                    // without starting another thread once TradeAPI is set.
                    InitTradeAPI();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MultiControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards to the main overload with SymLock false.
        /// </summary>
        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int OrderTypes, string Price)
        {
            ShowOrderBox(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price.ToString(), false);
        }

        /// <summary>
        /// The double price is turned into text with ToString and passed on.
        /// </summary>
        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int OrderTypes, double Price, bool SymLock = false)
        {
            ShowOrderBox(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price.ToString(), SymLock);
        }

        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int OrderTypes, double Price)
        {
            ShowOrderBox(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price.ToString(), false);
        }

        /// <summary>
        /// Drops every list entry for this window before closing it, so ShowOrderBox no longer
        /// considers it.
        /// </summary>
        public static void RemoveWin(OrderBoxWindow win)
        {
            try
            {
                windowlist.RemoveAll((p) => { return p.Item1 == win; });//使用lambda表达式
                win.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MultiControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Locates the entry whose window content is this OrderBox and replaces it with the new
        /// flag, keeping the stored position; an unknown OrderBox changes nothing.
        /// </summary>
        public static void ChangeStateWin(OrderBox ob, bool flag)
        {
            try
            {
                int index = windowlist.FindIndex((t) => { return t.Item1.Content == ob; });
                if (index != -1)
                {
                    windowlist[index] = Tuple.Create(windowlist[index].Item1, flag, windowlist[index].Item3, windowlist[index].Item4);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MultiControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
