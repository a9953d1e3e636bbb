/*
 * Carries one margin snapshot for an account as the service sends it. QueryMargins reads a list of
 * these from each per-account reply and raises each one through OnMarginUpdate without reading any
 * field. Every property is a string, so amounts, rates, dates and times reach listeners exactly as
 * the sender formatted them, and they need parsing before any arithmetic. The class holds values
 * and does nothing else.
 */
namespace NorbeNor.Model
{
    /// <summary>
    /// 保證金
    /// </summary>
    public class Margin
    {
        /// <summary>
        /// QueryMargins never compares these identifying fields with the account map, so they reach
        /// listeners exactly as received.
        /// </summary>
        public string BrokerID { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerName { get; set; }
        /// <summary>
        /// A plain property bound to a JSON key named Account, unlike Account.AccountID, which gets
        /// that key through an attribute.
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// Date and time stay as two separate unparsed strings, so their format is whatever the
        /// sender uses.
        /// </summary>
        public string TransactDate { get; set; }
        public string TransactTime { get; set; }
        /// <summary>
        /// Because amounts are text, comparing them as strings misleads: ordinally "900" sorts
        /// after "1000", so convert to decimal before comparing or summing.
        /// </summary>
        public string BeginningBalance { get; set; }
        public string Commissions { get; set; }
        public string FrozenCommission { get; set; }
        public string ExchangeClearinigFee { get; set; }
        public string BrokerageFee { get; set; }
        public string GrossPL { get; set; }
        public string OptionPremium { get; set; }
        public string CashIn { get; set; }
        public string NetPL { get; set; }
        public string Deposit { get; set; }
        public string Withdraw { get; set; }
        public string CashActivity { get; set; }
        public string ExcessEquity { get; set; }
        public string WithdrawQuota { get; set; }
        public string EndingBalance { get; set; }
        public string OpenTradeEquity { get; set; }
        public string TotalEquity { get; set; }
        public string OptionNetMarketValue { get; set; }
        public string AccountValueAtMarket { get; set; }
        public string InitialMarginRequirement { get; set; }
        public string MaintenanceMarginRequirement { get; set; }
        public string CurrMargin { get; set; }
        public string MarginDeficit { get; set; }
        public string FrozenMargin { get; set; }
        public string FrozenCash { get; set; }
        public string ReserveBalance { get; set; }
        public string Credit { get; set; }
        public string Mortgage { get; set; }
        public string PreMortgage { get; set; }
        public string PreCredit { get; set; }
        public string PreDeposit { get; set; }
        public string PreMargin { get; set; }
        public string DeliveryMargin { get; set; }
        public string ExchangeDeliveryMargin { get; set; }
        public string CurrencyToSystem { get; set; }
        /// <summary>
        /// The rate is text too, and parsing depends on culture: under a culture that uses a comma
        /// as the decimal separator, decimal.Parse reads "0.5" as 5, so parse with a fixed culture.
        /// </summary>
        public string CurrencyConversionRate { get; set; }
        public string CurrencyToClient { get; set; }
        public string ConvertedAccountValueAtMkt { get; set; }
       	/// <summary>
       	/// Under Newtonsoft's default settings, property names match JSON keys case-insensitively
       	/// but otherwise as spelled. Renaming any property here binds it to a different key, and it
       	/// stays null.
       	/// </summary>
       	public string ExerciseIncome { get; set; }
       	public string IncomeBalance { get; set; }
       	public string InterestBase { get; set; }
       	public string Interest { get; set; }
       	public string MarginLevel { get; set; }
       	public string UPLForOptions { get; set; }
       	public string LongOptionNetMarketValue { get; set; }
       	public string ShortOptionNetMarketValue { get; set; }
       	public string FrozenpPremium { get; set; }
       	public string MarginExcess { get; set; }
       	public string AdjustedEquity { get; set; }
       	public string PreFundMortgageIn { get; set; }
       	public string PreFundMortgageOut { get; set; }
       	public string FundMortgageIn { get; set; }
       	public string FundMortgageOut { get; set; }
       	public string FundMortgageAvailable { get; set; }
       	public string MortgageableFund { get; set; }
       	public string SpecProductMargin { get; set; }
       	public string SpecProductFrozenMargin { get; set; }
       	public string SpecProductCommission { get; set; }
       	public string SpecProductFrozenCommission { get; set; }
       	public string SpecProductPositionProfit { get; set; }
       	public string SpecProductCloseProfit { get; set; }
       	public string SpecProductPositionProfitByAlg { get; set; }
       	public string SpecProductExchangeMargin { get; set; }
       	public string FloatProfitByDate { get; set; }
       	public string FloatProfitByTrade { get; set; }
       	public string FutureProfitByDay { get; set; }
       	public string ReferenceRiskRate { get; set; }
       	public string TryExcessEquity { get; set; }
       	public string DynamicEquity { get; set; }
       	public string MarketPremium { get; set; }
       	public string OptionPremiumCoin { get; set; }
       	public string StockReferenceMarket { get; set; }
    }
}
