/*
 * Keeps one account's margin and balance figures as strings for data binding and derives two more
 * from them. Setting EndingBalance, GrossPL, GrossOptionPL, OpenTradeEquity or Commission through
 * its property runs CalcDynamic, which parses those five, writes their sum as Dynamic and then
 * runs CalcRisk. Setting CurrMargin runs CalcRisk alone, which divides CurrMargin by Dynamic into
 * Risk. Every setter stores only a changed value and then raises PropertyChanged via Notify, so
 * derived updates notify too. The constructor fills fields directly, so nothing is derived until a
 * property is assigned afterwards.
 */
namespace Q7_Trade
{
    using System.ComponentModel;



    /// <summary>
    /// All monetary figures are kept as text; the calculations read only EndingBalance, GrossPL,
    /// GrossOptionPL, OpenTradeEquity, Commission, CurrMargin and the derived Dynamic.
    /// </summary>
    public class MarginData : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when any handler is attached; with no
        /// subscribers it does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Login name, login ID and account are required; every other figure defaults to an empty
        /// string, which the calculations later parse as zero.
        /// </summary>
        public MarginData(string loginName,string loginID,string account,
            string beginningBalance ="", string preCredit ="", string preMortgage ="", string mortgage ="", 
                string deposit ="", string withdraw="" ,
                    string endingBalance = "", string grossPL = "", string grossOptionPL = "", string openTradeEquity = "", string commission ="",
                        string currMargin = "", string frozenMargin = "", string frozenCommission = "",string frozenCash ="",
                            string credit = "", string excessEquity ="", string reserveBalance = "",string withdrawQuota ="",
                                string preMargin ="" 
            )
        {
            // Fields are written directly rather than through the properties, so no
            // PropertyChanged fires and CalcDynamic does not run here; Dynamic therefore stays
            // null until one of its inputs is reassigned.
            _LoginName = loginName;
            _LoginID = loginID;
            _Account = account;
            
            _BeginningBalance = beginningBalance;
            _PreCredit =preCredit;
            _PreMortgage =preMortgage ;
            _Mortgage =mortgage ;
            _Deposit =deposit;
            _Withdraw =withdraw ;
            _EndingBalance =endingBalance;
            
            _GrossPL =grossPL;
            _GrossOptionPL =grossOptionPL;
            _OpenTradeEquity =openTradeEquity;
            _Commission =commission;

            _CurrMargin =currMargin;
            _FrozenMargin =frozenMargin;
            _FrozenCommission =frozenCommission;
            _FrozenCash =frozenCash;

            _Credit =credit;
            _ExcessEquity =excessEquity;
            _ReserveBalance =reserveBalance;
            _WithdrawQuota =withdrawQuota;

            _PreMargin = preMargin;           

            // Risk starts empty, ChkStatus keeps its default false, and Dynamic is left null.
            _Risk = "";                        
        }
       

        #region PRIVATE CALC
        /// <summary>
        /// Each input is parsed with decimal.TryParse under the current culture; an empty, null or
        /// unparseable string fails and leaves its value at zero. Example: balance 1000, GrossPL
        /// 50, GrossOptionPL -20, OpenTradeEquity 0 and Commission 5 give 1025.
        /// </summary>
        private void CalcDynamic()
        {
            /* 動態權益 = 期末結存 + 浮動利潤(精確) + 選擇權浮動盈虧 + 未沖銷期貨合約盈虧 - 手續費 */
            decimal bal = 0; decimal.TryParse(this.EndingBalance, out bal);
            decimal gpl = 0; decimal.TryParse(this.GrossPL, out gpl); //浮動利潤
            decimal optpl = 0; decimal.TryParse(this.GrossOptionPL, out optpl);
            decimal otrdEqty = 0; decimal.TryParse(this.OpenTradeEquity, out otrdEqty);
            decimal comm = 0; decimal.TryParse(this.Commission, out comm);

            // Commission is the only subtracted term; a negative result is kept and formatted with
            // a minus sign.
            decimal dynamic = bal + gpl + optpl + otrdEqty - comm;
            // The "N" format rounds to the culture's default number of decimals and adds group
            // separators, e.g. 1025 becomes "1,025.00" under en-US; assigning through the property
            // raises PropertyChanged only if this text differs from the previous one.
            this.Dynamic = dynamic.ToString("N");

            // Risk must be recomputed after Dynamic is stored, because CalcRisk reads the Dynamic
            // text rather than the local value.
            this.CalcRisk();
        }

        /// <summary>
        /// Reads Dynamic back from its formatted text; decimal.TryParse accepts the group
        /// separators that "N" inserted, so "1,025.00" parses as 1025, but the value used is the
        /// rounded one, not the exact sum.
        /// </summary>
        private void CalcRisk()
        {
            /* 風險水位 = 目前保證金 / 動態權益 */
            decimal margin = 0; decimal.TryParse(this.CurrMargin, out margin);
            decimal dynamic = 0; decimal.TryParse(this.Dynamic, out dynamic);
            // When Dynamic is zero, null or unparseable, the division is skipped and Risk keeps
            // whatever it held before, including the initial empty string.
            if (dynamic != 0)
            {
                decimal risk = (margin / dynamic);
                // The percent format multiplies by 100 and keeps up to two decimals, e.g. margin
                // 410 over dynamic 1025 gives 0.4, shown as "40%"; a negative Dynamic yields a
                // negative percentage.
                this.Risk = risk.ToString("#0.##%");
            }
        }
        #endregion

