/*
 * Holds one account's margin figures in one currency as a plain settable row. The constructor
 * fills the figures a margin reply carries, and every other property keeps a default that marks it
 * as not reported until code assigns it through its setter. Text fields default to "-" and decimal
 * fields to long.MinValue, so a freshly built row already shows dashes and sentinels rather than
 * zeros. The class does no arithmetic and raises no change notifications, so a bound view sees a
 * new value only when it reads the row again.
 */
namespace Order
{
    /// <summary>
    /// An account's margin in one currency, as the margin data gives it: money figures are decimals scaled back from
    /// the API's 10^6 (long.MinValue = not reported); texts "-" when not reported.
    /// </summary>
    public class MarginData
    {
        /// <summary>
        /// Takes four identity texts, 23 decimal figures and the Risk text in this fixed positional
        /// order. A caller that swaps two decimal arguments still compiles and runs, so the order
        /// here must match every call. Properties outside the list, such as Equity,
        /// ExcessEquity_Query or LeverageRatio, are not touched.
        /// </summary>
        public MarginData(string AccountName, string LoginID, string BrokerID, string Account,
            decimal BeginningBalance, decimal PreCredit, decimal PreMortgage, decimal Mortgage,
            decimal Deposit, decimal Withdraw, decimal EndingBalance, decimal GrossPL, decimal Commission,
            decimal CurrMargin, decimal FrozenMargin, decimal FrozenCommission, decimal OptionPremium,
            decimal FrozenCash, decimal Credit, decimal ExcessEquity, decimal ReserveBalance,
            decimal WithdrawQuota, decimal PreMargin, decimal CashIn, decimal DeliveryMargin, string Risk,
            decimal Dynamic, decimal Dynamic_Query)
        {
            // Each parameter has its property's name, so the this. prefix is what tells the
            // property from the argument. Without it the parameter would be assigned to itself and
            // the property would keep its default.
            this.AccountName = AccountName; this.LoginID = LoginID; this.BrokerID = BrokerID; this.Account = Account;
            this.BeginningBalance = BeginningBalance; this.PreCredit = PreCredit; this.PreMortgage = PreMortgage;
            this.Mortgage = Mortgage; this.Deposit = Deposit; this.Withdraw = Withdraw;
            this.EndingBalance = EndingBalance; this.GrossPL = GrossPL; this.Commission = Commission;
            this.CurrMargin = CurrMargin; this.FrozenMargin = FrozenMargin; this.FrozenCommission = FrozenCommission;
            this.OptionPremium = OptionPremium; this.FrozenCash = FrozenCash; this.Credit = Credit;
            this.ExcessEquity = ExcessEquity; this.ReserveBalance = ReserveBalance; this.WithdrawQuota = WithdrawQuota;
            // Risk arrives as text, not a decimal, so whatever form the caller passes is shown as
            // given.
            this.PreMargin = PreMargin; this.CashIn = CashIn; this.DeliveryMargin = DeliveryMargin; this.Risk = Risk;
            // Dynamic and Dynamic_Query come from separate arguments. By contrast ExcessEquity is
            // filled above, while ExcessEquity_Query keeps its sentinel.
            this.Dynamic = Dynamic; this.Dynamic_Query = Dynamic_Query;
        }

