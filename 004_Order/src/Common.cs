/*
 * Shared static state and helpers for the order screens: string-keyed maps, lists and
 * ObservableCollection instances hold accounts, reports, margins and positions. The helpers turn
 * that data into Trace output or CSV files, check numeric text, build stock or futures/options
 * orders for ToggleButtons.TradeAPI, map prices to color codes, and name symbols. GetUnderlying
 * caches its answers in dict_product_underlying. GetSymbolAB derives the two legs of a '^' spread
 * symbol, which GetProductAndProductName then names. DispatcherHelper.Initialize must run on the
 * UI thread before CheckBeginInvokeOnUI is called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;
using System.Windows.Threading;
using System.Windows;
using QuasaVan;
using TCTradeWrapperAPILib;
using System.Windows.Interop;
using System.Data;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Order
{
    public static partial class Common
    {
        /// <summary>
        /// Calls TradeAPI.DoSomething twice, both times with 12 as the first argument. The first
        /// call passes 1; the second passes is32or64 when it is 32 or 64 and 1 otherwise. Whatever
        /// the calls put into e is discarded. When TradeAPI is null nothing runs and nothing is
        /// logged. An exception from either call skips the end log line and is logged as an error.
        /// </summary>
        public static void RegisterTCoreDLL(int is32or64)
        {
            try
            {
                if (ToggleButtons.TradeAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.Notice, null, "[RegisterTCoreDLL] start is32or64=" + is32or64);

                    object e = null;
                    // This call is made on every run, whatever is32or64 holds. e is reset before
                    // each call because it is passed by ref and can come back filled.
                    ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref e);

                    // Only the two exact values pass through. For 0, 86 or any other number the
                    // second call repeats the value 1, so the API receives 1 twice.
                    if (is32or64 == 32 || is32or64 == 64)
                    {
                        e = null;
                        ToggleButtons.TradeAPI.DoSomething(12, is32or64, "", ref e);
                    }
                    else
                    {
                        e = null;
                        ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref e);
                    }

                    Func.SystemLogger(Define.LogStatus.Notice, null, "[RegisterTCoreDLL] end");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 去掉decimal尾端多餘的0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal Normalize(this decimal value)
        {
            // Dividing by 1 written with 28 decimal places keeps the numeric value but lets
            // decimal division drop trailing zeros from the scale. 1.2300m becomes 1.23m and
            // 5.000m becomes 5m, which changes what ToString prints but not how the values
            // compare.
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// 將部位及保證金資料輸出到Trace
        /// </summary>
        public static void PrintLog()
        {
            // Writes two boxed blocks to Trace: one line per position in list_all_position, then
            // three formula lines per entry in marginData. Each loop runs over a ToList() copy
            // rather than enumerating the shared collection directly. Any exception, including one
            // from the instrument lookup or from a null field, ends the output at that point and
            // is logged as an error.
            try
            {
                Trace.WriteLine("╔════════════════════════════════════════════════════");
                foreach (PositionData position in list_all_position.ToList())
                {
                    string pointValue = Util.GetInstrumentInfo(position.Symbol).PointValue;
                    // The stored price integers are divided by 10^10 for printing only, and the
                    // position object is not changed. For example, a stored 12345000000000 prints
                    // as 1234.5.
                    decimal avgPrice = (decimal)position.AvgPrice / 10000000000m;
                    decimal longAvgPrice = (decimal)position.LongAvgPrice / 10000000000m;
                    decimal shortAvgPrice = (decimal)position.ShortAvgPrice / 10000000000m;

                    Trace.WriteLine("╠ [PrintLog] (Position) ●HasPrice=" + position.HasPrice.ToString() +
                        " ●Account=" + position.Account +
                        " ●AccountName=" + position.AccountName +
                        " ●BrokerID=" + position.BrokerID +
                        " ●Symbol=" + position.Symbol +
                        " ●TradingPrice=" + position.TradingPrice +
                        " ●ReferencePrice=" + position.ReferencePrice +
                        " ●point_value=" + pointValue +
                        " ●Qty=" + position.Qty.ToString() +
                        " ●Side=" + position.Side.ToString() +
                        " ●SumLongQty=" + position.SumLongQty.ToString() +
                        " ●SumShortQty=" + position.SumShortQty.ToString() +
                        " ●MarketValue=" + position.MarketValue.ToString() +
                        " ●AvgPrice=" + avgPrice.ToString() +
                        " ●PositionCost=" + position.PositionCost.ToString() +
                        " ●LongAvgPrice=" + longAvgPrice.ToString() +
                        " ●ShortAvgPrice=" + shortAvgPrice.ToString() +
                        " ●DayPL=" + position.DayPL.ToString() +
                        " ●OpenPL=" + position.OpenPL.ToString());
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");

                Trace.WriteLine("╔════════════════════════════════════════════════════");
                foreach (MarginData margin in marginData.ToList())
                {
                    Trace.WriteLine("╠ [PrintLog] (Margin) Account=" + margin.Account +
                        " AccountName=" + margin.AccountName +
                        " BrokerID=" + margin.BrokerID +
                        " CurrencyToClient=" + margin.CurrencyToClient +
                        " CurrencyToSystem=" + margin.CurrencyToSystem);
                    // These three lines print each margin figure beside the formula text it
                    // belongs to, using the values already stored on MarginData. Nothing here
                    // recomputes Dynamic, ExcessEquity or NetLiquidityValue or checks that the
                    // parts add up.
                    Trace.WriteLine("╠ [PrintLog] (Margin) 1. Dynamic(" + margin.Dynamic.ToString() +
                        ") = EndingBalance(" + margin.EndingBalance.ToString() +
                        ") + GrossPL(" + margin.GrossPL.ToString() +
                        ") + OpenTradeEquityFuture(" + margin.OpenTradeEquityFuture.ToString() +
                        ") + OptionPremium(" + margin.OptionPremium.ToString() +
                        ") + CashIn(" + margin.CashIn.ToString() +
                        ") - Commission(" + margin.Commission.ToString() +
                        ") + MVS(" + margin.MVS.ToString() + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 2. ExcessEquity(" + margin.ExcessEquity.ToString() +
                        ") = Dynamic(" + margin.Dynamic.ToString() +
                        ") - CurrMargin(" + margin.CurrMargin.ToString() +
                        ") - FrozenMargin(" + margin.FrozenMargin.ToString() +
                        ") - FrozenCommission(" + margin.FrozenCommission.ToString() +
                        ") - DeliveryMargin(" + margin.DeliveryMargin.ToString() +
                        ") - FrozenCash(" + margin.FrozenCash.ToString() +
                        ") + Credit(" + margin.Credit.ToString() + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 3. NetLiquidityValue(" + margin.NetLiquidityValue.ToString() +
                        ") = Dynamic(" + margin.Dynamic.ToString() +
                        ") + MVO(" + margin.MVO.ToString() +
                        ") + MVS(" + margin.MVS.ToString() + ")");
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static string isDecimal = "0";

        public static int ShowDigitLength = 0;

        /// <summary>
        /// [保證金-匯總] 匯總
        /// </summary>
        public static MarginData SummarginData = new MarginData("", "", "", "",
            Int64.MinValue, Int64.MinValue, Int64.MinValue, Int64.MinValue,
            Int64.MinValue, Int64.MinValue, Int64.MinValue, Int64.MinValue,
            Int64.MinValue, Int64.MinValue, Int64.MinValue, Int64.MinValue,
            Int64.MinValue, Int64.MinValue, Int64.MinValue, Int64.MinValue,
            Int64.MinValue, Int64.MinValue, Int64.MinValue, Int64.MinValue,
            Int64.MinValue, "-",
            Int64.MinValue, Int64.MinValue);
        /// <summary>
        /// Summary之PositionData
        /// </summary>
        public static PositionData SumPositionData = new PositionData();

        public static string MarginCurreccy = "";

        public static string PositionnCurreccy = "";

        /// <summary>
        /// [UI]用來儲存匯總交易帳號的List (with UserControl2)
        /// </summary>
        public static List<UserControl2> list_uc2 = new List<UserControl2>();

        /// <summary>
        /// [UI]帳號名稱對應表
        /// </summary>
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();

        /// <summary>
        /// Report多個改成一個, 點+號後展開的ReportData
        /// </summary>
        public static ObservableCollection<ReportData> groupReportDatas = new ObservableCollection<ReportData>();

        /// <summary>
        /// 群組帳號與子帳號對應表
        /// </summary>
        public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_Delta = 4;
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_Gamma = 4;
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_Theta = 4;
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_Vega = 4;
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_Rho = 4;
        /// <summary>
        /// Greek小數點位數
        /// </summary>
        public static int frac_IV = 2;

        #region DataModel 相關

        //1. first key: uilayout/account/group, 在open position, working order, lock 會用到AccountMap, 該dictionary 的key不分群組帳號與子帳號
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        // first key: accountgroup name, second key: groupmember 也可以抓到每個群組裡的子帳號 (非髒資料, (open position, working order, lock))
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// The ConcurrentDictionary maps allow concurrent reads and writes without an outside lock.
        /// The m_dict_ tables below are plain Dictionary objects, which must keep all their readers
        /// and writers on one thread or under a shared lock.
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        public static ConcurrentDictionary<string, RPTExecutionReport> reportMap = new ConcurrentDictionary<string, RPTExecutionReport>();
        /// <summary>
        /// Report多個改成一個, TCore回傳的所有Map,只會在UserControl.cs裡透過API加進來
        /// </summary>
        public static ConcurrentDictionary<string, RPTExecutionReport> groupReportMap = new ConcurrentDictionary<string, RPTExecutionReport>();
        public static ConcurrentDictionary<string, ADIMargin> marginMap = new ConcurrentDictionary<string, ADIMargin>();
        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static ConcurrentDictionary<string, Decimal> m_dict_AccPL = new ConcurrentDictionary<string, Decimal>();
        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static ConcurrentDictionary<string, Decimal> m_dict_AccPLFuture = new ConcurrentDictionary<string, Decimal>();
        /// <summary>
        /// Report多個改成一個, 資料GO!
        /// </summary>
        public static ConcurrentDictionary<string, ReportData> dict_reportData = new ConcurrentDictionary<string, ReportData>();
        /// <summary>
        /// Report多個改成一個, 點+號後展開的ReportData
        /// </summary>
        public static ConcurrentDictionary<string, ReportData> dict_groupReportData = new ConcurrentDictionary<string, ReportData>();
        public static ConcurrentDictionary<string, MarginData> dict_marginData = new ConcurrentDictionary<string, MarginData>();
        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_AccMVO = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算, 具有divider
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_AccMVS = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_AccOTEnPL = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, int> m_dict_Status = new Dictionary<string, int>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_UsedMargin = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_FrozenMargin = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_Commission = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_OpenAmount = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_CloseAmount = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_CloseProfitByDate = new Dictionary<string, Decimal>();
        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_CloseProfitByTrade = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_PreMargin = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_FrozenCash = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_CashIn = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_StrikeFrozen = new Dictionary<string, Decimal>();
        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_StrikeFrozenAmount = new Dictionary<string, Decimal>();

        /// <summary>
        /// UserControl4.cs裡面會用TCore的方法來算
        /// </summary>
        public static Dictionary<string, Decimal> m_dict_AbandonFrozen = new Dictionary<string, Decimal>();

        public static Dictionary<string, Decimal> m_dict_CombLongPosition = new Dictionary<string, Decimal>();
        public static Dictionary<string, Decimal> m_dict_CombShortPosition = new Dictionary<string, Decimal>();
        public static Dictionary<string, Decimal> m_dict_CombLongFrozen = new Dictionary<string, Decimal>();
        public static Dictionary<string, Decimal> m_dict_CombShortFrozen = new Dictionary<string, Decimal>();

        //最後是資料!!
        /// <summary>
        /// UserControl4.cs裡面會將CurrentPosition加進來
        /// </summary>
        public static List<PositionData> list_all_position_temp = new List<PositionData>();
        /// <summary>
        /// MainWindow.cs裡面會刪掉undisclosePosition
        /// </summary>
        public static List<PositionData> list_all_position = new List<PositionData>();
        /// <summary>
        /// MainWindow.cs裡面會刪掉undisclosePosition
        /// </summary>
        public static List<PositionData> list_all_position2 = new List<PositionData>();
        /// <summary>
        /// UserControl4.cs裡面計算得出後的在這裡塞資料給Open Position
        /// </summary>
        public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        /// <summary>
        /// UserControl4.cs裡面計算得出後的在這裡塞資料給Open Position
        /// </summary>
        public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();
        /// <summary>
        /// ObservableCollection raises change events that WPF bindings follow, and WPF's default
        /// collection views expect those changes on the UI thread.
        /// DispatcherHelper.CheckBeginInvokeOnUI is the helper in this class for running code
        /// there.
        /// </summary>
        public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();
        public static ObservableCollection<LockReportData> lockReportDatas = new ObservableCollection<LockReportData>();
        public static ObservableCollection<CoverQtyData> coverQtyDatas = new ObservableCollection<CoverQtyData>();
        /// <summary>
        /// UserControl4.cs裡面計算得出後的在這裡塞資料給Demo
        /// </summary>
        /// 
        public static ObservableCollection<MarginData> marginData = new ObservableCollection<MarginData>();
        /// <summary>
        /// closedPositionDatas is a plain List, so adding to it raises no change event, and a grid
        /// bound to it does not show new items until it is refreshed.
        /// </summary>
        public static List<ClosedPositionData> closedPositionDatas = new List<ClosedPositionData>();
        public static ObservableCollection<CombReportData> combReportDatas = new ObservableCollection<CombReportData>();
        public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();
        public static Dictionary<string, ClosedPositionData> dic_closedPositionSummary = new Dictionary<string, ClosedPositionData>();
        //存放前台TextBox所輸入參數

        public static List<string> list_filter_position_symbol = new List<string>();

        #endregion
        public static Dictionary<string, string> dict_broker_id_name = new Dictionary<string, string>();
        public static Double ColsedPositionHeight = 90;
        /// <summary>
        /// 存從報價抓到的最新成交價
        /// </summary>
        public static Dictionary<String, Int64> dict_symbol_tradingPrice = new Dictionary<string, Int64>();

        public static Dictionary<string, string> dict_reportID_symbol = new Dictionary<string, string>();
        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workSellQty = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<String, FastOrderBox.FastOrderBoxMainWindow> dict_orderWin = new Dictionary<string, FastOrderBox.FastOrderBoxMainWindow>();

        /// <summary>
        /// Cache used by GetUnderlying, keyed by the first five dot-separated parts of a symbol and
        /// holding the resolved underlying. Entries are only added or overwritten here, never
        /// removed.
        /// </summary>
        public static Dictionary<String, String> dict_product_underlying = new Dictionary<string, string>();

        /// <summary>
        /// Static field initializers run once, before Common is first used, so this field holds the
        /// value read at that moment. Later changes to the stored property are not seen unless the
        /// field is reassigned.
        /// </summary>
        public static String AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        public static String BaseCurrencyString = "BaseCurrency";

        /// <summary>
        /// Read once at class initialization with "1" as the default, and kept as text, so callers
        /// compare it against strings rather than numbers.
        /// </summary>
        public static String MarginLevelCal = Func.GetAppGlobalPermanentData("MarginLevelCal", "1",false).ToString();

        /// <summary>
        /// Holds one captured Dispatcher so that code on worker threads can hand work to the UI
        /// thread.
        /// </summary>
        public static class DispatcherHelper
        {
            #region Properties
            public static Dispatcher UIDispatcher { get; private set; }
            #endregion

            #region Methods
            /// <summary>
            /// Precondition: Initialize must have run first; otherwise UIDispatcher is null and
            /// this call throws NullReferenceException.
            /// </summary>
            public static void CheckBeginInvokeOnUI(Action action)
            {
                // On the UI thread the action runs synchronously before this method returns. From
                // any other thread it is queued with BeginInvoke and the caller continues at once,
                // so the caller cannot rely on the action having run, and exceptions from it
                // surface on the UI thread rather than here.
                if (UIDispatcher.CheckAccess())
                {
                    action();
                    return;
                }
                UIDispatcher.BeginInvoke(action);
            }

            /// <summary>
            /// Keeps the first dispatcher it captured and ignores every later call.
            /// </summary>
            public static void Initialize()
            {
                if (UIDispatcher != null)
                {
                    return;
                }
                // Dispatcher.CurrentDispatcher belongs to the calling thread, and one is created
                // for a thread that has none. The first call must therefore be made on the UI
                // thread, or every later BeginInvoke targets the wrong thread.
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
            #endregion
        }

        public static List<ReportData> list_all_report = new List<ReportData>();
        //Report多個改成一個, 自成沖
        public static List<RPTExecutionReport> list_all_wash_report = new List<RPTExecutionReport>();

        #region  數字檢查
        /// <summary>
        /// 文字只能輸入數字(含小數點和負號)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsTextAllowed_Num(string text)
        {
            //只允許數字
            Regex regex = new Regex("[^0-9.-]+");
            // The pattern matches any run of characters other than digits, '.' and '-', so the
            // text passes only when no such character appears. "-12.5" and "" pass; "1e3" and
            // "1,000" fail. The test is per character only, so order and count are not checked and
            // "1-2" also passes.
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// 文字只能輸入正數位數(含小數點)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsTextAllowed_PosNum(string text)
        {
            //只允許輸入正數(含小數點)
            Regex regex = new Regex("[^0-9.]+");
            // Same per-character test without '-': "0.5" passes, "-1" fails, and empty text passes
            // because nothing matches.
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// 文字只能輸入正數位數(不含小數點)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsTextAllowed_PosInt(string text)
        {
            //只允許輸入正數(不含小數點)
            Regex regex = new Regex("[^0-9]+");
            // Digits only: "42" passes, "4.2" and "-4" fail, and empty text passes because nothing
            // matches.
            return !regex.IsMatch(text);
        }
        #endregion

        #region 匯出CSV檔

        /// <summary>
        /// 根據傳入的DataGrid來Export成CSV檔
        /// </summary>
        /// <param name="dataGrid"></param>
        /// <param name="name"></param>
        /// <param name="type">0:保證金, 1: Trade Report</param>
        public static void ExportCsv(DataGrid dataGrid, String name, int type)
        {
            // Builds the header line in csv and one string per grid item in rows, filling both
            // column by column in display order. It then asks for a file name and writes the text
            // as UTF-8. The type argument selects the item class used for reflection: 0
            // MarginData, 1 ReportData, 2 PositionData, 3 and 5 ClosedPositionData, 4
            // ExerciseData. Any other type still adds the headers and separators but leaves every
            // text cell empty.
            try
            {
                String csv = "";

                //先弄Header
                List<String> rows = new List<string>();
                // One empty string per item, so that each column pass can append its cell at index
                // i.
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    String tmp = "";
                    rows.Add(tmp);
                }

                // j walks display slots 0 to Count-1 rather than Columns order, so the file
                // follows the column order the user sees after reordering. The inner loop searches
                // all columns for the one sitting in slot j.
                for (int j = 0; j < dataGrid.Columns.Count; j++)
                {
                    foreach (var dataGridColumn in dataGrid.Columns)
                    {
                        DataGridTextColumn col = (dataGridColumn as DataGridTextColumn);
                        if (col != null)
                        {
                            // Hidden text columns and columns in another slot are skipped. A slot
                            // whose column is hidden therefore contributes nothing to the header
                            // or the rows.
                            if (col.Visibility != System.Windows.Visibility.Visible || col.DisplayIndex != j)
                            {
                                continue;
                            }

                            //header
                            if (j > 0)
                            {
                                // The separator depends on the slot number, so the header and
                                // every row get a comma before each column after slot 0.
                                csv += ",";
                            }
                            // A null header adds nothing, which leaves an empty header cell.
                            csv += col.Header?.ToString();

                            //body
                            int colIdx = dataGrid.Columns.IndexOf(col);
                            for (int i = 0; i < dataGrid.Items.Count; i++)
                            {
                                String tmp = rows[i];

                                if (j > 0)
                                {
                                    tmp += ",";
                                }

                                // Each type branch below repeats the same steps with a different
                                // cast. If a row's item is not of the expected class, the cast
                                // yields null and the reflection call throws; the outer catch logs
                                // it and the export ends without a dialog or file.
                                if (type == 0)
                                { //0:保證金
                                    MarginData data = dataGrid.Items[i] as MarginData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        // The binding path is used as a single property name on
                                        // the item's runtime type. A path with a dot or an
                                        // indexer, or one that names no public property, makes
                                        // GetProperty return null, and the export stops the same
                                        // way.
                                        var value = data.GetType().GetProperty(path).GetValue(data, null);

                                        if (value != null)
                                        {
                                            // Commas inside values are removed because cells are
                                            // not quoted, so "1,234.50" is written as "1234.50".
                                            // Other characters, such as quotes or line breaks, are
                                            // written unchanged.
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            // A null property value leaves the cell empty after
                                            // its separator, which keeps the row's column count.
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        // A column with no Binding path also gets an empty cell.
                                        tmp = ((tmp ?? ""));
                                    }
                                }
                                else if (type == 1)
                                {  // 1:Trade report
                                    // Trade report rows: the same lookup as the margin branch, on
                                    // ReportData.
                                    ReportData item = dataGrid.Items[i] as ReportData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        var value = item.GetType().GetProperty(path).GetValue(item, null);

                                        if (value != null)
                                        {
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        tmp = ((tmp ?? ""));
                                    }
                                }
                                else if (type == 2)
                                { //2:OpenPosition
                                    // Open position rows, read as PositionData.
                                    PositionData item = dataGrid.Items[i] as PositionData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        var value = item.GetType().GetProperty(path).GetValue(item, null);

                                        if (value != null)
                                        {
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        tmp = ((tmp ?? ""));
                                    }
                                }
                                else if (type == 3)
                                { //3:ClosedPosition
                                    // Types 3 and 5 both read ClosedPositionData with identical
                                    // steps.
                                    ClosedPositionData item = dataGrid.Items[i] as ClosedPositionData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        var value = item.GetType().GetProperty(path).GetValue(item, null);

                                        if (value != null)
                                        {
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        tmp = ((tmp ?? ""));
                                    }
                                }
                                else if (type == 4)
                                { //4:ExerciseDatas
                                    // Exercise rows, read as ExerciseData.
                                    ExerciseData item = dataGrid.Items[i] as ExerciseData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        var value = item.GetType().GetProperty(path).GetValue(item, null);

                                        if (value != null)
                                        {
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        tmp = ((tmp ?? ""));
                                    }
                                }
                                else if (type == 5)
                                { //5:ClosedPositionDatas
                                    ClosedPositionData item = dataGrid.Items[i] as ClosedPositionData;

                                    Binding b = col.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        var path = b.Path.Path;
                                        var value = item.GetType().GetProperty(path).GetValue(item, null);

                                        if (value != null)
                                        {
                                            tmp += value.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            tmp = (tmp ?? "");
                                        }
                                    }
                                    else
                                    {
                                        tmp = ((tmp ?? ""));
                                    }
                                }

                                // Strings are immutable, so the extended cell text must be stored
                                // back into rows[i].
                                rows[i] = tmp;
                            }
                            // Stops the search after the matching text column, so each slot is
                            // filled at most once.
                            break;
                        }

                        // Reached only for columns that are not DataGridTextColumn, because a text
                        // column either continues or breaks above. Template columns have no
                        // Binding to reflect over, so their values come from the header match
                        // below.
                        DataGridTemplateColumn co = (dataGridColumn as DataGridTemplateColumn);
                        if (co != null && co.Visibility == System.Windows.Visibility.Visible && co.DisplayIndex == j)
                        {
                            //header
                            if (j > 0)
                            {
                                csv += ",";
                            }
                            csv += co.Header?.ToString();

                            //body
                            int cidx = dataGrid.Columns.IndexOf(co);
                            for (int i = 0; i < dataGrid.Items.Count; i++)
                            {
                                String tmp = rows[i];

                                if (j > 0)
                                {
                                    tmp += ",";
                                }

                                // Template cells get values only in Trade report grids, and only
                                // for four headers matched by resource text. Every other template
                                // column, and every grid type but 1, gets an empty cell so each
                                // row stays aligned with the header.
                                if (type == 1 && co.Header != null)
                                { // 1:Trade report
                                    ReportData item = dataGrid.Items[i] as ReportData;
                                    // Headers are compared with localized resource strings, so a
                                    // header whose text differs from the resource value falls
                                    // through and its cell stays empty. Commas are stripped from
                                    // each value here too.
                                    if (co.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString())
                                    {
                                        tmp += item.OrderQtyString.Replace(",", "");
                                    }
                                    else if (co.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                                    {
                                        tmp += item.OrderPrice.Replace(",", "");
                                    }
                                    else if (co.Header.ToString() == Func.GetResource("TradeReport.k221", "").ToString())
                                    {
                                        tmp += item.StopPrice.Replace(",", "");
                                    }
                                    else if (co.Header.ToString() == Func.GetResource("TradeReport.k65", "").ToString())
                                    {
                                        tmp += item.LeavesQtyString.Replace(",", "");
                                    }
                                }
                                rows[i] = tmp;
                            }
                            // As with text columns, one column fills each slot.
                            break;
                        }
                    }
                }

                //Save file
                var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                // The dialog opens in the user's Documents folder (SpecialFolder.Personal) and
                // suggests the passed name plus ".csv".
                saveFileDialog.Filter = "CSV File|*.csv";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
                saveFileDialog.FileName = name + ".csv";
                // A cancelled or closed dialog returns before anything is written, and the text
                // built above is discarded.
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                String file_path = "";
                // A cancelled dialog has already returned above, so this return is reached only
                // if the name was empty.
                if (saveFileDialog.FileName != "")
                {
                    file_path = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                //CSV
                try
                {
                    // FileMode.Create replaces an existing file of the same name. Encoding.UTF8
                    // makes the writer emit a byte order mark before the text.
                    StreamWriter sw = new StreamWriter(new FileStream(file_path, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);

                    // The header goes first, then one line per item in the grid's Items order, so
                    // sorting and filtering applied to the view carry into the file.
                    sw.WriteLine(csv);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        sw.WriteLine(rows[i]);
                    }
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // Write errors, such as a file held open by another program, are shown to the
                    // user in a message box rather than logged.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }

            }
            catch (Exception ex)
            {
                // Errors while building the text, such as the reflection failures above, are
                // logged here, and no save dialog appears.
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 委託
        /// </summary>
        /// <param name="BrokerID">交易商</param>
        /// <param name="Account">委託帳號</param>
        /// <param name="Symbol">標的</param>
        /// <param name="Side">買 = 1, 賣 = 2</param>
        /// <param name="Qty">委託數量</param>
        /// <param name="Price">價格</param>
        /// <param name="StopPrice">觸發價格</param>
        /// <param name="OrderType">市價 = 1、限價 = 2、觸價 = 3、觸價限價（停損） = 4 (通常下在報價最差的那邊)</param>
        /// <param name="TimeInForce">有效天數 = 0、立即成交否則取消 = 3、全部成交否則取消 = 4</param>
        /// 
        public static void NewOrderStock(string BrokerID, string Account, string Symbol, int Side, int Qty,
             string Price, string StopPrice, int OrderType, int TimeInForce)
        {
            // Builds a NOPStock from the arguments and submits it through TradeAPI.NewOrder2 with
            // first argument 8, then logs the request with the returned code. Prices arrive as
            // text, are converted per symbol by Util.ConvertToTrade, and are stored back as text.
            // A negative return is shown to the user in a modal dialog, and exceptions from either
            // try are logged.
            try
            {
                try
                {
                    // An empty account or broker ends the call with no order, log line or message.
                    if (Account == "" || BrokerID == "")
                        return;

                    NOPStock stk = new NOPStock();
                    stk.Symbol = Symbol;
                    stk.BrokerID = BrokerID;
                    stk.Account = Account;
                    stk.OrderQty = Qty;
                    // UserKey1 carries the member ID and UserKey3 the fixed tag "OrderTicket".
                    // UserKey2 is filled in below, once the side is known.
                    stk.UserKey1 = Member.MemberID;
                    stk.UserKey3 = "OrderTicket";
                    stk.TimeInForce = TimeInForce;
                    stk.OrderType = OrderType;
                    // Codes 1 to 4 and 20 to 24 are sent with their own value. Codes 5 and 6 are
                    // rewritten to 3 and 4 with Synthetic set to 1, while plain 3 and 4 set
                    // Synthetic to 0. Any code not listed leaves Price, StopPrice and Synthetic as
                    // a new NOPStock holds them.
                    switch (OrderType)
                    {
                        case 1:  //市價
                            {
                                stk.Price = "0";
                                break;
                            }
                        case 2:  //限價
                            {
                                long ltmp = Util.ConvertToTrade(Symbol, Price);
                                stk.Price = ltmp.ToString();
                                break;
                            }
                        case 3:  //觸價
                            {
                                // For codes 3 and 5 only StopPrice is converted and the order
                                // price is sent as 0. Codes 4 and 6 convert both StopPrice and
                                // Price.
                                stk.Synthetic = 0;
                                long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                                stk.StopPrice = ltmp.ToString();
                                stk.Price = "0";
                                break;
                            }
                        case 4: //限價停損
                            {
                                stk.Synthetic = 0;
                                long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                                stk.StopPrice = ltmp.ToString();
                                ltmp = Util.ConvertToTrade(Symbol, Price);
                                stk.Price = ltmp.ToString();
                                break;
                            }
                        case 5: //=Touch Market
                            {
                                // Code 5 is sent as type 3 with Synthetic 1, so the log line below
                                // shows 3, not 5.
                                stk.OrderType = 3;
                                stk.Synthetic = 1;
                                long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                                stk.StopPrice = ltmp.ToString();
                                stk.Price = "0";
                                break;
                            }
                        case 6: //=For Synthetic Touch Limit 組合新單觸價
                            {
                                stk.OrderType = 4;
                                stk.Synthetic = 1;
                                long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                                stk.StopPrice = ltmp.ToString();
                                ltmp = Util.ConvertToTrade(Symbol, Price);
                                stk.Price = ltmp.ToString();
                                break;
                            }
                        case 20: //=FAK Market
                            {
                                stk.Price = "0";
                                break;
                            }
                        // The FAK and FOK limit codes convert the Price argument. The market
                        // versions and QMKT send price 0.
                        case 21: //=FAK Limit
                            {
                                long ltmp = Util.ConvertToTrade(Symbol, Price);
                                stk.Price = ltmp.ToString();
                                break;
                            }
                        case 22://=FOK Market
                            {
                                stk.Price = "0";
                                break;
                            }
                        case 23: //=FOK Limit
                            {
                                long ltmp = Util.ConvertToTrade(Symbol, Price);
                                stk.Price = ltmp.ToString();
                                break;
                            }
                        case 24: //= QMKT
                            {
                                stk.Price = "0";
                                break;
                            }
                    }


                    // Side is sent as given. Only 1 and 2 get a name, so any other value leaves
                    // the name empty in the message text.
                    String SideName = "";
                    stk.Side = Side;
                    if (Side == 1)
                        SideName = "Buy";
                    else if (Side == 2)
                        SideName = "Sell";

                    // For Side 2 and Qty 5 this gives "Sell Qty=5"; for Side 3 it gives " Qty=5".
                    SideName = SideName + " Qty=" + Qty.ToString();

                    JObject joUser2 = new JObject();
                    joUser2["MSG"] = SideName;
                    // Stored as compact JSON, for example {"MSG":"Buy Qty=3"}.
                    stk.UserKey2 = joUser2.ToString(Formatting.None);

                    // Without a TradeAPI instance the order is built but never sent or logged.
                    if (ToggleButtons.TradeAPI != null)
                    {
                        // iret is the API's return code, and only its sign is interpreted here.
                        int iret = ToggleButtons.TradeAPI.NewOrder2(8, stk);

                        Func.SystemLogger(Define.LogStatus.Notice, Application.Current,
                             "[New Order] ret=" + iret.ToString() +
                             " ●[Symbol]" + stk.Symbol.ToString() +
                             " ●[BrokerID]" + stk.BrokerID.ToString() +
                             " ●[Account]" + stk.Account.ToString() +
                             " ●[OrderQty]" + stk.OrderQty.ToString() +
                             " ●[UserKey1]" + stk.UserKey1.ToString() +
                             " ●[UserKey2]" + stk.UserKey2.ToString() +
                             " ●[UserKey3]" + stk.UserKey3.ToString() +
                             " ●[Side]" + stk.Side.ToString() +
                             " ●[OrderType]" + stk.OrderType.ToString() +
                             " ●[TimeInForce]" + stk.TimeInForce.ToString() +
                             " ●[Price]" + stk.Price.ToString() +
                             " ●[StopPrice]" + stk.StopPrice.ToString() +
                             " ●[ExtCommands]" + stk.ExtCommands.ToString() +
                             " ●[Synthetic]" + stk.Synthetic.ToString()
                             );

                        // Negative codes are turned into text by Util.GetNewOrderErrorMsg, logged
                        // with the symbol, and shown with the symbol name in a dialog owned by the
                        // main window. Setting Owner requires the thread that owns the main
                        // window, and ShowDialog blocks this call until the user closes the
                        // dialog.
                        if (iret < 0)
                        {
                            string Symbolstring = Util.GetSymbolName(stk.Symbol);
                            string des = Util.GetNewOrderErrorMsg(iret);

                            Func.SystemLogger(Define.LogStatus.Notice, Application.Current, "[New Order] error message = " + des + " symbol = " + stk.Symbol);

                            DialogWindow win = new DialogWindow(6, true);
                            win.Owner = Prop.MainWindow;
                            win.txtBlock1.Text = (des + Environment.NewLine + "(" + Symbolstring + ")");
                            win.ShowDialog();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch handles every exception raised inside the inner try, so the outer
                    // catch is reached only when logging here throws.
                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 委託
        /// </summary>
        /// <param name="BrokerID">交易商</param>
        /// <param name="Account">委託帳號</param>
        /// <param name="Symbol">標的</param>
        /// <param name="Side">買 = 1, 賣 = 2</param>
        /// <param name="Qty">委託數量</param>
        /// <param name="Price">價格</param>
        /// <param name="StopPrice">觸發價格</param>
        /// <param name="OrderType">市價 = 1、限價 = 2、觸價 = 3、觸價限價（停損） = 4 (通常下在報價最差的那邊)</param>
        /// <param name="TimeInForce">有效天數 = 0、立即成交否則取消 = 3、全部成交否則取消 = 4</param>
        /// <param name="PositionEffect">期權之開倉、平倉、自動、強制等等, 期貨為 = 0</param>
        public static void NewOrderFutureOption(string BrokerID, string Account, string Symbol, int Side, int Qty,
             string Price, string StopPrice, int OrderType, int TimeInForce, int PositionEffect, int SlicedType, int DiscloseQty)
        {
            // Follows the same steps as NewOrderStock but with a NOPFutOpt, which also carries
            // PositionEffect, SlicedType and DiscloseQty, and submits with first argument 9. The
            // order-type mapping, side text, UserKey values and error dialog match the stock path.
            // Here a single try block covers the whole method.
            try
            {
                if (Account == "" || BrokerID == "")
                    return;

                NOPFutOpt fo = new NOPFutOpt();
                fo.Symbol = Symbol;
                fo.BrokerID = BrokerID;
                fo.Account = Account;
                fo.OrderQty = Qty;
                fo.UserKey1 = Member.MemberID;
                fo.UserKey3 = "OrderTicket";
                fo.TimeInForce = TimeInForce;
                // PositionEffect, SlicedType and DiscloseQty are copied without checks, whatever
                // the order type.
                fo.PositionEffect = PositionEffect;
                fo.OrderType = OrderType;
                fo.SlicedType = SlicedType;
                fo.DiscloseQty = DiscloseQty;
                switch (OrderType)
                {
                    case 1:  //市價
                        {
                            fo.Price = "0";
                            break;
                        }
                    case 2:  //限價
                        {
                            long ltmp = Util.ConvertToTrade(Symbol, Price);
                            fo.Price = ltmp.ToString();
                            break;
                        }
                    case 3:  //觸價停損
                        {
                            fo.Synthetic = 0;
                            long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                            fo.StopPrice = ltmp.ToString();
                            // 0.ToString() gives "0", the same value the other market-style codes
                            // send.
                            fo.Price = (0.ToString());
                            break;
                        }
                    case 4: //限價停損
                        {
                            fo.Synthetic = 0;
                            long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                            fo.StopPrice = ltmp.ToString();
                            ltmp = Util.ConvertToTrade(Symbol, Price);
                            fo.Price = ltmp.ToString();
                            break;
                        }
                    case 5: //=Touch Market
                        {
                            fo.OrderType = 3;
                            fo.Synthetic = 1;
                            long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                            fo.StopPrice = ltmp.ToString();
                            fo.Price = "0";
                            break;
                        }
                    case 6: //=For Synthetic Touch Limit 組合新單觸價
                        {
                            fo.OrderType = 4;
                            fo.Synthetic = 1;
                            long ltmp = Util.ConvertToTrade(Symbol, StopPrice);
                            fo.StopPrice = ltmp.ToString();
                            ltmp = Util.ConvertToTrade(Symbol, Price);
                            fo.Price = ltmp.ToString();
                            break;
                        }
                    // Here too, the FAK and FOK limit codes convert the price and the others send 0.
                    case 20: //=FAK Market
                        {
                            fo.Price = "0";
                            break;
                        }
                    case 21: //=FAK Limit
                        {
                            long ltmp = Util.ConvertToTrade(Symbol, Price);
                            fo.Price = ltmp.ToString();
                            break;
                        }
                    case 22://=FOK Market
                        {
                            fo.Price = "0";
                            break;
                        }
                    case 23: //=FOK Limit
                        {
                            long ltmp = Util.ConvertToTrade(Symbol, Price);
                            fo.Price = ltmp.ToString();
                            break;
                        }
                    case 24: //= QMKT
                        {
                            fo.Price = "0";
                            break;
                        }
                }


                String SideName = "";
                fo.Side = Side;
                if (Side == 1)
                    SideName = "Buy";
                else if (Side == 2)
                    SideName = "Sell";

                SideName = SideName + " Qty=" + Qty.ToString();

                JObject joUser2 = new JObject();
                joUser2["MSG"] = SideName;
                fo.UserKey2 = joUser2.ToString(Formatting.None);

                if (ToggleButtons.TradeAPI != null)
                {
                    // Sent with 9 here, where the stock path uses 8.
                    int iret = ToggleButtons.TradeAPI.NewOrder2(9, fo);
                    // The log also prints TouchPrice, TouchField, TouchCondition, GroupType and
                    // GroupID, which this method never sets, so they show whatever a new NOPFutOpt
                    // holds.
                    Func.SystemLogger(Define.LogStatus.Notice, Application.Current,
                         "[New Order] ret=" + iret.ToString() +
                         " ●[Symbol]" + fo.Symbol.ToString() +
                         " ●[BrokerID]" + fo.BrokerID.ToString() +
                         " ●[Account]" + fo.Account.ToString() +
                         " ●[OrderQty]" + fo.OrderQty.ToString() +
                         " ●[UserKey1]" + fo.UserKey1.ToString() +
                         " ●[UserKey2]" + fo.UserKey2.ToString() +
                         " ●[UserKey3]" + fo.UserKey3.ToString() +
                         " ●[Side]" + fo.Side.ToString() +
                         " ●[OrderType]" + fo.OrderType.ToString() +
                         " ●[PositionEffect]" + fo.PositionEffect.ToString() +
                         " ●[TimeInForce]" + fo.TimeInForce.ToString() +
                         " ●[Price]" + fo.Price.ToString() +
                         " ●[StopPrice]" + fo.StopPrice.ToString() +
                         " ●[TouchPrice]" + fo.TouchPrice.ToString() +
                         " ●[TouchField]" + fo.TouchField.ToString() +
                         " ●[TouchCondition]" + fo.TouchCondition.ToString() +
                         " ●[GroupType]" + fo.GroupType.ToString() +
                         " ●[GroupID]" + fo.GroupID.ToString() +
                         " ●[ExtCommands]" + fo.ExtCommands.ToString() +
                         " ●[Synthetic]" + fo.Synthetic.ToString() +
                         " ●[SlicedType]" + fo.SlicedType.ToString() +
                         " ●[DiscloseQty]" + fo.DiscloseQty.ToString()

                         );
                    // Same handling as the stock path: a negative code produces a log line and a
                    // modal dialog.
                    if (iret < 0)
                    {
                        string Symbolstring = Util.GetSymbolName(fo.Symbol);
                        string des = Util.GetNewOrderErrorMsg(iret);

                        Func.SystemLogger(Define.LogStatus.Notice, Application.Current, "[New Order] error message = " + des + " symbol = " + fo.Symbol);
                        DialogWindow win = new DialogWindow(6, true);
                        win.Owner = Prop.MainWindow;
                        win.txtBlock1.Text = (des + Environment.NewLine + "(" + Symbolstring + ")");
                        win.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 依照使用者篩選來計算配色
        /// </summary>
        /// <param name="type">0代表以成交價對比參考價, 1代表成交價對比漲跌停</param>
        /// <param name="value">要上色的項目</param>
        /// <param name="reference">參考價</param>
        /// <param name="upper">漲停</param>
        /// <param name="lower">跌停</param>
        /// <returns>0:black 1:red 2:green 3:yellow 4:blue</returns>
        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            // A value of Int64.MinValue always gives 0, before type is looked at.
            if (Int64.MinValue == value)
            {
                return 0;
            }
            // If either limit is 0 or Int64.MinValue, the limit tests are dropped and the value is
            // compared with the reference only.
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                type = 0;
            }

            // Type 0: above the reference gives 1, below gives 2, and equal or zero gives 0. With
            // reference 100, value 101 gives 1 and 99 gives 2.
            if (type == 0)
            {
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
                return 0;
            }
            else if (type == 1)
            {
                // Zero and equality are tested before the limits, so a value equal to the
                // reference returns 0 even if it also equals a limit.
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                // Limits win over the reference test. With reference 100, upper 110 and lower 90,
                // a value of 110 or 115 gives 3, 90 gives 4, 105 gives 1 and 95 gives 2.
                if (value >= upper)
                    return 3;
                if (value <= lower)
                    return 4;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
                return 0;
            }

            // Any type other than 0 or 1, with valid limits, gives 0.
            return 0;
        }

        /// <summary>
        /// 先用?帶入的總表尋找可能存在的Underlying，沒有找到的話再傳入目前月份(若是必要時，再修改備可能取得的月份)選擇權標的的新代碼
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static string GetUnderlying(string symbol)
        {
            // On an exception the method returns whatever result holds at that point, which is ""
            // if the failure came before the instrument lookup. In that case the cache is not
            // updated.
            String result = "";
            try
            {
                String[] arrayTmp = symbol.Split('.');

                String key = "";
                // The cache key is the first five parts joined again, so symbols that differ only
                // after the fifth part share one entry: "A.B.C.D.1207.X" and "A.B.C.D.1207.Y" both
                // use "A.B.C.D.1207".
                if (arrayTmp.Length >= 5)
                {
                    key = arrayTmp[0] + "." + arrayTmp[1] + "." + arrayTmp[2] + "." + arrayTmp[3] + "." + arrayTmp[4];
                }

                // A cached answer is returned at once, skipping the instrument and quote lookups.
                if (key != "" && dict_product_underlying.ContainsKey(key))
                {
                    return dict_product_underlying[key];
                }


                // Without a numeric fifth part, the instrument's Underlying is returned and cached
                // unchanged.
                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(symbol);
                result = instrumentInfo.Underlying;

                String[] array = symbol.Split('.');
                int seqNo = 0;
                // array holds the same parts as arrayTmp. The fifth part must parse as an int;
                // otherwise the plain Underlying is kept.
                if (array.Length > 4 && int.TryParse(array[4], out seqNo))
                {
                    // The number splits into its hundreds part and its last two digits: 1207 gives
                    // year 12 and month 7, and the rounding below turns the month into 9.
                    int year = seqNo / 100;
                    int month = seqNo % 100;
                    // This rounds the month up to the next quarter month: 5 becomes 6, 6 becomes
                    // 9, and 12 becomes 3 of the next year.
                    month = (month / 3 + 1) * 3;
                    if (month > 12)
                    {
                        month -= 12;
                        year++;
                    }

                    // The first candidate keeps the original number, giving Underlying + ".1207".
                    result = instrumentInfo.Underlying + "." + seqNo.ToString();

                    // If the quote lookup finds that symbol it is kept; otherwise the rounded
                    // month replaces it.
                    List<String> instruments = Quote.SymbolLookup(UserControl4.QuoteAPI, 0, result);
                    if (instruments.Count == 0)
                    {
                        // D2 pads the month to two digits, so 1207 becomes Underlying + ".1209",
                        // and a month of 3 prints as "03".
                        result = instrumentInfo.Underlying + "." + year.ToString() + month.ToString("D2");
                        Func.SystemLogger(Define.LogStatus.Notice, null, "[GetUnderlying] symbol=" + symbol + " underlying=" + result);
                    }
                }

                // The answer is cached under key whether or not the fallback was used, so the
                // quote lookup runs once per key.
                dict_product_underlying[key] = result;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// 根據symbol判斷是否來自組合單，並賦予_SymbolA及_SymbolB相對應值
        /// </summary>
        /// <param name="_Symbol"></param>
        /// <param name="_SymbolA"></param>
        /// <param name="_SymbolB"></param>
        public static void GetSymbolAB(string _Symbol, ref String _SymbolA, ref String _SymbolB)
        {
            try
            {
                // Runs only when the symbol contains '^' after its first character and both legs
                // are still empty, so legs a caller has already filled are never overwritten. A
                // symbol without '^' leaves both outputs as they were.
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    // arraySymbols[0] is a full leg symbol. arraySymbols[1] holds only the second
                    // leg's trailing parts, which are joined onto a prefix taken from the first
                    // leg.
                    String[] arraySymbols = _Symbol.Split('^');
                    //TC.FO & TC.FO
                    if (arraySymbols[0].StartsWith("TC.FO."))
                    {
                        //Future/Option
                        if (arraySymbols[0].Contains(".C.") || arraySymbols[0].Contains(".P."))
                        {
                            //Option/Future
                            _SymbolA = arraySymbols[0].Replace("TC.FO", "TC.O");

                            // The first leg is treated as the option leg when it contains ".C." or
                            // ".P.", and its third part is reused for the future leg. For
                            // "TC.FO.X.1.C.5^2", A becomes "TC.O.X.1.C.5" and B "TC.F.X.2".
                            String[] arr = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + arr[2] + "." + arraySymbols[1];
                        }
                        else
                        {
                            //Future/Option
                            _SymbolA = arraySymbols[0].Replace("TC.FO", "TC.F");

                            // Otherwise the first leg is the future: "TC.FO.X.1^2.C.5" gives A
                            // "TC.F.X.1" and B "TC.O.X.2.C.5".
                            String[] arr = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + arr[2] + "." + arraySymbols[1];
                        }
                    }
                    else
                    {
                        //Future & Option
                        _SymbolA = arraySymbols[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        // Symbols without the TC.FO. prefix keep one product type for both legs:
                        // "TC.F2.X.1^2" gives A "TC.F.X.1" and B "TC.F.X.2", which share the same
                        // first three parts.
                        String[] arr = _SymbolA.Split('.');
                        // A first leg with fewer than three dot parts throws here or in the
                        // branches above. The empty catch then leaves _SymbolA assigned and
                        // _SymbolB empty, and the caller receives no error.
                        _SymbolB = arr[0] + "." + arr[1] + "." + arr[2] + "." + arraySymbols[1];
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 組出來用在UI上的標的名稱及簡稱(請使用本方法，不要使用GetSymbolShowName，不然有internal symbol會出現一堆空白)
        /// </summary>
        /// <param name="_Symbol"></param>
        /// <param name="_SymbolA"></param>
        /// <param name="_SymbolB"></param>
        /// <param name="_Product"></param>
        /// <param name="_ProductName"></param>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, ref String _Product, ref String _ProductName)
        {
            // Any exception, such as one from a null _Symbol, is swallowed and leaves the ref
            // outputs as far as they had been filled.
            try
            {
                // Looks up a label for the spread type, first under a key specific to the symbol's
                // third part and then under the general key. An empty label means plain naming is
                // used, even for a spread symbol.
                String spreadResourceKey = "";
                String[] symbolTmp = _Symbol.Split('.');
                if (symbolTmp.Length >= 3)
                {
                    String underlying = symbolTmp[2];
                    // For "TC.F.X.1^2" with spread type 3, the keys tried are
                    // "TCoreAPI.SpreadType.k3.X" and then "TCoreAPI.SpreadType.k3".
                    spreadResourceKey = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + underlying, "").ToString();
                }

                if (spreadResourceKey == "")
                {
                    //拿到前面再去資源檔拿
                    spreadResourceKey = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }

                // Plain naming: for a spread with both legs known, the legs' show names are joined
                // with " & " for _Product and their instrument names the same way for
                // _ProductName.
                if (_SpreadType == null || _SpreadType == "" || _SpreadType == "0" || spreadResourceKey == "")
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            String userSetNameA = Util.GetProductShowName(_SymbolA);
                            String userSetNameB = Util.GetProductShowName(_SymbolB);
                            _Product = userSetNameA + " & " + userSetNameB;

                            String instrNameA = Util.GetSymbolName(_SymbolA);
                            String instrNameB = Util.GetSymbolName(_SymbolB);
                            _ProductName = instrNameA + " & " + instrNameB;
                        }
                        else
                        {
                            // With the legs unknown, _Product is the raw symbol and _ProductName
                            // is left to the fallback at the end, which copies _Product if
                            // _ProductName is still empty.
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        // Single instruments use the user-set show name for _Product and the
                        // instrument name for _ProductName.
                        _Product = Util.GetProductShowName(_Symbol);
                        //20210519: 修正回報單用的標的名稱不知為何會用簡稱
                        _ProductName = Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    // Spread naming starts both outputs with the label and then appends the leg
                    // names, so label "L" gives "L A & B".
                    _Product = spreadResourceKey;
                    _ProductName = spreadResourceKey;

                    String userSetNameA = Util.GetProductShowName(_SymbolA);
                    String userSetNameB = Util.GetProductShowName(_SymbolB);
                    // Both show names must be non-empty; if either is missing, names cut from the
                    // raw symbol are used instead.
                    if (userSetNameA != "" && userSetNameB != "")
                    {
                        _Product += " " + userSetNameA + " & " + userSetNameB;
                    }
                    else
                    {
                        // 先去抓Instruments.dll中的Name，再失敗才決定要不要用Symbol
                        String[] symbolArr = _Symbol.Split('^');
                        if (symbolArr.Length > 1)
                        {
                            // The first leg's name is its parts after the third, joined by dots,
                            // and the second leg's raw text is used as it is. For "TC.F.X.1.2^3"
                            // this gives "1.2" and "3", so _Product becomes "L 1.2 & 3".
                            userSetNameA = symbolArr[0];
                            String[] symbolTokenTmp = userSetNameA.Split('.');
                            if (symbolTokenTmp.Length > 3)
                            {
                                userSetNameA = "";
                                for (int i = 3; i < symbolTokenTmp.Length; i++)
                                {
                                    if (userSetNameA.Length > 0)
                                    {
                                        userSetNameA += ".";
                                    }
                                    userSetNameA += symbolTokenTmp[i];
                                }
                            }

                            // If the join is empty, as for a first leg of "TC.F.X.", the whole
                            // first leg is used instead.
                            if (userSetNameA == "")
                            {
                                userSetNameA = symbolArr[0];
                            }

                            // 第1個 Symbol 結尾(到^或是\0)
                            userSetNameB = symbolArr[1];
                            _Product += " " + userSetNameA + " & " + userSetNameB;
                        }
                        else
                        {
                            // Without '^' the label is dropped: _Product becomes the show name
                            // alone, or the raw symbol when the show name is empty.
                            String symbolShowName = Util.GetProductShowName(_Symbol);
                            if (symbolShowName != "")
                            {
                                _Product = symbolShowName;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // _ProductName follows the same steps as _Product, using instrument names from
                    // Util.GetSymbolName in place of show names.
                    String instrNameA = Util.GetSymbolName(_SymbolA);
                    String instrNameB = Util.GetSymbolName(_SymbolB);
                    if (instrNameA != "" && instrNameB != "")
                    {
                        _ProductName += " " + instrNameA + " & " + instrNameB;
                    }
                    else
                    {
                        // 先去抓Instruments.dll中的Name，再失敗才決定要不要用Symbol
                        String[] symbolArr = _Symbol.Split('^');
                        if (symbolArr.Length > 1)
                        {
                            instrNameA = symbolArr[0];
                            String[] symbolTokenTmp = instrNameA.Split('.');
                            if (symbolTokenTmp.Length > 3)
                            {
                                instrNameA = "";
                                for (int i = 3; i < symbolTokenTmp.Length; i++)
                                {
                                    if (instrNameA.Length > 0)
                                    {
                                        instrNameA += ".";
                                    }
                                    instrNameA += symbolTokenTmp[i];
                                }
                            }

                            if (instrNameA == "")
                            {
                                instrNameA = symbolArr[0];
                            }

                            // 第1個 Symbol 結尾(到^或是\0)
                            instrNameB = symbolArr[1];
                            _ProductName += " " + instrNameA + " & " + instrNameB;
                        }
                        else
                        {
                            String instrName = Util.GetSymbolName(_Symbol);
                            if (instrName != "")
                            {
                                _ProductName = instrName;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }

                // Final fallbacks: an empty _Product becomes the symbol, and an empty _ProductName
                // copies _Product, so neither output ends empty unless _Symbol is.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
