namespace Order
{
    /// <summary>An order report row as the CSV export reads it (texts as shown).</summary>
    public class ReportData
    {
        public string OrderQtyString { get; set; } = "";
        public string OrderPrice { get; set; } = "";
        public string StopPrice { get; set; } = "";
        public string LeavesQtyString { get; set; } = "";
    }

    /// <summary>An entry of the summary trading accounts (Common.list_uc2); nothing reads its members.</summary>
    public class UserControl2
    {
    }

    /// <summary>An exercise row (Common.exerciseDatas); nothing reads its members.</summary>
    public class ExerciseData
    {
    }

    /// <summary>A covered-quantity row (Common.coverQtyDatas); nothing reads its members.</summary>
    public class CoverQtyData
    {
    }

    /// <summary>A lock (exercise-status) request of an account, as the lock report shows it.</summary>
    public class LockReportData
    {
        public LockReportData(string LoginID, string UserName, string BrokerID, string BrokerName, string Account, string AccountName,
            string Symbol, string Volume, string OrderID, string ActionType, string ExchangeID, string ExchangeInstID, string InsertDate,
            string InsertTime, string UpdateTime, string ExecResult, string StatusMsg, string LockStatus)
        {
            this.LoginID = LoginID; this.UserName = UserName; this.BrokerID = BrokerID; this.BrokerName = BrokerName; this.Account = Account;
            this.AccountName = AccountName; this.Symbol = Symbol; this.Volume = Volume; this.OrderID = OrderID; this.ActionType = ActionType;
            this.ExchangeID = ExchangeID; this.ExchangeInstID = ExchangeInstID; this.InsertDate = InsertDate; this.InsertTime = InsertTime;
            this.UpdateTime = UpdateTime; this.ExecResult = ExecResult; this.StatusMsg = StatusMsg; this.LockStatus = LockStatus;
        }

        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string Symbol { get; set; }
        public string Volume { get; set; }
        public string OrderID { get; set; }
        public string ActionType { get; set; }
        public string ExchangeID { get; set; }
        public string ExchangeInstID { get; set; }
        public string InsertDate { get; set; }
        public string InsertTime { get; set; }
        public string UpdateTime { get; set; }
        public string ExecResult { get; set; }
        public string StatusMsg { get; set; }
        public string LockStatus { get; set; }
    }

    /// <summary>A combination order (build or split) of an account, as the combination report shows it.</summary>
    public class CombReportData
    {
        public CombReportData(string BrokerID, string Account, string CombSide, string StatusMsg, string ExecType, string InsertTime,
            string FilledTime, string OptCombCode, string OrderID, string FilledID, string Quantity, string FilledQuantity, string Symbol,
            string SpreadType)
        {
            this.BrokerID = BrokerID; this.Account = Account; this.CombSide = CombSide; this.StatusMsg = StatusMsg; this.ExecType = ExecType;
            this.InsertTime = InsertTime; this.FilledTime = FilledTime; this.OptCombCode = OptCombCode; this.OrderID = OrderID;
            this.FilledID = FilledID; this.Quantity = Quantity; this.FilledQuantity = FilledQuantity; this.Symbol = Symbol;
            this.SpreadType = SpreadType;
        }

        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string CombSide { get; set; }
        public string StatusMsg { get; set; }
        public string ExecType { get; set; }
        public string InsertTime { get; set; }
        public string FilledTime { get; set; }
        public string OptCombCode { get; set; }
        public string OrderID { get; set; }
        public string FilledID { get; set; }
        public string Quantity { get; set; }
        public string FilledQuantity { get; set; }
        public string Symbol { get; set; }
        public string SpreadType { get; set; }
    }

    /// <summary>
    /// One leg of a closed position (the opening or the closing trade), or an account's summary of a symbol's
    /// closed positions. Money figures are decimals, prices the API's longs; long.MinValue = none.
    /// </summary>
    public class ClosedPositionData
    {
        public string Account { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string BrokerName { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string Exchange { get; set; } = "";
        public string OrderID { get; set; } = "";
        public string OrgOrderID { get; set; } = "";
        public string SetPRIADJ { get; set; } = "";
        /// <summary>1 buy, 2 sell.</summary>
        public int Side { get; set; }
        public int CloseVolume { get; set; }
        public long OpenPrice { get; set; } = long.MinValue;
        public long ClosePrice { get; set; } = long.MinValue;
        public long LongAvgPrice { get; set; } = long.MinValue;
        public long ShortAvgPrice { get; set; } = long.MinValue;
        public decimal CloseProfitByDate { get; set; } = long.MinValue;
        public decimal CloseProfitByTrade { get; set; } = long.MinValue;
        public decimal Fee { get; set; } = long.MinValue;
        public decimal Tax { get; set; } = long.MinValue;
        public decimal TodayProfit { get; set; } = long.MinValue;
        /// <summary>0 zero, 1 profit, 2 loss.</summary>
        public int ColorCloseProfitByDate { get; set; }
        public int ColorCloseProfitByTrade { get; set; }
        /// <summary>yyyy/MM/dd.</summary>
        public string TransactDate { get; set; } = "";
        /// <summary>Orders the legs: the reply's local time, then " 0" for the opening and " 1" for the closing leg.</summary>
        public string Index { get; set; } = "";
    }

    /// <summary>One row of the hold-limit reply file: market, product kind, category, currency and the amounts.</summary>
    public class PositionLimitAmtData
    {
        public PositionLimitAmtData(string Market, string ProdKind, string Category, string Currency, string AvalMarginLimit,
            string Balance, string MarginBalance)
        {
            this.Market = Market; this.ProdKind = ProdKind; this.Category = Category; this.Currency = Currency;
            this.AvalMarginLimit = AvalMarginLimit; this.Balance = Balance; this.MarginBalance = MarginBalance;
        }

        public string Market { get; set; }
        public string ProdKind { get; set; }
        public string Category { get; set; }
        public string Currency { get; set; }
        public string AvalMarginLimit { get; set; }
        public string Balance { get; set; }
        public string MarginBalance { get; set; }
    }
}