        /// <summary>
        /// The text defaults are "-", unlike PositionData's "" defaults, so an unset identity or
        /// date shows as a dash in a grid.
        /// </summary>
        public string Account { get; set; } = "-";
        public string AccountName { get; set; } = "-";
        /// <summary>
        /// long.MinValue converts to decimal exactly (-9,223,372,036,854,775,808), so a test such
        /// as value == long.MinValue finds an unset figure. A figure scaled down by 10^6 from a
        /// long can never reach that value, so the test cannot mistake a real figure for an unset
        /// one.
        /// </summary>
        public decimal AccountValueAtMarket { get; set; } = long.MinValue;
        public decimal AdjustedEquity { get; set; } = long.MinValue;
        public decimal BeginningBalance { get; set; } = long.MinValue;
        public decimal BondNetMarketValue { get; set; } = long.MinValue;
        public string BrokerID { get; set; } = "-";
        public decimal BrokerageFee { get; set; } = long.MinValue;
        public decimal CashActivity { get; set; } = long.MinValue;
        public decimal CashIn { get; set; } = long.MinValue;
        public decimal Commission { get; set; } = long.MinValue;
        public decimal ConvertedAccountValueAtMkt { get; set; } = long.MinValue;
        public decimal Credit { get; set; } = long.MinValue;
        public decimal CurrMargin { get; set; } = long.MinValue;
        /// <summary>
        /// The conversion rate, the currencies and the exchange rate are texts, so they carry no
        /// numeric sentinel and are shown exactly as assigned.
        /// </summary>
        public string CurrencyConversionRate { get; set; } = "-";
        public string CurrencyToClient { get; set; } = "-";
        public string CurrencyToSystem { get; set; } = "-";
        public decimal DayTradeMargin { get; set; } = long.MinValue;
        public decimal DeliveryMargin { get; set; } = long.MinValue;
        public decimal Deposit { get; set; } = long.MinValue;
        public decimal Dynamic { get; set; } = long.MinValue;
        public decimal Dynamic_Query { get; set; } = long.MinValue;
        public decimal EFTXMargin { get; set; } = long.MinValue;
        public decimal EndingBalance { get; set; } = long.MinValue;
        /// <summary>
        /// This is not among the constructor's arguments, so it stays at the sentinel unless it is
        /// set after construction.
        /// </summary>
        public decimal Equity { get; set; } = long.MinValue;
        public decimal ExcessEquity { get; set; } = long.MinValue;
        public decimal ExcessEquity_Query { get; set; } = long.MinValue;
        public decimal ExchangeClearinigFee { get; set; } = long.MinValue;
        public decimal ExchangeDeliveryMargin { get; set; } = long.MinValue;
        public decimal ExchangeMargin { get; set; } = long.MinValue;
        public string ExchangeRate { get; set; } = "-";
        public decimal ExerciseIncome { get; set; } = long.MinValue;
        public decimal FloatProfitByDate { get; set; } = long.MinValue;
        public decimal FloatProfitByTrade { get; set; } = long.MinValue;
        public decimal FrozenCash { get; set; } = long.MinValue;
        public decimal FrozenCommission { get; set; } = long.MinValue;
        public decimal FrozenMargin { get; set; } = long.MinValue;
        public decimal FundMortgageAvailable { get; set; } = long.MinValue;
        public decimal FundMortgageIn { get; set; } = long.MinValue;
        public decimal FundMortgageOut { get; set; } = long.MinValue;
        public decimal GrossAssetValue { get; set; } = long.MinValue;
        public decimal GrossOptionPL { get; set; } = long.MinValue;
        public decimal GrossPL { get; set; } = long.MinValue;
        public decimal IncomeBalance { get; set; } = long.MinValue;
        public decimal InitialMarginRequirement { get; set; } = long.MinValue;
        public decimal Interest { get; set; } = long.MinValue;
        public decimal InterestBase { get; set; } = long.MinValue;
        /// <summary>
        /// LoginID is filled by the constructor, while UserName further down is not and keeps "-".
        /// </summary>
        public string LoginID { get; set; } = "-";
        public decimal LongOptionNetMarketValue { get; set; } = long.MinValue;
        public decimal MVO { get; set; } = long.MinValue;
        public decimal MVS { get; set; } = long.MinValue;
        public decimal MarginDeficit { get; set; } = long.MinValue;
        public decimal MarginExcess { get; set; } = long.MinValue;
        public decimal Mortgage { get; set; } = long.MinValue;
        public decimal MortgageableFund { get; set; } = long.MinValue;
        public decimal NetLiquidityValue { get; set; } = long.MinValue;
        public decimal NetPL { get; set; } = long.MinValue;
        public string OB { get; set; } = "-";
        public decimal OTEnPL { get; set; } = long.MinValue;
        public decimal OpenFutureEquity_Night { get; set; } = long.MinValue;
        public decimal OpenTradeEquity { get; set; } = long.MinValue;
        public decimal OpenTradeEquityFuture { get; set; } = long.MinValue;
        public decimal OptionNetMarketValue { get; set; } = long.MinValue;
        public decimal OptionPremium { get; set; } = long.MinValue;
        public decimal PreCredit { get; set; } = long.MinValue;
        public decimal PreDeposit { get; set; } = long.MinValue;
        public decimal PreFundMortgageIn { get; set; } = long.MinValue;
        public decimal PreFundMortgageOut { get; set; } = long.MinValue;
        public decimal PreMargin { get; set; } = long.MinValue;
        public decimal PreMortgage { get; set; } = long.MinValue;
        public decimal PreTotalEquity { get; set; } = long.MinValue;
        public decimal RefRisk { get; set; } = long.MinValue;
        public decimal ReserveBalance { get; set; } = long.MinValue;
        public string Risk { get; set; } = "-";
        public decimal RiskInterests_Night { get; set; } = long.MinValue;
        public decimal SHPurchaseLimitAmt { get; set; } = long.MinValue;
        public decimal SHPurchaseLimitAmtRest { get; set; } = long.MinValue;
        public decimal SZPurchaseLimitAmt { get; set; } = long.MinValue;
        public decimal SZPurchaseLimitAmtRest { get; set; } = long.MinValue;
        public decimal ShortOptionNetMarketValue { get; set; } = long.MinValue;
        public decimal SpecProductCloseProfit { get; set; } = long.MinValue;
        public decimal SpecProductCommission { get; set; } = long.MinValue;
        public decimal SpecProductExchangeMargin { get; set; } = long.MinValue;
        public decimal SpecProductFrozenCommission { get; set; } = long.MinValue;
        public decimal SpecProductFrozenMargin { get; set; } = long.MinValue;
        public decimal SpecProductMargin { get; set; } = long.MinValue;
        public decimal SpecProductPositionProfit { get; set; } = long.MinValue;
        public decimal SpecProductPositionProfitByAlg { get; set; } = long.MinValue;
        public decimal SumEquity { get; set; } = long.MinValue;
        public decimal ToatlRiskInterests_Night { get; set; } = long.MinValue;
        /// <summary>
        /// Date and time are texts and no format is enforced here, so whatever the setter receives
        /// is shown.
        /// </summary>
        public string TransactDate { get; set; } = "-";
        public string TransactTime { get; set; } = "-";
        public decimal UPLForOptions { get; set; } = long.MinValue;
        public string UserName { get; set; } = "-";
        public decimal Withdraw { get; set; } = long.MinValue;
        public decimal WithdrawQuota { get; set; } = long.MinValue;
        /// <summary>
        /// Like every other decimal here, it stays at long.MinValue until assigned.
        /// </summary>
        public decimal WithholdPremiun { get; set; } = long.MinValue;
        /// <summary>Positions' absolute market value over the net liquidity value (CalcPositionLeverageRatio).</summary>
        public decimal LeverageRatio { get; set; } = long.MinValue;
    }
}