        /// <summary>
        /// The getter always returns an empty string and the setter discards whatever is assigned,
        /// without raising PropertyChanged.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// 登入者姓名
        /// </summary>
        public string LoginName
        {
            get
            {
                return _LoginName;
            }
            set
            {
                // String comparison is ordinal, so "1000" and "1000.00" count as different values;
                // equal ones return early without notifying.
                if (value == this._LoginName) return;
                _LoginName = value;
                Notify("LoginName");
            }
        }
        private string _LoginName;

        /// <summary>
        /// 登入者ID
        /// </summary>
        public string LoginID
        {
            get
            {
                return _LoginID;
            }
            set
            {
                if (value == this._LoginID) return;
                _LoginID = value;
                Notify("LoginID");
            }
        }
        private string _LoginID;

        /// <summary>
        /// 期貨交易帳號
        /// </summary>
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (value == this._Account) return;
                _Account = value;
                Notify("Account");
            }
        }
        private string _Account;

        /// <summary>
        /// 期初餘額
        /// </summary>
        public string BeginningBalance
        {
            get
            {
                return _BeginningBalance;
            }
            set
            {
                if (value == this._BeginningBalance) return;
                // BeginningBalance, Deposit, Withdraw and the mortgage figures are not summed into
                // EndingBalance here; EndingBalance must be supplied by the caller.
                _BeginningBalance = value;
                Notify("BeginningBalance");
            }
        }
        private string _BeginningBalance;

        /// <summary>
        /// 前日人工調整(-:補 / +:提)
        /// </summary>
        public string PreCredit
        {
            get
            {
                return _PreCredit;
            }
            set
            {
                if (value == this._PreCredit) return;
                _PreCredit = value;
                Notify("PreCredit");
            }
        }
        private string _PreCredit;

        /// <summary>
        /// 昨日融資
        /// </summary>
        public string PreMortgage
        {
            get
            {
                return _PreMortgage;
            }
            set
            {
                if (value == this._PreMortgage) return;
                _PreMortgage = value;
                Notify("PreMortgage");
            }
        }
        private string _PreMortgage;

        /// <summary>
        /// 今日融資
        /// </summary>
        public string Mortgage
        {
            get
            {
                return _Mortgage;
            }
            set
            {
                if (value == this._Mortgage) return;
                _Mortgage = value;
                Notify("Mortgage");
            }
        }
        private string _Mortgage;

        /// <summary>
        /// 入金
        /// </summary>
        public string Deposit
        {
            get
            {
                return _Deposit;
            }
            set
            {
                if (value == this._Deposit) return;
                _Deposit = value;
                Notify("Deposit");
            }
        }
        private string _Deposit;

        /// <summary>
        /// 出金
        /// </summary>
        public string Withdraw
        {
            get
            {
                return _Withdraw;
            }
            set
            {
                if (value == this._Withdraw) return;
                _Withdraw = value;
                Notify("Withdraw");
            }
        }
        private string _Withdraw;

        /// <summary>
        /// 期末餘額
        /// </summary>
        public string EndingBalance
        {
            get
            {
                return _EndingBalance;
            }
            set
            {
                if (value == this._EndingBalance) return;
                _EndingBalance = value;
                Notify("EndingBalance");

                // Recalculating after Notify means listeners see EndingBalance change before
                // Dynamic and Risk do.
                this.CalcDynamic();
            }
        }
        private string _EndingBalance;

        /// <summary>
        /// 浮動利潤(精確)
        /// </summary>
        public string GrossPL
        {
            get
            {
                return _GrossPL;
            }
            set
            {
                if (value == this._GrossPL) return;
                _GrossPL = value;
                Notify("GrossPL");

                // Any of the five inputs to Dynamic triggers a full recalculation of Dynamic and,
                // through it, Risk.
                this.CalcDynamic();
            }
        }
        private string _GrossPL;

        /// <summary>
        /// 選擇權浮動盈虧
        /// </summary>
        public string GrossOptionPL
        {
            get
            {
                return _GrossOptionPL;
            }
            set
            {
                if (value == this._GrossOptionPL) return;
                _GrossOptionPL = value;
                Notify("GrossOptionPL");

                this.CalcDynamic();
            }
        }
        private string _GrossOptionPL;

        /// <summary>
        /// 未沖銷期貨合約盈虧(精確)
        /// </summary>
        public string OpenTradeEquity
        {
            get
            {
                return _OpenTradeEquity;
            }
            set
            {
                if (value == this._OpenTradeEquity) return;
                _OpenTradeEquity = value;
                Notify("OpenTradeEquity");

                this.CalcDynamic();
            }
        }
        private string _OpenTradeEquity;

        /// <summary>
        /// 手續費
        /// </summary>
        public string Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                if (value == this._Commission) return;
                _Commission = value;
                Notify("Commission");

                // CalcDynamic runs even when the new text parses to the same number as before,
                // e.g. "5" replaced by "5.0".
                this.CalcDynamic();
            }
        }
        private string _Commission;

        /// <summary>
        /// 目前保證金
        /// </summary>
        public string CurrMargin
        {
            get
            {
                return _CurrMargin;
            }
            set
            {
                if (value == this._CurrMargin) return;
                _CurrMargin = value;
                Notify("CurrMargin");

                // CurrMargin changes Risk only; Dynamic is reused as last stored, so setting
                // CurrMargin before any Dynamic input leaves Risk unchanged.
                this.CalcRisk();
            }
        }
        private string _CurrMargin;

        /// <summary>
        /// 委託凍結保證金
        /// </summary>
        public string FrozenMargin
        {
            get
            {
                return _FrozenMargin;
            }
            set
            {
                if (value == this._FrozenMargin) return;
                _FrozenMargin = value;
                // Frozen amounts are stored and reported only; neither calculation reads them.
                Notify("FrozenMargin");
            }
        }
        private string _FrozenMargin;

        /// <summary>
        /// 委託凍結手續費
        /// </summary>
        public string FrozenCommission
        {
            get
            {
                return _FrozenCommission;
            }
            set
            {
                if (value == this._FrozenCommission) return;
                _FrozenCommission = value;
                Notify("FrozenCommission");
            }
        }
        private string _FrozenCommission;

        /// <summary>
        /// 委託凍結出金
        /// </summary>
        public string FrozenCash
        {
            get
            {
                return _FrozenCash;
            }
            set
            {
                if (value == this._FrozenCash) return;
                _FrozenCash = value;
                Notify("FrozenCash");
            }
        }
        private string _FrozenCash;

        /// <summary>
        /// 信用狀額度
        /// </summary>
        public string Credit
        {
            get
            {
                return _Credit;
            }
            set
            {
                if (value == this._Credit) return;
                _Credit = value;
                Notify("Credit");
            }
        }
        private string _Credit;

        /// <summary>
        /// 超額權益
        /// </summary>
        public string ExcessEquity
        {
            get
            {
                return _ExcessEquity;
            }
            set
            {
                if (value == this._ExcessEquity) return;
                // ExcessEquity is not computed here; its value is whatever the caller assigns,
                // independent of Dynamic.
                _ExcessEquity = value;
                Notify("ExcessEquity");
            }
        }
        private string _ExcessEquity;

        /// <summary>
        /// 保留金
        /// </summary>
        public string ReserveBalance
        {
            get
            {
                return _ReserveBalance;
            }
            set
            {
                if (value == this._ReserveBalance) return;
                _ReserveBalance = value;
                Notify("ReserveBalance");
            }
        }
        private string _ReserveBalance;

        /// <summary>
        /// 可提領餘額
        /// </summary>
        public string WithdrawQuota
        {
            get
            {
                return _WithdrawQuota;
            }
            set
            {
                if (value == this._WithdrawQuota) return;
                _WithdrawQuota = value;
                Notify("WithdrawQuota");
            }
        }
        private string _WithdrawQuota;

        /// <summary>
        /// 昨日結存保證金
        /// </summary>
        public string PreMargin

        {
            get
            {
                return _PreMargin;
            }
            set
            {
                if (value == this._PreMargin) return;
                // PreMargin is only stored; neither calculation reads it.
                _PreMargin = value;
                Notify("PreMargin");
            }
        }
        private string _PreMargin;

        /// <summary>
        /// 動態權益
        /// </summary>
        public string Dynamic
        {
            get
            {
                return _Dynamic;
            }
            set
            {
                // The public setter lets callers overwrite Dynamic directly; doing so does not
                // trigger CalcRisk, which runs only from CalcDynamic or the CurrMargin setter.
                if (value == this._Dynamic) return;
                _Dynamic = value;
                Notify("Dynamic");
            }
        }
        private string _Dynamic;

        /// <summary>
        /// 風險水位
        /// </summary>
        public string Risk
        {
            get
            {
                return _Risk;
            }
            set
            {
                // Set internally only when Dynamic is non-zero, so an assigned value survives
                // until the next successful division.
                if (value == this._Risk) return;
                _Risk = value;
                Notify("Risk");
            }
        }
        private string _Risk;

        /// <summary>
        /// 追繳狀態
        /// </summary>
        public bool ChkStatus
        {
            get
            {
                return _ChkStatus;
            }
            set
            {
                // ChkStatus is never changed by the calculations in this class; it changes only
                // when assigned.
                if (value == this._ChkStatus) return;
                _ChkStatus = value;
                Notify("ChkStatus");
            }
        }
        private bool _ChkStatus;

    }
}
