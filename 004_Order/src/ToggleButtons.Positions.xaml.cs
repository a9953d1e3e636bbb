/*
 * Drains a queue of account masks in the form BrokerID-Account. For each mask with a known item
 * count, it reads every position row from the trade API, turns each row into a PositionData with
 * scaled money fields, and sends it to other components by message. Stored positions of that
 * account that are missing from the reply or come back flat are zeroed and dropped from the shared
 * lists. Per-account float-profit strings are cached to tell whether totals changed. After a mask
 * is processed, update, refresh and reload messages go out and the mask leaves the loading list. A
 * COM failure while reading rows re-queues the mask, calls Common.RegisterTCoreDLL and resumes the
 * dequeue loop once per call.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuasaVan;
using TCTradeWrapperAPILib;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows.Documents;
namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// The state argument is not read; the work list is realTimePositionQueue, drained until
        /// TryDequeue finds it empty. Exceptions raised here are logged and not rethrown, so the
        /// caller never sees a failure from this method.
        /// </summary>
        public void DequeuePosition(object state)
        {
            try
            {
                #region Avoid COM Error
                // accMask holds the mask being worked on. It is the value the COM path puts back
                // on the queue, so it must still be the current mask when the row loop throws.
                string accMask = null;
                // retried is set only by the COM path and never reset within a call, which caps
                // the jump back to retryDequeue at one per call.
                bool retried = false;
            retryDequeue:
                while (realTimePositionQueue.TryDequeue(out accMask))
                {
                    // A null mask taken from the queue is discarded without any work.
                    if (accMask != null)
                    {
                        // A mask with no recorded item count is dequeued and dropped. No row is
                        // read, no list is swept, and the mask stays in list_showLoading_position.
                        if (dict_position_accMask_itemCount.ContainsKey(accMask))
                        {
                            try
                            {
                                #region
                                // iCount is how many rows to request by index. With 0 the row loop
                                // is skipped, li stays empty, and the sweeps below zero and remove
                                // every stored position of this account.
                                int iCount = dict_position_accMask_itemCount[accMask];
                                int dataType = Defines.ACCOUNT_DATA_TYPE_REALTIME_POSITION;
                                // strLog starts with the mask and gets one
                                // |Symbol,SumLongQty,SumShortQty,Quantity segment per row read; a
                                // mask B-A with one row X gives B-A|X,2,0,2. It is compared
                                // against, not appended to, the last log kept for this mask.
                                string strLog = accMask;
                                // li gathers the symbols of rows that pass every filter and hold a
                                // positive long or short sum. After the loop, any stored position
                                // of this account whose symbol is not in li is zeroed and removed.
                                List<string> li = new List<string>();
                                // SumChange becomes true when a float-profit string of this
                                // account is new or changed, or when a stored position is dropped.
                                // It gates the single PositionDataSumChange message for the mask.
                                bool SumChange = false;

                                // Rows are fetched by index 0 to iCount-1. A row failing a check
                                // is skipped with continue; an exception ends the loop through the
                                // catch below.
                                for (int i = 0; i < iCount; i++)
                                {
                                    try
                                    {
                                        #region
                                        // GetAccountData fills this object in place; one is made
                                        // per index so values from one row cannot carry into the
                                        // next.
                                        ADIPosition position = new ADIPosition();

                                        if (position == null)
                                        {
                                            Func.SystemLogger(LogStatus.Debug, this, "new ADIPosition failed, position is null");
                                            continue;
                                        }
                                        // Any return value other than 1 counts as failure: the
                                        // type, mask and index are logged and the row is skipped.
                                        // Its symbol never reaches li, so a stored position for
                                        // that symbol is removed by the sweep after the loop.
                                        int iRet = TradeAPI.GetAccountData(dataType, i, accMask, position);
                                        if (iRet != 1)
                                        {
                                            Func.SystemLogger(LogStatus.Debug, this, "GetAccountData ret=" + iRet + " dataType=" + dataType + " AccMask=" + accMask + " i=" + i);
                                            continue;
                                        }
                                        if (position == null)
                                        {
                                            Func.SystemLogger(LogStatus.Debug, this, "GetAccountData ADIPosition failed, position is null AccMask=" + accMask);
                                            continue;
                                        }
                                        int iCombLongPosition = 0;
                                        int iCombShortPosition = 0;

                                        // Combination positions arrive as strings; an empty or
                                        // non-numeric value makes TryParse yield 0, and that 0 is
                                        // what the constructor receives.
                                        string strCombLongPosition = position.GetItemData("CombLongPosition");
                                        string strCombShortPosition = position.GetItemData("CombShortPosition");
                                        int.TryParse(strCombLongPosition, out iCombLongPosition);
                                        int.TryParse(strCombShortPosition, out iCombShortPosition);
                                        int iLongSelfCloseVolume = 0;
                                        int iShortSelfCloseVolume = 0;
                                        // Self-close volumes are read the same way, with 0 for
                                        // text that does not parse.
                                        string strLongSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                                        string strShortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");
                                        int.TryParse(strLongSelfCloseVolume, out iLongSelfCloseVolume);
                                        int.TryParse(strShortSelfCloseVolume, out iShortSelfCloseVolume);

                                        // The log segment is appended before the symbol filters,
                                        // so skipped, filtered and flat rows still appear in
                                        // strLog.
                                        strLog += "|" + position.Symbol + "," + position.SumLongQty + "," + position.SumShortQty + "," + position.Quantity;
                                        // A row with an empty symbol adds nothing but its log
                                        // segment.
                                        if (position.Symbol == "")
                                            continue;
                                        // Symbols containing TC.F2, TC.O2 or TC.FO are not turned
                                        // into rows and not added to li. A stored position with
                                        // such a symbol under this account is therefore cleared
                                        // from list_all_position by the sweep, and from
                                        // positionDatas too unless list_all_position2 holds it.
                                        if (position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO"))
                                        {
                                            continue;
                                        }
                                        // A flat row, with neither sum positive, zeroes the first
                                        // stored position with the same broker, account and symbol
                                        // and recomputes its market value. Its symbol stays out of
                                        // li, so that entry is then removed from list_all_position
                                        // by the sweep.
                                        if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                        {
                                            #region
                                            foreach (PositionData item in Common.list_all_position.ToList())
                                            {
                                                if (item.BrokerID == position.BrokerID && item.Account == position.Account && item.Symbol == position.Symbol)
                                                {
                                                    item.Qty = 0;
                                                    item.SumLongQty = 0;
                                                    item.SumShortQty = 0;
                                                    item.CalcMarketValue();
                                                    break;
                                                }
                                            }
                                            #endregion
                                            continue;
                                        }
                                        // Only rows that pass every filter reach li; this is the
                                        // set of symbols the sweeps below keep for the account.
                                        li.Add(position.Symbol);
                                        // SetPRIADJ and the show name come from lookups by symbol
                                        // and are passed to the constructor unchanged.
                                        string SetPRIADJ = Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                                        string strTime = "";

                                        string strProductShowName = "";
                                        if (strProductShowName == "")
                                            strProductShowName = Util.GetProductShowName(position.Symbol);

                                        try
                                        {
                                            // TransactTime is read as an HHMMSS integer: 93015
                                            // gives 9, 30 and 15, formatted as 09:30:15. Higher
                                            // digits are cut off by % 100. The catch leaves the
                                            // time empty.
                                            strTime = string.Format("{0:00}:{1:00}:{2:00}", position.TransactTime / 10000 % 100, position.TransactTime / 100 % 100, position.TransactTime % 100);
                                        }
                                        catch (Exception)
                                        {
                                            strTime = "";
                                        }
                                        // The expiration date is looked up by symbol and passed on
                                        // as text.
                                        string strExpirationDate = Util.GetExpirationDate(position.Symbol);

                                        // An empty SpreadType reaches the constructor as "0".
                                        string strSpreadType = position.GetItemData("SpreadType");
                                        if (strSpreadType == "")
                                            strSpreadType = "0";


                                        // The float-profit values are kept as raw strings at
                                        // first, because the caches below compare text, not parsed
                                        // numbers.
                                        string strFloatProfitByDate = position.GetItemData("FloatProfitByDate");
                                        string strFloatProfitByTrade = position.GetItemData("FloatProfitByTrade");

                                        // The cache key is Account and Symbol joined with no
                                        // separator. A new key or a changed string sets SumChange
                                        // and stores the new text, so a row whose profit text
                                        // repeats the last one does not by itself cause a
                                        // sum-change message.
                                        lock (dict_accountSymbol_FloatProfitByDate)
                                        {
                                            if (!dict_accountSymbol_FloatProfitByDate.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] != strFloatProfitByDate)
                                            {
                                                SumChange = true;
                                                dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] = strFloatProfitByDate;
                                            }
                                        }
                                        // The by-trade profit gets the same check. Each dictionary
                                        // is locked on its own instance, as the removal code after
                                        // the loop does.
                                        lock (dict_accountSymbol_FloatProfitByTrade)
                                        {
                                            if (!dict_accountSymbol_FloatProfitByTrade.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] != strFloatProfitByTrade)
                                            {
                                                SumChange = true;
                                                dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] = strFloatProfitByTrade;
                                            }
                                        }

                                        string strTodayProfit = position.GetItemData("TodayProfit");
                                        // long.MinValue marks a missing value throughout.
                                        // TodayProfit keeps it when the text is empty or equals
                                        // long.MinValue as text. Other text is parsed and divided
                                        // by 10^10, so 25000000000 gives 2.5. Text that does not
                                        // parse gives 0, not the marker.
                                        decimal decimalTodayProfit = long.MinValue;
                                        if (strTodayProfit != "")
                                        {
                                            if (strTodayProfit != long.MinValue.ToString())
                                            {
                                                decimal.TryParse(strTodayProfit, out decimalTodayProfit);
                                                decimalTodayProfit = decimalTodayProfit / 10000000000m;
                                            }
                                        }

                                        // Today's average buy and sell prices keep the marker when
                                        // absent or equal to it. They are stored as raw longs,
                                        // without the 10^10 scaling used for money values, and
                                        // unparseable text gives 0.
                                        string strTdBuyAvgPrice = position.GetItemData("TdBuyAvgPrice");
                                        long lonTdBuyAvgPrice = long.MinValue;
                                        if (strTdBuyAvgPrice != "")
                                        {
                                            if (strTdBuyAvgPrice != long.MinValue.ToString())
                                            {
                                                long.TryParse(strTdBuyAvgPrice, out lonTdBuyAvgPrice);
                                            }
                                        }

                                        string strTdSellAvgPrice = position.GetItemData("TdSellAvgPrice");
                                        long lonTdSellAvgPrice = long.MinValue;
                                        if (strTdSellAvgPrice != "")
                                        {
                                            if (strTdSellAvgPrice != long.MinValue.ToString())
                                            {
                                                long.TryParse(strTdSellAvgPrice, out lonTdSellAvgPrice);
                                            }
                                        }

                                        // Hedge flags are passed through as raw strings.
                                        string HedgeFlag = position.GetItemData("HedgeFlag");
                                        string HedgeFlag2 = position.GetItemData("HedgeFlag2");

                                        // Float profits follow the TodayProfit rule: empty or
                                        // marker text keeps long.MinValue, and anything else is
                                        // parsed and scaled by 10^10, so -1500000000 becomes
                                        // -0.15.
                                        decimal decimalFloatProfitByDate = 0;
                                        decimal decimalFloatProfitByTrade = 0;
                                        if (strFloatProfitByDate == "" || strFloatProfitByDate == long.MinValue.ToString())
                                        {
                                            decimalFloatProfitByDate = long.MinValue;
                                        }
                                        else
                                        {
                                            decimal.TryParse(strFloatProfitByDate, out decimalFloatProfitByDate);
                                            decimalFloatProfitByDate = decimalFloatProfitByDate / 10000000000m;
                                        }

                                        if (strFloatProfitByTrade == "" || strFloatProfitByTrade == long.MinValue.ToString())
                                        {
                                            decimalFloatProfitByTrade = long.MinValue;
                                        }
                                        else
                                        {
                                            decimal.TryParse(strFloatProfitByTrade, out decimalFloatProfitByTrade);
                                            decimalFloatProfitByTrade = decimalFloatProfitByTrade / 10000000000m;
                                        }

                                        string strLongOpenPrice = position.GetItemData("LongOpenPrice");
                                        string strShortOpenPrice = position.GetItemData("ShortOpenPrice");
                                        long LongOpenPrice = long.MinValue;
                                        long ShortOpenPrice = long.MinValue;
                                        // TryParse overwrites the long.MinValue starting values
                                        // and sets 0 when parsing fails, so missing open prices
                                        // arrive as 0 and not as the marker.
                                        long.TryParse(strLongOpenPrice, out LongOpenPrice);
                                        long.TryParse(strShortOpenPrice, out ShortOpenPrice);

                                        // Option combination ID and code are passed on as text;
                                        // the enable amount parses to 0 when absent.
                                        string OptCombID = position.GetItemData("OptCombID");
                                        string OptCombCode = position.GetItemData("OptCombCode");
                                        string strOptCombEnableAmount = position.GetItemData("OptCombEnableAmount");
                                        int iOptCombEnableAmount = 0;
                                        int.TryParse(strOptCombEnableAmount, out iOptCombEnableAmount);

                                        // Money fields divided by 10^10 keep long.MinValue when
                                        // the source holds the marker, while count fields at or
                                        // below int.MinValue become 0, and OpenPrice maps the
                                        // marker to 0. Net today and yesterday quantities are long
                                        // minus short, so TodayLongQty 5 and TodayShortQty 2 give
                                        // 3. Strike, settlement and previous settlement prices
                                        // become display strings, or empty for the marker.
                                        PositionData positionData = new PositionData(position.Account, strProductShowName, position.Side.ToString(),
                                            position.Quantity, position.TodayLongQty - position.TodayShortQty, (position.YdLongQty - position.YdShortQty), position.SumLongQty, position.SumShortQty, position.AvgPrice, position.LongAvgPrice, position.ShortAvgPrice,
                                            decimalFloatProfitByDate, decimalFloatProfitByTrade,
                                            position.BrokerID, position.Symbol, position.SymbolA, position.SymbolB, position.CurrencyToSystem,
                                            position.AccountName, position.UsedMargin == long.MinValue ? long.MinValue : (decimal)(position.UsedMargin) / 10000000000m, position.FrozenMargin == long.MinValue ? long.MinValue : (decimal)(position.FrozenMargin) / 10000000000m,
                                            (position.Commission == long.MinValue) ? long.MinValue : (decimal)(position.Commission) / 10000000000m,
                                            position.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.StrikePrice), position.CallPut,
                                            position.SettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.SettlementPrice),
                                            position.PrevSettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice), "", "", "",
                                            0,
                                            true,
                                            0,
                                            position.LongFrozen <= int.MinValue ? 0 : position.LongFrozen,
                                            position.ShortFrozen <= int.MinValue ? 0 : position.ShortFrozen,
                                            position.LongFrozenAmount <= long.MinValue ? 0 : position.LongFrozenAmount,
                                            position.ShortFrozenAmount <= long.MinValue ? 0 : position.ShortFrozenAmount,
                                            position.OpenVolume <= int.MinValue ? 0 : position.OpenVolume,
                                            position.CloseVolume <= int.MinValue ? 0 : position.CloseVolume,
                                            position.PositionCost == long.MinValue ? long.MinValue : (decimal)(position.PositionCost) / 10000000000m,
                                            position.OpenCost == long.MinValue ? long.MinValue : (decimal)(position.OpenCost) / 10000000000m,
                                            position.OpenAmount == long.MinValue ? long.MinValue : (decimal)(position.OpenAmount) / 10000000000m,
                                            position.CloseAmount == long.MinValue ? long.MinValue : (decimal)(position.CloseAmount) / 10000000000m,
                                            position.CloseProfitByDate == long.MinValue ? long.MinValue : (decimal)(position.CloseProfitByDate) / 10000000000m,
                                            position.CloseProfitByTrade == long.MinValue ? long.MinValue : (decimal)(position.CloseProfitByTrade) / 10000000000m,
                                            position.PreMargin == long.MinValue ? long.MinValue : (decimal)(position.PreMargin) / 10000000000m,
                                            position.FrozenCash == long.MinValue ? long.MinValue : (decimal)(position.FrozenCash) / 10000000000m,
                                            position.CashIn == long.MinValue ? long.MinValue : (decimal)(position.CashIn) / 10000000000m,
                                            position.StrikeFrozen <= int.MinValue ? 0 : position.StrikeFrozen,
                                            position.StrikeFrozenAmount == long.MinValue ? long.MinValue : (decimal)(position.StrikeFrozenAmount) / 10000000000m,
                                            position.AbandonFrozen <= int.MinValue ? 0 : position.AbandonFrozen,
                                            iCombLongPosition <= int.MinValue ? 0 : iCombLongPosition,
                                            iCombShortPosition <= int.MinValue ? 0 : iCombShortPosition,
                                            position.CombLongFrozen <= int.MinValue ? 0 : position.CombLongFrozen,
                                            position.CombShortFrozen <= int.MinValue ? 0 : position.CombShortFrozen,
                                            position.Covered <= int.MinValue ? 0 : position.Covered,
                                            position.TodayLongQty <= int.MinValue ? 0 : position.TodayLongQty,
                                            position.TodayShortQty <= int.MinValue ? 0 : position.TodayShortQty,
                                            position.YdLongQty <= int.MinValue ? 0 : position.YdLongQty,
                                            position.YdShortQty <= int.MinValue ? 0 : position.YdShortQty,
                                            position.WorkingLong <= int.MinValue ? 0 : position.WorkingLong,
                                            position.WorkingShort <= int.MinValue ? 0 : position.WorkingShort,
                                            strTime,
                                            position.Lock_ExecFrozen <= int.MinValue ? 0 : position.Lock_ExecFrozen,
                                            position.LongAvailable <= int.MinValue ? 0 : position.LongAvailable,
                                            position.ShortAvailable <= int.MinValue ? 0 : position.ShortAvailable,
                                            position.TdBuyQty <= int.MinValue ? 0 : position.TdBuyQty,
                                            position.TdSellQty <= int.MinValue ? 0 : position.TdSellQty,
                                            position.TdTotalQty <= int.MinValue ? 0 : position.TdTotalQty,
                                            position.OpenPrice == long.MinValue ? 0 : position.OpenPrice,
                                            position.Exchange,
                                            strExpirationDate,
                                            strSpreadType,
                                            iLongSelfCloseVolume <= int.MinValue ? 0 : iLongSelfCloseVolume,
                                            iShortSelfCloseVolume <= int.MinValue ? 0 : iShortSelfCloseVolume,
                                            SetPRIADJ,
                                            OptCombID,
                                            OptCombCode,
                                            iOptCombEnableAmount <= int.MinValue ? 0 : iOptCombEnableAmount,
                                            HedgeFlag,HedgeFlag2
                                            );
                                        // These fields are not constructor arguments; they get the
                                        // values parsed above.
                                        positionData.LongOpenPrice = LongOpenPrice;
                                        positionData.ShortOpenPrice = ShortOpenPrice;
                                        positionData.TodayProfit = decimalTodayProfit;
                                        positionData.TdBuyAvgPrice = lonTdBuyAvgPrice;
                                        positionData.TdSellAvgPrice = lonTdSellAvgPrice;

                                        // A value cached in a Common.m_dict_* map under
                                        // Account+Symbol replaces what this row supplied. A key
                                        // missing from a map leaves the row's own value.
                                        decimal decimalStoredValue = 0;
                                        if (Common.m_dict_UsedMargin.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.UsedMargin = decimalStoredValue;
                                        }
                                        if (Common.m_dict_FrozenMargin.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.FrozenMargin = decimalStoredValue;
                                        }
                                        if (Common.m_dict_Commission.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.Commission = decimalStoredValue;
                                        }
                                        if (Common.m_dict_OpenAmount.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.OpenAmount = decimalStoredValue;
                                        }
                                        if (Common.m_dict_CloseAmount.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CloseAmount = decimalStoredValue;
                                        }
                                        if (Common.m_dict_CloseProfitByDate.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CloseProfitByDate = decimalStoredValue;
                                        }
                                        if (Common.m_dict_CloseProfitByTrade.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CloseProfitByTrade = decimalStoredValue;
                                        }
                                        if (Common.m_dict_PreMargin.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.PreMargin = decimalStoredValue;
                                        }
                                        if (Common.m_dict_FrozenCash.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.FrozenCash = decimalStoredValue;
                                        }
                                        if (Common.m_dict_CashIn.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CashIn = decimalStoredValue;
                                        }
                                        if (Common.m_dict_StrikeFrozen.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            // Counts cached as decimals are cast to int, which
                                            // drops the fraction toward zero, so 3.9 becomes 3. A
                                            // value outside int range throws and ends this mask
                                            // through the row catch.
                                            positionData.StrikeFrozen = (int)decimalStoredValue;
                                        }
                                        if (Common.m_dict_StrikeFrozenAmount.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.StrikeFrozenAmount = decimalStoredValue;
                                        }
                                        if (Common.m_dict_AbandonFrozen.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.AbandonFrozen = (int)decimalStoredValue;
                                        }
                                        if (Common.m_dict_CombLongPosition.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CombLongPosition = (int)decimalStoredValue;
                                        }
                                        if (Common.m_dict_CombShortPosition.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CombShortPosition = (int)decimalStoredValue;
                                        }
                                        if (Common.m_dict_CombLongFrozen.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CombLongFrozen = (int)decimalStoredValue;
                                        }
                                        if (Common.m_dict_CombShortFrozen.TryGetValue(positionData.Account + positionData.Symbol, out decimalStoredValue))
                                        {
                                            positionData.CombShortFrozen = (int)decimalStoredValue;
                                        }

                                        // Side 2 is handled as short here: PositionCost is forced
                                        // negative, so 1200 or -1200 both become -1200, and the
                                        // marker becomes 0.
                                        if (position.Side == 2)//Short
                                        {
                                            positionData.PositionCost = -Math.Abs(positionData.PositionCost == long.MinValue ? 0m : positionData.PositionCost);
                                        }

                                        // When an exchange rate is present, the client currency is
                                        // set to the system currency and the rate is parsed from a
                                        // second read of the same item, with 0 if it does not
                                        // parse. Without a rate, the client currency comes from
                                        // the instrument info and the rate keeps the marker.
                                        string strExchangeRate = position.GetItemData("ExchangeRate");
                                        if (strExchangeRate != long.MinValue.ToString() && strExchangeRate != "")
                                        {
                                            decimal decimalValue = 0;
                                            decimal.TryParse(position.GetItemData("ExchangeRate"), out decimalValue);
                                            positionData.CurrencyToClient = positionData.CurrencyToSystem;
                                            positionData.ExchangeRate = decimalValue;
                                        }
                                        else
                                        {
                                            positionData.CurrencyToClient = Util.GetInstrumentInfo(position.Symbol).Currency;
                                            positionData.ExchangeRate = long.MinValue;
                                        }

                                        // MarketPrice is scaled by 10^6, not 10^10: 1500000000
                                        // gives 1500 for MarketValue and SumNetMarketValue, and
                                        // its absolute value for AbsMarketValue. Empty or marker
                                        // text sets all three to long.MinValue.
                                        string strMarketPrice = position.GetItemData("MarketPrice");
                                        decimal decimalMarketPrice = 0;
                                        decimal.TryParse(strMarketPrice, out decimalMarketPrice);
                                        if (strMarketPrice != "")
                                        {
                                            if (strMarketPrice != long.MinValue.ToString())
                                            {
                                                positionData.MarketValue = decimalMarketPrice / 1e6m;
                                                positionData.AbsMarketValue = Math.Abs(decimalMarketPrice / 1e6m);
                                                positionData.SumNetMarketValue = decimalMarketPrice / 1e6m;
                                            }
                                            else
                                            {
                                                positionData.MarketValue = long.MinValue;
                                                positionData.AbsMarketValue = long.MinValue;
                                                positionData.SumNetMarketValue = long.MinValue;
                                            }
                                        }
                                        else
                                        {
                                            positionData.MarketValue = long.MinValue;
                                            positionData.AbsMarketValue = long.MinValue;
                                            positionData.SumNetMarketValue = long.MinValue;
                                        }
                                        positionData.dataobj = positionData;
                                        // Symbols starting with TC.F. or TC.S. get a Delta of 1
                                        // written with Common.frac_Delta decimals, so frac_Delta 2
                                        // gives "1.00".
                                        if (positionData.Symbol.StartsWith("TC.F.") || positionData.Symbol.StartsWith("TC.S."))
                                        {
                                            positionData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                        }
                                        // The margin total push and the row message both happen
                                        // per row, so an account with n kept rows triggers n of
                                        // each in one pass.
                                        SendTotalPLToMargin(position.BrokerID + "-" + position.Account);
                                        SendMessageToUC4(positionData, true);

                                        // Today's profit is written only into an existing
                                        // closed-position summary keyed BrokerID-Account-Symbol.
                                        // No summary is created here, and the marker value is
                                        // never written.
                                        if (decimalTodayProfit != long.MinValue)
                                        {
                                            string strKey_closedInfo = position.BrokerID + "-" + position.Account + "-" + position.Symbol;
                                            if (Common.dic_closedPositionSummary.ContainsKey(strKey_closedInfo))
                                            {
                                                Common.dic_closedPositionSummary[strKey_closedInfo].TodayProfit = decimalTodayProfit;
                                            }
                                        }


                                        // After each completed row, 0 is sent with this message
                                        // name; the COM path below sends 1 with the same name.
                                        Func.SendMessage(this, MessageType.Global, 0, "OrderManager_ShowPositionCOMErrorMsg");
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception in a row ends the work on this mask. Later
                                        // rows are not read, and the sweeps, messages and
                                        // loading-list update below are skipped for it.
                                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        // The COM case is recognised only from the message text:
                                        // both "COM" and "CLSID" present, or the fixed identifier
                                        // string. && binds tighter than ||, so the identifier
                                        // alone is enough.
                                        if (ex.Message.Contains("COM") && ex.Message.Contains("CLSID") ||
                                            ex.Message.Contains("D5F1627F-0150-45C4-86EB-6FAAC952775C"))
                                        {
                                            // The mask is put back on the queue so the dequeue
                                            // loop reads this account again. The Contains
                                            // check stops the same mask from being queued twice.
                                            if (!realTimePositionQueue.Contains(accMask))
                                                realTimePositionQueue.Enqueue(accMask);

                                            // Sends 1, then calls RegisterTCoreDLL with 32 and
                                            // then with 64, and waits 100 ms before the dequeue
                                            // loop can resume.
                                            Func.SendMessage(this, MessageType.Global, 1, "OrderManager_ShowPositionCOMErrorMsg");
                                            Common.RegisterTCoreDLL(32);
                                            Common.RegisterTCoreDLL(64);
                                            Thread.Sleep(100);
                                            // The dequeue loop is retried once per call, on the
                                            // same thread without adding a stack frame. If the
                                            // registration fails again, the mask stays queued for
                                            // the next call.
                                            if (!retried)
                                            {
                                                retried = true;
                                                goto retryDequeue;
                                            }
                                        }
                                        else
                                        {
                                            // Other exceptions send 0 with the same message name
                                            // before the method returns.
                                            Func.SendMessage(this, MessageType.Global, 0, "OrderManager_ShowPositionCOMErrorMsg");
                                        }
                                        // The return ends the whole call, not only this account.
                                        // On the COM path the dequeue loop is resumed once
                                        // instead. Otherwise masks still queued behind this one
                                        // are left for the next time this method runs.
                                        return;
                                    }
                                }

                                // The row log is written only when it differs from the last one
                                // stored for this mask, so repeated identical replies log nothing.
                                if (!dict_rt_position_log_string.ContainsKey(accMask) || dict_rt_position_log_string[accMask] != strLog)
                                {
                                    Func.SystemLogger(LogStatus.Debug, this, 7 + "strLog=" + strLog);
                                    dict_rt_position_log_string[accMask] = strLog;
                                }
                                // The loop walks a copy, so Remove on the shared list does not
                                // disturb it. Each removed position also loses both float-profit
                                // cache entries, so if it reappears later it counts as a change.
                                foreach (PositionData pos in Common.list_all_position.ToList())
                                {
                                    // The account is matched by rebuilding BrokerID-Account, the
                                    // mask format this sweep relies on.
                                    if (pos.BrokerID + "-" + pos.Account == accMask && !li.Contains(pos.Symbol))
                                    {
                                        pos.Qty = 0;
                                        pos.SumLongQty = 0;
                                        pos.SumShortQty = 0;
                                        Common.list_all_position.Remove(pos);
                                        SumChange = true;
                                        lock (dict_accountSymbol_FloatProfitByDate)
                                        {
                                            if (dict_accountSymbol_FloatProfitByDate.ContainsKey(pos.Account + pos.Symbol))
                                                dict_accountSymbol_FloatProfitByDate.Remove(pos.Account + pos.Symbol);
                                        }
                                        lock (dict_accountSymbol_FloatProfitByTrade)
                                        {
                                            if (dict_accountSymbol_FloatProfitByTrade.ContainsKey(pos.Account + pos.Symbol))
                                                dict_accountSymbol_FloatProfitByTrade.Remove(pos.Account + pos.Symbol);
                                        }
                                    }
                                }

                                // At most one sum-change message per mask, however many rows
                                // changed.
                                if (SumChange)
                                    Func.SendMessage(this, MessageType.Global, null, "OrderManager_PositionDataSumChange");

                                try
                                {
                                    // Rows of this account whose symbol is not in li are zeroed at
                                    // once; their removal from positionDatas is posted to the
                                    // control's Dispatcher.
                                    foreach (PositionData pd in Common.positionDatas.ToList())
                                    {
                                        // The combination rows (list_all_position2) come with account data 6, not in this reply: they stay.
                                        if (pd.BrokerID + "-" + pd.Account == accMask && !li.Contains(pd.Symbol) && !Common.list_all_position2.Contains(pd))
                                        {
                                            pd.Qty = 0;
                                            pd.SumLongQty = 0;
                                            pd.SumShortQty = 0;
                                            // The lock is held only while posting. Remove runs
                                            // later on the dispatcher thread, so the row can still
                                            // be in positionDatas when the refresh messages below
                                            // go out.
                                            lock (Common.positionDatas)
                                            {                                          
                                                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                     new ThreadStart(() =>
                                                     {
                                                         try
                                                         {
                                                             // The callback runs outside this method's try
                                                             // blocks, so it logs its own failures.
                                                             Common.positionDatas.Remove(pd);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                         }
                                                     })
                                                  );
                                                
                                                                                              
                                            }
                                            // Each removed row flagged IsFilter sends its own
                                            // filter message.
                                            if (pd.IsFilter)
                                                Func.SendMessage(this, MessageType.Global, null, "OrderManager_FilterPositionSymbol");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }


                                // Update and refresh messages go out for every mask that gets this
                                // far, followed by one refresh per non-empty group ID in
                                // Common.dict_groupID_showAcc.
                                Func.SendMessage(this, MessageType.Global, "", "OrderManager_UpdatePosition");
                                Func.SendMessage(this, MessageType.Global, null, "OrderManager_RefreshPositionData");
                                foreach (var item in Common.dict_groupID_showAcc.Keys)
                                {
                                    if (item != "")
                                    {
                                        Func.SendMessage(this, MessageType.Global, item, "OrderManager_RefreshPositionData");
                                    }
                                }

                                // The mask leaves the loading list once processed, and
                                // PositionReloadOK is sent when none remain. A mask whose rows
                                // threw never reaches this point and stays listed.
                                if (iCount >= 0)
                                {
                                    if (list_showLoading_position.Contains(accMask))
                                    {
                                        list_showLoading_position.Remove(accMask);
                                        Func.SystemLogger(LogStatus.Debug, this, "list_showLoading_position remove acc=" + accMask);
                                    }

                                    if (list_showLoading_position.Count == 0)
                                        Func.SendMessage(this, MessageType.Global, null, "OrderManager_PositionReloadOK");
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // An exception after the row loop is logged, and the outer while
                                // goes on with the next mask.
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside the per-mask handlers, such as in the queue
                // calls or inside a catch block; the method then ends, and any masks still queued
                // wait for a later call.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
