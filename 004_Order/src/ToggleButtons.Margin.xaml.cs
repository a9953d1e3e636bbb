/*
 * Reads one batch of margin records for an account mask from the trading API and merges them into
 * the shared margin store that other views read. All records are first pulled into a local list,
 * so the method knows whether the batch holds the base currency before it decides which new
 * records join Common.marginData. Each record is then matched to a MarginData by a
 * BrokerID-Account-CurrencyToClient-CurrencyToSystem-OB key. A missing one is created with
 * long.MinValue placeholders, and the match is filled with values scaled down by 1,000,000. Change
 * flags gathered across the batch trigger equity recalculation and a host broadcast, and itemCount
 * drives the loading list that tells the host when every pending account has answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using I4Framework;
namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// itemCount is the number of records reported for AccMask. A count of zero or more is
        /// treated as a reply and -200 as a timeout. Any other negative value fetches nothing and
        /// leaves the loading list untouched. dataType and each index are passed to
        /// TradeAPI.GetAccountData together with a fresh ADIMargin per index.
        /// </summary>
        private void QueryMargin(int dataType, string AccMask, int itemCount)
        {
            // The outer catch only logs. A failure before the inner block, such as in the fetch
            // loop, abandons the whole batch and leaves the loading list unchanged for this
            // account.
            try
            {
                // Gets one "|ExcessEquity,DynamicEquity" segment per fetched record in fetch
                // order. With two records it reads like "|100,200|300,400".
                string strLog = "";

                // Common.dict_log_string_lock_queryMargin guards the shared log dictionary, and
                // this account's entry is cleared at the start of every query.
                lock (Common.dict_log_string_lock_queryMargin)
                {
                    Common.dict_queryMargin_log_string[AccMask] = "";
                    Common.dict_queryMargin_log_string.TryAdd(AccMask, "0");
                }
                // The instance dictionary has its own lock and is reset the same way; later it
                // receives this batch's full log text.
                lock (dict_rt_margin_log_string_lock_queryMargin)
                {
                    dict_rt_margin_log_string[AccMask] = "";
                    dict_rt_margin_log_string.TryAdd(AccMask, "0");
                }

                // Records are collected first and processed afterwards, so FindBaseCurrency
                // reflects the whole batch before any new MarginData is added to
                // Common.marginData.
                List<TCTradeWrapperAPILib.ADIMargin> tempList = new List<TCTradeWrapperAPILib.ADIMargin>();

                // Set when any fetched record's CurrencyToClient equals Common.BaseCurrencyString,
                // including records later dropped for an empty Account.
                bool FindBaseCurrency = false;

                for (int i = 0; i < itemCount; i++)
                {
                    TCTradeWrapperAPILib.ADIMargin margin = new TCTradeWrapperAPILib.ADIMargin();

                    // The record's fields are read back from margin, the object passed in, after
                    // this call.
                    TradeAPI.GetAccountData(dataType, i, AccMask, margin);

                    // ExcessEquity goes in as its unscaled number and DynamicEquity as the raw
                    // item text.
                    strLog += "|" + margin.ExcessEquity.ToString() + "," + margin.GetItemData("DynamicEquity");
                    string bcToClient = margin.CurrencyToClient;
                    string bcToSystem = margin.CurrencyToSystem;
                    // Only CurrencyToClient is compared here; CurrencyToSystem plays no part in
                    // the base currency check.
                    if (bcToClient == Common.BaseCurrencyString)
                        FindBaseCurrency = true;
                    // A record with an empty Account is not processed further, but it still
                    // contributed to the log text and the base currency check.
                    if (margin.Account != "")
                        tempList.Add(margin);
                }

                // Stores this batch's log text for AccMask. With no records strLog stays empty,
                // and the entry keeps the empty value set at the start.
                if (!dict_rt_margin_log_string.ContainsKey(AccMask) || dict_rt_margin_log_string[AccMask] != strLog)
                    dict_rt_margin_log_string[AccMask] = strLog;

                try
                {

                    // Raised when a previously populated profit, commission or equity field
                    // changes in any record of the batch. It leads to one
                    // OrderManager_MarginDataSumChange broadcast after the loop, not one per
                    // record.
                    bool is_changeComm = false;
                    // Raised when a stored Dynamic_Query differs from the incoming TotalEquity.
                    // After the loop it runs the market value, net value and leverage
                    // recalculations once.
                    bool is_changeEquit = false;

                    // Each record has its own try/catch. A failure on one is logged and the loop
                    // moves on, without undoing fields already written to that record.
                    foreach (TCTradeWrapperAPILib.ADIMargin data in tempList.ToList())
                    {
                        try
                        {
                            MarginData info = null;

                            // The lookup key joins BrokerID, Account, CurrencyToClient,
                            // CurrencyToSystem and the OB item with dashes. For example, B1, A1,
                            // USD, USD and 0 give "B1-A1-USD-USD-0". The same key is used when a
                            // new record is stored below.
                            if (Common.dict_marginData.ContainsKey(data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient + "-" + data.CurrencyToSystem + "-" + data.GetItemData("OB")))
                                info = Common.dict_marginData[data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient + "-" + data.CurrencyToSystem + "-" + data.GetItemData("OB")];

                            {
                                //切換OrderBox的過程中，若為新帳號，需要以一組默認值來建立新帳號
                                if (info == null)
                                {
                                    // Fallback linear search of Common.marginData on the same five
                                    // fields. A match found here is used as is and is not put into
                                    // Common.dict_marginData, so later queries for it search the
                                    // list again.
                                    foreach (var existing in Common.marginData)
                                    {
                                        if (existing.BrokerID == data.BrokerID && existing.Account == data.Account && existing.CurrencyToClient == data.CurrencyToClient && existing.CurrencyToSystem == data.CurrencyToSystem && existing.OB == data.GetItemData("OB"))
                                        {
                                            info = existing;
                                            break;
                                        }
                                    }
                                }

                                if (info == null)
                                {
                                    // A new record starts with long.MinValue in every numeric slot
                                    // and "-" as text, the no-value marker used throughout this
                                    // method. Fields the batch does not supply still read as
                                    // empty, and the change checks below skip them.
                                    info = new MarginData(data.AccountName, data.LoginID, data.BrokerID, data.Account, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue,
                                                            long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, long.MinValue, "-", long.MinValue, long.MinValue);
                                    info.CurrencyToClient = data.CurrencyToClient;
                                    // The new record joins the shared list only if the batch has
                                    // no base currency record at all, or if this record is itself
                                    // in the base currency. In a batch with a base currency record
                                    // and one in another currency, the other currency's new record
                                    // is kept in the dictionary only.
                                    try
                                    {
                                        //註1：目前美元系統已掛白名單，因此事實上不可能Contain BaseCurrency，但就技術性而言，仍需檢查。
                                        //註2：X_Demo帳戶，有時會沒有回UBalance，但OrderBox在query前已組出了現金帳戶，所以需要做此檢查。
                                        if (!FindBaseCurrency || info.CurrencyToClient == Common.BaseCurrencyString)
                                            Common.marginData.Add(info);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure while adding to the list is logged, and the
                                        // record is still stored in the dictionary on the next
                                        // line.
                                        Func.SystemLogger(I4Framework.Define.LogStatus.Msg, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    // The record is stored under the full key whether or not it
                                    // joined the list, so the next query finds it directly.
                                    Common.dict_marginData[data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient + "-" + data.CurrencyToSystem + "-" + data.GetItemData("OB")] = info;
                                }

                                // Raw amounts arrive as whole numbers in millionths, and each is
                                // divided by 1000000m further down, so 12345678 becomes 12.345678.
                                // long.MinValue marks a missing value and is carried through
                                // unscaled.
                                long temp_BeginningBalance = data.BeginningBalance;
                                long temp_PreCredit = data.PreCredit;
                                long temp_PreMortgage = data.PreMortgage;
                                long temp_Mortgage = data.Mortgage;
                                long temp_Deposit = data.Deposit;
                                long temp_Withdraw = data.Withdraw;
                                long temp_EndingBalance = data.EndingBalance;
                                long temp_GrossPL = data.GrossPL;

                                long temp_GrossOptionPL = 0;
                                // long.TryParse sets the result to 0 when the text is empty or not
                                // a number. A missing GrossOptionPL therefore becomes 0 rather
                                // than long.MinValue and is stored as 0.
                                long.TryParse(data.GetItemData("GrossOptionPL"), out temp_GrossOptionPL);

                                long temp_Commissions = data.Commissions;
                                long temp_CurrMargin = data.CurrMargin;
                                long temp_FrozenMargin = data.FrozenMargin;
                                long temp_FrozenCommission = data.FrozenCommission;
                                long temp_OptionPremium = data.OptionPremium;
                                long temp_FrozenCash = data.FrozenCash;
                                long temp_Credit = data.Credit;
                                long temp_ExcessEquity = data.ExcessEquity;
                                long temp_ReserveBalance = data.ReserveBalance;
                                long temp_WithdrawQuota = data.WithdrawQuota;
                                long temp_PreMargin = data.PreMargin;
                                long temp_CashIn = data.CashIn;
                                long temp_DeliveryMargin = data.DeliveryMargin;
                                string temp_dynamic = data.GetItemData("");
                                long temp_TotalEquity = data.TotalEquity;
                                // These fund mortgage and special product amounts default to 0 and
                                // get no long.MinValue check when assigned, so a missing or
                                // unparseable item ends up as 0.
                                long Temp_PreFundMortgageIn = 0L;
                                long Temp_PreFundMortgageOut = 0L;
                                long Temp_FundMortgageIn = 0L;
                                long Temp_FundMortgageOut = 0L;
                                long temp_FundMortgageAvailable = 0L;
                                long temp_MortgageableFund = 0L;
                                long temp_SpecProductMargin = 0L;
                                long temp_SpecProductFrozenMargin = 0L;
                                long temp_SpecProductCommission = 0L;
                                long temp_SpecProductFrozenCommission = 0L;
                                long temp_SpecProductPositionProfit = 0L;
                                long temp_SpecProductCloseProfit = 0L;
                                long temp_SpecProductPositionProfitByAlg = 0L;
                                long temp_SpecProductExchangeMargin = 0L;

                                long.TryParse(data.GetItemData("PreFundMortgageIn"), out Temp_PreFundMortgageIn);
                                long.TryParse(data.GetItemData("PreFundMortgageOut"), out Temp_PreFundMortgageOut);
                                long.TryParse(data.GetItemData("FundMortgageIn"), out Temp_FundMortgageIn);
                                long.TryParse(data.GetItemData("FundMortgageOut"), out Temp_FundMortgageOut);
                                long.TryParse(data.GetItemData("FundMortgageAvailable"), out temp_FundMortgageAvailable);
                                long.TryParse(data.GetItemData("MortgageableFund"), out temp_MortgageableFund);
                                long.TryParse(data.GetItemData("SpecProductMargin"), out temp_SpecProductMargin);
                                long.TryParse(data.GetItemData("SpecProductFrozenMargin"), out temp_SpecProductFrozenMargin);
                                long.TryParse(data.GetItemData("SpecProductCommission"), out temp_SpecProductCommission);
                                long.TryParse(data.GetItemData("SpecProductFrozenCommission"), out temp_SpecProductFrozenCommission);
                                long.TryParse(data.GetItemData("SpecProductPositionProfit"), out temp_SpecProductPositionProfit);
                                long.TryParse(data.GetItemData("SpecProductCloseProfit"), out temp_SpecProductCloseProfit);
                                long.TryParse(data.GetItemData("SpecProductPositionProfitByAlg"), out temp_SpecProductPositionProfitByAlg);
                                long.TryParse(data.GetItemData("SpecProductExchangeMargin"), out temp_SpecProductExchangeMargin);
                                // Pattern for each text item below: start from long.MinValue, skip
                                // parsing when the item is empty or is exactly the text of
                                // long.MinValue, and otherwise parse it. The starting value
                                // survives only when parsing is skipped. decimal.TryParse writes 0
                                // on failure, so unparseable text is later applied as 0.
                                decimal tempFloatProfitByTrade = long.MinValue;
                                string temp_string = data.GetItemData("FloatProfitByTrade");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempFloatProfitByTrade);

                                decimal tempFloatProfitByDate = long.MinValue;
                                temp_string = data.GetItemData("FloatProfitByDate");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempFloatProfitByDate);

                                // OpenTradeEquity comes from the same FloatProfitByTrade item as
                                // tempFloatProfitByTrade, parsed again into its own variable.
                                decimal tempFloatProfit = long.MinValue;
                                temp_string = data.GetItemData("FloatProfitByTrade");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempFloatProfit);



                                decimal tempRefRisk = long.MinValue;
                                temp_string = data.GetItemData("ReferenceRiskRate");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempRefRisk);

                                decimal tempExcessEquity = long.MinValue;
                                temp_string = data.GetItemData("TryExcessEquity");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempExcessEquity);

                                // DynamicEquity is fetched again from the record for parsing
                                // instead of using temp_string; both hold the same item text.
                                decimal tempDynamic = long.MinValue;
                                temp_string = data.GetItemData("DynamicEquity");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(data.GetItemData("DynamicEquity"), out tempDynamic);

                                // MarketPremium fills NetLiquidityValue, and FutureProfitByDay
                                // below fills OTEnPL. The item names differ from the fields they
                                // set.
                                decimal tempNetLiquidityValue = long.MinValue;
                                temp_string = data.GetItemData("MarketPremium");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(data.GetItemData("MarketPremium"), out tempNetLiquidityValue);
                                decimal tempOTEnPL = long.MinValue;
                                temp_string = data.GetItemData("FutureProfitByDay");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempOTEnPL);

                                // OptionPremiumCoin and StockReferenceMarket below fill MVO and
                                // MVS on the record.
                                decimal tempMVO = long.MinValue;
                                temp_string = data.GetItemData("OptionPremiumCoin");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempMVO);
                                decimal tempMVS = long.MinValue;
                                temp_string = data.GetItemData("StockReferenceMarket");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempMVS);
                                decimal tempGrossAssetValue = long.MinValue;
                                temp_string = data.GetItemData("GrossAssetValue");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempGrossAssetValue);
                                decimal tempBondNetMarketValue = long.MinValue;
                                temp_string = data.GetItemData("BondNetMarketValue");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempBondNetMarketValue);
                                // The SH and SZ purchase limit totals and remainders are parsed
                                // the same way and applied only when present.
                                decimal tempSHPurchaseLimitAmt = long.MinValue;
                                temp_string = data.GetItemData("SHPurchaseLimitAmt");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempSHPurchaseLimitAmt);
                                decimal tempSHPurchaseLimitAmtRest = long.MinValue;
                                temp_string = data.GetItemData("SHPurchaseLimitAmtRest");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempSHPurchaseLimitAmtRest);
                                decimal tempSZPurchaseLimitAmt = long.MinValue;
                                temp_string = data.GetItemData("SZPurchaseLimitAmt");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempSZPurchaseLimitAmt);
                                decimal tempSZPurchaseLimitAmtRest = long.MinValue;
                                temp_string = data.GetItemData("SZPurchaseLimitAmtRest");
                                if (temp_string != "")
                                    if (temp_string != long.MinValue.ToString())
                                        decimal.TryParse(temp_string, out tempSZPurchaseLimitAmtRest);

                                //確認 query的手續費API是否已有資料，防止資料清0
                                if (info.Commission != long.MinValue && info.Commission != temp_Commissions / 1000000m)
                                    is_changeComm = true;

                                // Each check compares the stored value from the previous query
                                // with the incoming value, scaled the way it will be stored. This
                                // must run before the assignments below overwrite info. A field
                                // still at long.MinValue, as on a newly created record, never
                                // counts as a change, so a first fill raises no broadcast.
                                if (info.GrossPL != long.MinValue && info.GrossPL != temp_GrossPL / 1000000m)
                                    is_changeComm = true;


                                if (info.FloatProfitByTrade != long.MinValue && info.FloatProfitByTrade != tempFloatProfitByTrade / 1000000m)
                                    is_changeComm = true;

                                if (info.FloatProfitByDate != long.MinValue && info.FloatProfitByDate != tempFloatProfitByDate / 1000000m)
                                    is_changeComm = true;

                                if (info.OTEnPL != long.MinValue && info.OTEnPL != tempOTEnPL / 1000000m)
                                    is_changeComm = true;

                                if (info.NetLiquidityValue != long.MinValue && info.NetLiquidityValue != tempNetLiquidityValue / 1000000m)
                                    is_changeComm = true;

                                if (info.Dynamic != long.MinValue && info.Dynamic != tempDynamic / 1000000m)
                                    is_changeComm = true;

                                // This check feeds is_changeEquit instead. It compares
                                // Dynamic_Query with the scaled TotalEquity that is stored into it
                                // a few lines down.
                                if (info.Dynamic_Query != (temp_TotalEquity / 1000000m) && info.Dynamic_Query != long.MinValue)
                                    is_changeEquit = true;

                                //update currency from query
                                string temp_ccny2Clt = data.CurrencyToClient;
                                string temp_ccny2Sys = data.CurrencyToSystem;
                                info.CurrencyToClient = temp_ccny2Clt;
                                info.CurrencyToSystem = temp_ccny2Sys;

                                // These fields are always overwritten. A present value is scaled,
                                // and a missing one resets the field to long.MinValue, so a value
                                // the server stops sending is cleared rather than kept.
                                info.BeginningBalance = (temp_BeginningBalance == long.MinValue ? long.MinValue : temp_BeginningBalance / 1000000m);
                                info.PreCredit = (temp_PreCredit == long.MinValue ? long.MinValue : temp_PreCredit / 1000000m);
                                info.PreMortgage = (temp_PreMortgage == long.MinValue ? long.MinValue : temp_PreMortgage / 1000000m);
                                info.Mortgage = (temp_Mortgage == long.MinValue ? long.MinValue : temp_Mortgage / 1000000m);
                                info.Deposit = (temp_Deposit == long.MinValue ? long.MinValue : temp_Deposit / 1000000m);
                                info.Withdraw = (temp_Withdraw == long.MinValue ? long.MinValue : temp_Withdraw / 1000000m);
                                info.EndingBalance = (temp_EndingBalance == long.MinValue ? long.MinValue : temp_EndingBalance / 1000000m);
                                info.GrossPL = (temp_GrossPL == long.MinValue ? long.MinValue : temp_GrossPL / 1000000m);
                                info.GrossOptionPL = (temp_GrossOptionPL == long.MinValue ? long.MinValue : temp_GrossOptionPL / 1000000m);
                                info.Commission = (temp_Commissions == long.MinValue ? long.MinValue : temp_Commissions / 1000000m);
                                info.CurrMargin = (temp_CurrMargin == long.MinValue ? long.MinValue : temp_CurrMargin / 1000000m);
                                info.FrozenMargin = (temp_FrozenMargin == long.MinValue ? long.MinValue : temp_FrozenMargin / 1000000m);
                                info.FrozenCommission = (temp_FrozenCommission == long.MinValue ? long.MinValue : temp_FrozenCommission / 1000000m);
                                info.OptionPremium = (temp_OptionPremium == long.MinValue ? long.MinValue : temp_OptionPremium / 1000000m);
                                info.FrozenCash = (temp_FrozenCash == long.MinValue ? long.MinValue : temp_FrozenCash / 1000000m);
                                info.Credit = (temp_Credit == long.MinValue ? long.MinValue : temp_Credit / 1000000m);
                                info.ReserveBalance = (temp_ReserveBalance == long.MinValue ? long.MinValue : temp_ReserveBalance / 1000000m);
                                info.WithdrawQuota = (temp_WithdrawQuota == long.MinValue ? long.MinValue : temp_WithdrawQuota / 1000000m);
                                info.PreMargin = (temp_PreMargin == long.MinValue ? long.MinValue : temp_PreMargin / 1000000m);
                                info.CashIn = (temp_CashIn == long.MinValue ? long.MinValue : temp_CashIn / 1000000m);
                                info.DeliveryMargin = (temp_DeliveryMargin == long.MinValue ? long.MinValue : temp_DeliveryMargin / 1000000m);
                                // ExcessEquity_Query and Dynamic_Query keep the query's own
                                // ExcessEquity and TotalEquity. They are separate from
                                // ExcessEquity and Dynamic, which are filled from text items
                                // below.
                                info.ExcessEquity_Query = (temp_ExcessEquity == long.MinValue ? long.MinValue : temp_ExcessEquity / 1000000m);
                                info.Dynamic_Query = (temp_TotalEquity == long.MinValue ? long.MinValue : temp_TotalEquity / 1000000m);
                                info.PreFundMortgageIn = (Temp_PreFundMortgageIn / 1000000m);
                                info.PreFundMortgageOut = (Temp_PreFundMortgageOut / 1000000m);
                                info.FundMortgageIn = (Temp_FundMortgageIn / 1000000m);
                                info.FundMortgageOut = (Temp_FundMortgageOut / 1000000m);
                                info.FundMortgageAvailable = (temp_FundMortgageAvailable / 1000000m);
                                info.MortgageableFund = (temp_MortgageableFund / 1000000m);
                                info.SpecProductMargin = (temp_SpecProductMargin / 1000000m);
                                info.SpecProductFrozenMargin = (temp_SpecProductFrozenMargin / 1000000m);
                                info.SpecProductCommission = (temp_SpecProductCommission / 1000000m);
                                info.SpecProductFrozenCommission = (temp_SpecProductFrozenCommission / 1000000m);
                                info.SpecProductPositionProfit = (temp_SpecProductPositionProfit / 1000000m);
                                info.SpecProductCloseProfit = (temp_SpecProductCloseProfit / 1000000m);
                                info.SpecProductPositionProfitByAlg = (temp_SpecProductPositionProfitByAlg / 1000000m);
                                info.SpecProductExchangeMargin = (temp_SpecProductExchangeMargin / 1000000m);

                                // From here each field is written only when its item was present.
                                // A missing item leaves the previous query's value, or the
                                // construction placeholder, in place.
                                if (tempFloatProfitByTrade != long.MinValue)
                                    info.FloatProfitByTrade = (tempFloatProfitByTrade / 1000000m);

                                if (tempFloatProfitByDate != long.MinValue)
                                    info.FloatProfitByDate = (tempFloatProfitByDate / 1000000m);

                                if (tempFloatProfit != long.MinValue)
                                    info.OpenTradeEquity = ((tempFloatProfit) / 1000000m);


                                if (tempRefRisk != long.MinValue)
                                    info.RefRisk = ((tempRefRisk) / 1000000m);



                                if (tempOTEnPL != long.MinValue)
                                    info.OTEnPL = ((tempOTEnPL) / 1000000m);

                                // ExcessEquity comes from the TryExcessEquity item, and
                                // MsgExcessEquity may overwrite it again in the
                                // OrderManager_Jalrelor branch.
                                if (tempExcessEquity != long.MinValue)
                                    info.ExcessEquity = ((tempExcessEquity) / 1000000m);

                                if (tempDynamic != long.MinValue)
                                    info.Dynamic = ((tempDynamic) / 1000000m);

                                if (tempNetLiquidityValue != long.MinValue)
                                    info.NetLiquidityValue = ((tempNetLiquidityValue) / 1000000m);

                                if (tempMVO != long.MinValue)
                                    info.MVO = ((tempMVO) / 1000000m);

                                if (tempMVS != long.MinValue)
                                    info.MVS = ((tempMVS) / 1000000m);

                                if (tempBondNetMarketValue != long.MinValue)
                                    info.BondNetMarketValue = ((tempBondNetMarketValue) / 1000000m);

                                if (tempGrossAssetValue != long.MinValue)
                                    info.GrossAssetValue = ((tempGrossAssetValue) / 1000000m);

                                if (tempSHPurchaseLimitAmt != long.MinValue)
                                    info.SHPurchaseLimitAmt = ((tempSHPurchaseLimitAmt) / 1000000m);

                                if (tempSHPurchaseLimitAmtRest != long.MinValue)
                                    info.SHPurchaseLimitAmtRest = ((tempSHPurchaseLimitAmtRest) / 1000000m);

                                if (tempSZPurchaseLimitAmt != long.MinValue)
                                    info.SZPurchaseLimitAmt = ((tempSZPurchaseLimitAmt) / 1000000m);

                                if (tempSZPurchaseLimitAmtRest != long.MinValue)
                                    info.SZPurchaseLimitAmtRest = ((tempSZPurchaseLimitAmtRest) / 1000000m);

                                // Only when OrderManager_Jalrelor is "1" are the extra fields
                                // below filled. Otherwise they keep their construction defaults or
                                // earlier values.
                                if (OrderManager_Jalrelor == "1")
                                {
                                    // NetPL and the other typed amounts in this branch follow the
                                    // same scale-or-placeholder rule as the always-overwritten
                                    // fields above.
                                    decimal temp_netPL = data.NetPL;
                                    info.NetPL = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    decimal temp_fee = data.ExchangeClearinigFee;
                                    info.ExchangeClearinigFee = (temp_fee == long.MinValue ? long.MinValue : temp_fee / 1000000m);


                                    string tempTime;
                                    //解析HHmmss轉換成HH:mm:ss
                                    try
                                    {
                                        // TransactTime holds HHmmss as a number. For 93005:
                                        // 93005/10000%100 = 9, 93005/100%100 = 30 and 93005%100 =
                                        // 5, formatted as "09:30:05". The final %100 drops any
                                        // digits above the hours.
                                        tempTime = string.Format("{0:00}:{1:00}:{2:00}",
                                           data.TransactTime / 10000 % 100,
                                           data.TransactTime / 100 % 100,
                                               data.TransactTime % 100);
                                    }
                                    catch (Exception ex)
                                    {
                                        // On a formatting failure the time is shown as empty text.
                                        tempTime = "";
                                    }

                                    info.TransactTime = tempTime;
                                    // LoginID and UserName are refreshed on every query in this
                                    // branch, so a reused record shows the latest values.
                                    info.LoginID = data.LoginID;
                                    info.UserName = data.UserName;

                                    long tempTransactDate = data.TransactDate;
                                    // TransactDate is shown as its plain number, or "-" when
                                    // missing.
                                    info.TransactDate = tempTransactDate == long.MinValue ? "-" : tempTransactDate.ToString();

                                    temp_netPL = data.CashActivity;
                                    info.CashActivity = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.OptionNetMarketValue;
                                    info.OptionNetMarketValue = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.InitialMarginRequirement;
                                    info.InitialMarginRequirement = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.PreDeposit;
                                    info.PreDeposit = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.ExchangeMargin;
                                    info.ExchangeMargin = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.ExerciseIncome;
                                    info.ExerciseIncome = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.MarginDeficit;
                                    info.MarginDeficit = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.BrokerageFee;
                                    info.BrokerageFee = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.AccountValueAtMarket;
                                    info.AccountValueAtMarket = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.ExchangeDeliveryMargin;
                                    info.ExchangeDeliveryMargin = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.CurrencyConversionRate;
                                    // CurrencyConversionRate is kept as unscaled text, not divided
                                    // by 1,000,000, with "-" for missing.
                                    info.CurrencyConversionRate = (temp_netPL == long.MinValue ? "-" : temp_netPL.ToString());

                                    temp_netPL = data.IncomeBalance;
                                    info.IncomeBalance = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.Interest;
                                    info.Interest = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.InterestBase;
                                    info.InterestBase = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    temp_netPL = data.ConvertedAccountValueAtMkt;
                                    info.ConvertedAccountValueAtMkt = (temp_netPL == long.MinValue ? long.MinValue : temp_netPL / 1000000m);

                                    //以下是來自於FIX電文後段的新資料需求。
                                    decimal temp_option_float = 0;
                                    // These items default to 0 and are not checked for empty text
                                    // first. decimal.TryParse gives 0 when an item is absent, so
                                    // only the exact long.MinValue text yields the placeholder.
                                    decimal.TryParse(data.GetItemData("UPLForOptions"), out temp_option_float);
                                    info.UPLForOptions = (temp_option_float == long.MinValue ? long.MinValue : temp_option_float / 1000000m);

                                    decimal temp_option_long = 0;
                                    decimal.TryParse(data.GetItemData("LongOptionNetMarketValue"), out temp_option_long);
                                    info.LongOptionNetMarketValue = (temp_option_long == long.MinValue ? long.MinValue : temp_option_long / 1000000m);

                                    decimal temp_option_short = 0;
                                    decimal.TryParse(data.GetItemData("ShortOptionNetMarketValue"), out temp_option_short);
                                    info.ShortOptionNetMarketValue = (temp_option_short == long.MinValue ? long.MinValue : temp_option_short / 1000000m);

                                    decimal temp_mk_exess = 0;
                                    decimal.TryParse(data.GetItemData("MarginExcess"), out temp_mk_exess);
                                    info.MarginExcess = (temp_mk_exess == long.MinValue ? long.MinValue : temp_mk_exess / 1000000m);

                                    decimal temp_adj_eqt = 0;
                                    decimal.TryParse(data.GetItemData("AdjustedEquity"), out temp_adj_eqt);
                                    info.AdjustedEquity = (temp_adj_eqt == long.MinValue ? long.MinValue : temp_adj_eqt / 1000000m);

                                    decimal temp_ex_rate = 0;
                                    decimal.TryParse(data.GetItemData("ExchangeRate"), out temp_ex_rate);
                                    // ExchangeRate, like OB below, is stored as unscaled text.
                                    info.ExchangeRate = (temp_ex_rate == long.MinValue ? "-" : temp_ex_rate.ToString());

                                    decimal temp_daytrademargin = 0;
                                    // The item name starts with an underscore, unlike the
                                    // DayTradeMargin field it fills.
                                    decimal.TryParse(data.GetItemData("_DayTradeMargin"), out temp_daytrademargin);
                                    info.DayTradeMargin = (temp_daytrademargin == long.MinValue ? long.MinValue : temp_daytrademargin / 1000000m);

                                    decimal temp_eftxmargin = 0;
                                    decimal.TryParse(data.GetItemData("EFTXMargin"), out temp_eftxmargin);
                                    info.EFTXMargin = (temp_eftxmargin == long.MinValue ? long.MinValue : temp_eftxmargin / 1000000m);

                                    decimal temp_withholdpremium = 0;
                                    decimal.TryParse(data.GetItemData("WithholdPremiun"), out temp_withholdpremium);
                                    info.WithholdPremiun = (temp_withholdpremium == long.MinValue ? long.MinValue : temp_withholdpremium / 1000000m);

                                    decimal temp_QueryOB = 0;
                                    decimal.TryParse(data.GetItemData("OB"), out temp_QueryOB);
                                    // OB is stored as the text of the parsed number, so absent or
                                    // non-numeric OB text becomes "0".
                                    info.OB = (temp_QueryOB == long.MinValue ? "-" : temp_QueryOB.ToString());

                                    decimal temp_pre_eqt = 0;
                                    decimal.TryParse(data.GetItemData("PreTotalEquity"), out temp_pre_eqt);
                                    info.PreTotalEquity = temp_pre_eqt == long.MinValue ? long.MinValue : temp_pre_eqt / 1000000m;

                                    decimal temp_ToatlRiskInterests_Night = 0;
                                    decimal.TryParse(data.GetItemData("ToatlRiskInterests_Night"), out temp_ToatlRiskInterests_Night);
                                    info.ToatlRiskInterests_Night = temp_ToatlRiskInterests_Night == long.MinValue ? long.MinValue : temp_ToatlRiskInterests_Night / 1000000m;

                                    decimal temp_OpenFutureEquity_Night = 0;
                                    decimal.TryParse(data.GetItemData("OpenFutureEquity_Night"), out temp_OpenFutureEquity_Night);
                                    info.OpenFutureEquity_Night = temp_OpenFutureEquity_Night == long.MinValue ? long.MinValue : temp_OpenFutureEquity_Night / 1000000m;

                                    decimal temp_RiskInterests_Night = 0;
                                    decimal.TryParse(data.GetItemData("RiskInterests_Night"), out temp_RiskInterests_Night);
                                    info.RiskInterests_Night = temp_RiskInterests_Night == long.MinValue ? long.MinValue : temp_RiskInterests_Night / 1000000m;

                                    // GrossPL is written again with the same value as earlier, and
                                    // the raw unscaled number is logged each time this branch
                                    // runs.
                                    info.GrossPL = (temp_GrossPL == long.MinValue ? long.MinValue : temp_GrossPL / 1000000m);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Msg, this, "[OrderManager_Jalrelor] GrossPL=" + temp_GrossPL.ToString());

                                    #region // ==== OMS Adjust Equity (Begin) ====

                                    // The Msg items come last in this branch so that they replace
                                    // the ExcessEquity, MarginExcess and FloatProfitByTrade values
                                    // set earlier in the method. Each applies only when its item
                                    // is non-empty and not the long.MinValue text.
                                    decimal _Equity = 0;
                                    if (data.GetItemData("MsgEquity") != "" && data.GetItemData("MsgEquity") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MsgEquity"), out _Equity);
                                        info.Equity = _Equity / 1000000m;
                                    }
                                    // If the text is present but does not parse, TryParse leaves
                                    // 0, and the field is set to 0.
                                    decimal _ExcessEquity = 0;
                                    if (data.GetItemData("MsgExcessEquity") != "" && data.GetItemData("MsgExcessEquity") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MsgExcessEquity"), out _ExcessEquity);
                                        info.ExcessEquity = _ExcessEquity / 1000000m;
                                    }
                                    decimal _MarginExcess = 0;
                                    // MaintenanceMarginRequirement overwrites MarginExcess,
                                    // replacing the value parsed from the MarginExcess item above.
                                    if (data.GetItemData("MaintenanceMarginRequirement") != "" && data.GetItemData("MaintenanceMarginRequirement") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MaintenanceMarginRequirement"), out _MarginExcess);
                                        info.MarginExcess = _MarginExcess / 1000000m;
                                    }
                                    decimal _SumEquity = 0;
                                    if (data.GetItemData("MsgTotalEquity") != "" && data.GetItemData("MsgTotalEquity") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MsgTotalEquity"), out _SumEquity);
                                        info.SumEquity = _SumEquity / 1000000m;
                                    }
                                    // Risk is stored as the text of the scaled number; 1500000
                                    // gives "1.5".
                                    decimal _Risk = 0;
                                    if (data.GetItemData("MsgMarginLevel") != "" && data.GetItemData("MsgMarginLevel") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MsgMarginLevel"), out _Risk);
                                        info.Risk = (_Risk / 1000000m).ToString();
                                    }
                                    decimal _FloatProfitByTrade = 0;
                                    if (data.GetItemData("MsgOpenTradeEquity") != "" && data.GetItemData("MsgOpenTradeEquity") != long.MinValue.ToString())
                                    {
                                        decimal.TryParse(data.GetItemData("MsgOpenTradeEquity"), out _FloatProfitByTrade);
                                        info.FloatProfitByTrade = _FloatProfitByTrade / 1000000m;
                                    }
                                    #endregion // ==== OMS Adjust Equity (End) ====
                                }
                            }

                            // 取得 Common.m_dict_AccMVO 帳戶市值資訊
                            decimal mvo = 0;
                            if (Common.m_dict_AccMVO.ContainsKey(info.BrokerID + "-" + info.Account + "-" + info.CurrencyToSystem))
                            {
                                mvo = Common.m_dict_AccMVO[info.BrokerID + "-" + info.Account + "-" + info.CurrencyToSystem];
                            }

                            decimal mvs = 0;
                            if (Common.m_dict_AccMVS.ContainsKey(info.BrokerID + "-" + info.Account + "-" + info.CurrencyToSystem))
                            {
                                mvs = Common.m_dict_AccMVS[info.BrokerID + "-" + info.Account + "-" + info.CurrencyToSystem];
                            }

                            // Sends one OrderManager_AccountMarginUpdate per processed record,
                            // carrying BrokerID-Account-CurrencyToClient such as "B1-A1-USD". The
                            // OB and CurrencyToSystem parts of the lookup key are not included.
                            if (itemCount >= 0)
                                Func.SendMessage(this, I4Framework.Define.MessageType.Host, data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient, "OrderManager_AccountMarginUpdate");
                        }
                        catch (Exception Exp)
                        {
                            // A failing record skips its update message, but any change flag it
                            // already raised stays set.
                            Func.SystemLogger(I4Framework.Define.LogStatus.Msg, this, Exp.Message + Environment.NewLine + Exp.StackTrace);
                        }
                    }
                    // The recalculations run once per batch, after every record is merged, so they
                    // see the new Dynamic_Query values.
                    if (is_changeEquit)
                    {
                        CalcSumMarketValue();
                        CalcNetMarketValue();
                        CalcPositionLeverageRatio();
                    }

                    //確認 query的手續費API是否已有資料，若是手續費有更動發出廣播
                    if (is_changeComm == true)
                    {
                        // Sent once with no payload, however many records changed.
                        Func.SendMessage(this, I4Framework.Define.MessageType.Host, null, "OrderManager_MarginDataSumChange");
                    }

                    // Any reply, even one with zero records, counts as an answer for AccMask and
                    // removes it from the loading list. With A and B pending, A's reply leaves B,
                    // and B's reply empties the list and sends OrderManager_MarginReloadOK.
                    if (itemCount >= 0)
                    {
                        if (list_showLoading_margin.Contains(AccMask))
                        {

                            list_showLoading_margin.Remove(AccMask);
                            Func.SystemLogger(I4Framework.Define.LogStatus.status, this, $"list_showLoading_margin remove acc={AccMask}");
                        }

                        // Checked after every reply, so the reload message is also sent when the
                        // list is already empty, even if AccMask was never in it.
                        if (list_showLoading_margin.Count == 0)
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.Host, null, "OrderManager_MarginReloadOK");
                        }
                    }
                    else if (itemCount == -200 && list_showLoading_margin.Contains(AccMask)) //超時時該帳號的清除ShowLoading、MsgBox Loading 若超時前有回傳資料就不會刪除
                    {
                        // On timeout the account is removed and a failure window is requested.
                        // Because of the Contains check, a timeout after the account has already
                        // replied changes nothing.
                        list_showLoading_margin.Remove(AccMask);
                        Func.SystemLogger(I4Framework.Define.LogStatus.status, this, $"list_showLoading_margin remove acc={AccMask}");
                        Func.SendMessage(this, I4Framework.Define.MessageType.Host, 4, "OrderManager_ShowQueryMarginFailMsgWindow");//timeout時 跳MsgBoxWindow提醒使用者發生timeout，之後該使用者可再執行view刷一次
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-record handler, such as in the
                    // recalculations. The loading list update after the failing step is then
                    // skipped for this call.
                    Func.SystemLogger(I4Framework.Define.LogStatus.Msg, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception Exp)
            {
                // Logs failures from the reset and fetch steps, after which nothing else in the
                // method runs.
                Func.SystemLogger(I4Framework.Define.LogStatus.Msg, this, Exp.Message + Environment.NewLine + Exp.StackTrace);
            }
        }
    }
}
