using System;
using System.Globalization;
using QuasaVan;

namespace Order
{
    /// <summary>
    /// One row of the position report: an account's holding in a symbol as the account data gives it. Money
    /// figures are decimals (long.MinValue = none), prices the API's longs scaled by 10^10.
    /// </summary>
    public class PositionData
    {
        public PositionData()
        {
        }

        public PositionData(string Account, string Product, string Side, int Qty, int TQty, int YQty, int SumLongQty, int SumShortQty,
            long AvgPrice, long LongAvgPrice, long ShortAvgPrice, decimal FloatProfitByDate, decimal FloatProfitByTrade,
            string BrokerID, string Symbol, string SymbolA, string SymbolB, string CurrencyToSystem, string AccountName,
            decimal UsedMargin, decimal FrozenMargin, decimal Commission, string StrikePrice, string CallPut,
            string SettlementPrice, string PrevSettlementPrice, string TradingPrice, string ReferencePrice, string Delta,
            decimal DayPL, bool IsShow, decimal OpenPL, int LongFrozen, int ShortFrozen, decimal LongFrozenAmount,
            decimal ShortFrozenAmount, int OpenVolume, int CloseVolume, decimal PositionCost, decimal OpenCost,
            decimal OpenAmount, decimal CloseAmount, decimal CloseProfitByDate, decimal CloseProfitByTrade, decimal PreMargin,
            decimal FrozenCash, decimal CashIn, int StrikeFrozen, decimal StrikeFrozenAmount, int AbandonFrozen,
            int CombLongPosition, int CombShortPosition, int CombLongFrozen, int CombShortFrozen, int Covered,
            int TodayLongQty, int TodayShortQty, int YdLongQty, int YdShortQty, int WorkingLong, int WorkingShort,
            string TransactTime, int Lock_ExecFrozen, int LongAvailable, int ShortAvailable, int TdBuyQty, int TdSellQty,
            int TdTotalQty, long OpenPrice, string Exchange, string ExpirationDate, string SpreadType,
            int LongSelfCloseVolume, int ShortSelfCloseVolume, string SetPRIADJ, string OptCombID, string OptCombCode,
            int OptCombEnableAmount, string HedgeFlag, string HedgeFlag2)
        {
            this.Account = Account; this.Product = Product; this.Side = Side; this.Qty = Qty; this.TQty = TQty; this.YQty = YQty;
            this.SumLongQty = SumLongQty; this.SumShortQty = SumShortQty; this.AvgPrice = AvgPrice; this.LongAvgPrice = LongAvgPrice;
            this.ShortAvgPrice = ShortAvgPrice; this.FloatProfitByDate = FloatProfitByDate; this.FloatProfitByTrade = FloatProfitByTrade;
            this.BrokerID = BrokerID; this.Symbol = Symbol; this.SymbolA = SymbolA; this.SymbolB = SymbolB;
            this.CurrencyToSystem = CurrencyToSystem; this.AccountName = AccountName; this.UsedMargin = UsedMargin;
            this.FrozenMargin = FrozenMargin; this.Commission = Commission; this.StrikePrice = StrikePrice; this.CallPut = CallPut;
            this.SettlementPrice = SettlementPrice; this.PrevSettlementPrice = PrevSettlementPrice; this.TradingPrice = TradingPrice;
            this.ReferencePrice = ReferencePrice; this.Delta = Delta; this.DayPL = DayPL; this.IsShow = IsShow; this.OpenPL = OpenPL;
            this.LongFrozen = LongFrozen; this.ShortFrozen = ShortFrozen; this.LongFrozenAmount = LongFrozenAmount;
            this.ShortFrozenAmount = ShortFrozenAmount; this.OpenVolume = OpenVolume; this.CloseVolume = CloseVolume;
            this.PositionCost = PositionCost; this.OpenCost = OpenCost; this.OpenAmount = OpenAmount; this.CloseAmount = CloseAmount;
            this.CloseProfitByDate = CloseProfitByDate; this.CloseProfitByTrade = CloseProfitByTrade; this.PreMargin = PreMargin;
            this.FrozenCash = FrozenCash; this.CashIn = CashIn; this.StrikeFrozen = StrikeFrozen; this.StrikeFrozenAmount = StrikeFrozenAmount;
            this.AbandonFrozen = AbandonFrozen; this.CombLongPosition = CombLongPosition; this.CombShortPosition = CombShortPosition;
            this.CombLongFrozen = CombLongFrozen; this.CombShortFrozen = CombShortFrozen; this.Covered = Covered;
            this.TodayLongQty = TodayLongQty; this.TodayShortQty = TodayShortQty; this.YdLongQty = YdLongQty; this.YdShortQty = YdShortQty;
            this.WorkingLong = WorkingLong; this.WorkingShort = WorkingShort; this.TransactTime = TransactTime;
            this.Lock_ExecFrozen = Lock_ExecFrozen; this.LongAvailable = LongAvailable; this.ShortAvailable = ShortAvailable;
            this.TdBuyQty = TdBuyQty; this.TdSellQty = TdSellQty; this.TdTotalQty = TdTotalQty; this.OpenPrice = OpenPrice;
            this.Exchange = Exchange; this.ExpirationDate = ExpirationDate; this.SpreadType = SpreadType;
            this.LongSelfCloseVolume = LongSelfCloseVolume; this.ShortSelfCloseVolume = ShortSelfCloseVolume; this.SetPRIADJ = SetPRIADJ;
            this.OptCombID = OptCombID; this.OptCombCode = OptCombCode; this.OptCombEnableAmount = OptCombEnableAmount;
            this.HedgeFlag = HedgeFlag; this.HedgeFlag2 = HedgeFlag2;
        }

        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string SymbolB { get; set; } = "";
        /// <summary>The symbol's show name.</summary>
        public string Product { get; set; } = "";
        /// <summary>1 long, 2 short.</summary>
        public string Side { get; set; } = "";
        public int Qty { get; set; }
        /// <summary>Today's and earlier days' net quantities (long - short).</summary>
        public int TQty { get; set; }
        public int YQty { get; set; }
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public long AvgPrice { get; set; }
        public long LongAvgPrice { get; set; }
        public long ShortAvgPrice { get; set; }
        public long OpenPrice { get; set; }
        public long LongOpenPrice { get; set; }
        public long ShortOpenPrice { get; set; }
        public long TdBuyAvgPrice { get; set; }
        public long TdSellAvgPrice { get; set; }
        public decimal FloatProfitByDate { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal TodayProfit { get; set; }
        public decimal DayPL { get; set; }
        public decimal OpenPL { get; set; }
        public string CurrencyToSystem { get; set; } = "";
        public string CurrencyToClient { get; set; } = "";
        public decimal ExchangeRate { get; set; }
        public decimal UsedMargin { get; set; }
        public decimal FrozenMargin { get; set; }
        public decimal Commission { get; set; }
        public string StrikePrice { get; set; } = "";
        /// <summary>"C", "P", or "" for a future or stock.</summary>
        public string CallPut { get; set; } = "";
        public string SettlementPrice { get; set; } = "";
        public string PrevSettlementPrice { get; set; } = "";
        /// <summary>The last price, as shown ("" while none is known).</summary>
        public string TradingPrice { get; set; } = "";
        public string ReferencePrice { get; set; } = "";
        public string Delta { get; set; } = "";
        public bool IsShow { get; set; }
        /// <summary>Ticked in the report (its check-box column).</summary>
        public bool IsFilter { get; set; }
        public int LongFrozen { get; set; }
        public int ShortFrozen { get; set; }
        public decimal LongFrozenAmount { get; set; }
        public decimal ShortFrozenAmount { get; set; }
        public int OpenVolume { get; set; }
        public int CloseVolume { get; set; }
        public decimal PositionCost { get; set; }
        public decimal OpenCost { get; set; }
        public decimal OpenAmount { get; set; }
        public decimal CloseAmount { get; set; }
        public decimal CloseProfitByDate { get; set; }
        public decimal CloseProfitByTrade { get; set; }
        public decimal PreMargin { get; set; }
        public decimal FrozenCash { get; set; }
        public decimal CashIn { get; set; }
        public int StrikeFrozen { get; set; }
        public decimal StrikeFrozenAmount { get; set; }
        public int AbandonFrozen { get; set; }
        public int CombLongPosition { get; set; }
        public int CombShortPosition { get; set; }
        public int CombLongFrozen { get; set; }
        public int CombShortFrozen { get; set; }
        public int Covered { get; set; }
        public int TodayLongQty { get; set; }
        public int TodayShortQty { get; set; }
        public int YdLongQty { get; set; }
        public int YdShortQty { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        public string TransactTime { get; set; } = "";
        public int Lock_ExecFrozen { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }
        public int TdBuyQty { get; set; }
        public int TdSellQty { get; set; }
        public int TdTotalQty { get; set; }
        public string Exchange { get; set; } = "";
        /// <summary>yyyyMMdd, "" for a symbol without expiry.</summary>
        public string ExpirationDate { get; set; } = "";
        public string SpreadType { get; set; } = "";
        public int LongSelfCloseVolume { get; set; }
        public int ShortSelfCloseVolume { get; set; }
        public string SetPRIADJ { get; set; } = "";
        public string OptCombID { get; set; } = "";
        public string OptCombCode { get; set; } = "";
        public int OptCombEnableAmount { get; set; }
        public string HedgeFlag { get; set; } = "";
        public string HedgeFlag2 { get; set; } = "";
        public decimal MarketValue { get; set; }
        public decimal AbsMarketValue { get; set; }
        public decimal SumNetMarketValue { get; set; }
        public object dataobj { get; set; }

        /// <summary>A price is known for the row.</summary>
        public bool HasPrice { get { return TradingPrice != ""; } }

        /// <summary>The account's custom name where one is set, else the account.</summary>
        public string ShowAccount
        {
            get
            {
                string name;
                return ToggleButtons.dict_brokerAcc_showName.TryGetValue(BrokerID + "-" + Account, out name) ? name : Account;
            }
        }

        /// <summary>The symbol's kind (S stock, F future, O option ...), the second part of "TC.kind.exchange...".</summary>
        public string ProductType { get { return Part(1); } }

        /// <summary>The contract month, the fifth part of the symbol ("" for a stock).</summary>
        public string Month { get { return Part(4); } }

        public string Underlying { get { return Util.GetInstrumentInfo(Symbol).Underlying; } }

        /// <summary>Days from today to the expiry; -1 without one.</summary>
        public int LeftDay
        {
            get
            {
                DateTime expiry;
                if (!DateTime.TryParseExact(ExpirationDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                    return -1;
                return (int)(expiry - DateTime.Today).TotalDays;
            }
        }

        public string LeftDayString { get { return LeftDay < 0 ? "" : LeftDay.ToString(); } }

        /// <summary>Market value at the last price: net quantity x price x point value; 0 while no price is known.</summary>
        public void CalcMarketValue()
        {
            decimal price, point;
            decimal.TryParse(TradingPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out price);
            decimal.TryParse(Util.GetInstrumentInfo(Symbol).PointValue, NumberStyles.Number, CultureInfo.InvariantCulture, out point);
            MarketValue = (SumLongQty - SumShortQty) * price * point;
            AbsMarketValue = Math.Abs(MarketValue);
            SumNetMarketValue = MarketValue;
        }

        private string Part(int index)
        {
            string[] parts = (Symbol ?? "").Split('.');
            return parts.Length > index ? parts[index] : "";
        }
    }
}
