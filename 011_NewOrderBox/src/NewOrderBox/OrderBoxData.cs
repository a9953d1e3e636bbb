/*
 * Holds, for binding, account and broker identity, a symbol with its product display name, side
 * and quantity, position sums, average prices, IV, Delta and Gamma text, quote prices and volumes,
 * colour codes and six Visibility flags. Setters store the value and raise PropertyChanged, in
 * most cases only on a real change. Some also raise names of derived properties: ShowAccount from
 * Account and AccountName, the Sum...QtyString texts from the sums, and Product from Symbol. The
 * constructor fills fields directly, so it fires no notifications and does not apply the Qty
 * floor.
 */
using System.ComponentModel;
using System.Windows;
using QuasaVan;

namespace NewOrderBox
{
    public class OrderBoxData : INotifyPropertyChanged
    {
        #region PropertyChangedEventHandler
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; with no handler attached nothing happens,
        /// which is always the case while the constructor runs.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region 設定參數


        private string _Account;
        private string _AccountName;
        private string _BrokerID;
        private string _Symbol;
        private string _Product;
        /// <summary>
        /// _Side is a plain integer; neither the setter nor the constructor checks which values are
        /// allowed.
        /// </summary>
        private int _Side;
        /// <summary>
        /// _Qty can hold 0 or a negative number when passed to the constructor; only the Qty setter
        /// raises such values to 1.
        /// </summary>
        private int _Qty;
        private int _YQty;
        private int _TQty;
        private int _SumBuyQty;
        private int _SumSellQty;
        /// <summary>
        /// Prices, averages and Greeks are kept as display strings, so equality checks compare
        /// text, not numbers.
        /// </summary>
        private string _AvgPrice;
        private string _BuyAvgPrice;
        private string _SellAvgPrice;

        private string _IV;
        private string _Delta;
        private string _Gamma;

        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _Bid;
        private string _Ask;
        private string _ReferencePrice;
        private int _BidVolume;
        private int _AskVolume;
        private string _HighPrice;
        private string _LowPrice;
        private string _OpeningPrice;

        /// <summary>
        /// These three start as "-", "-" and "1", so bindings show that text before any setter
        /// runs.
        /// </summary>
        private string _MaxLockVolumn = "-";
        private string _MAXUnLockVolumn = "-";
        private string _Volumn = "1";
        
        #endregion

        /// <summary>
        /// Colour fields are ints starting at 0; this class only stores and notifies them.
        /// </summary>
        private int _ColorTrade;
        private int _ColorUpper;
        private int _ColorLower;
        private int _ColorBid;
        private int _ColorAsk;

        /// <summary>
        /// All six start as Visibility.Visible, because that is the enum's zero value and so the
        /// default of an unassigned field.
        /// </summary>
        private Visibility _RODVisibility;
        private Visibility _IOCVisibility;
        private Visibility _FOKVisibility;
        private Visibility _OPGVisibility;
        private Visibility _GTCVisibility;
        private Visibility _GTDVisibility;

        /// <summary>
        /// Set to this by the constructor, so dataobj returns the instance itself until it is
        /// replaced.
        /// </summary>
        private object _dataobj;
        
        /// <summary>
        /// Takes identity and order fields in one call; YQty, TQty, the sums and the quote fields
        /// start at their defaults (0 or null).
        /// </summary>
        public OrderBoxData(string account,string accountname, string brokerid, string symbol, int side, int qty)
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _Symbol = symbol;
            _Side = side;
            _Qty = qty;
            // Product is derived once here from the symbol; later Symbol changes re-derive it
            // through the Symbol setter.
            _Product = Util.GetProductShowName(_Symbol);
            _dataobj = this;
        }

        public string MaxLockVolumn
        {
            get
            {
                return this._MaxLockVolumn;
            }
            set
            {
                // == on strings compares content, so assigning an equal string returns without
                // notifying.
                if (this._MaxLockVolumn == value)
                {
                    return;
                }
                this._MaxLockVolumn = value;
                this.Notify("MaxLockVolumn");
            }
        }

        public string MAXUnLockVolumn
        {
            get
            {
                return this._MAXUnLockVolumn;
            }
            set
            {
                // Follows the same pattern as MaxLockVolumn; the initial "-" counts as a stored
                // value, so assigning "-" first does nothing.
                if (this._MAXUnLockVolumn == value)
                {
                    return;
                }
                this._MAXUnLockVolumn = value;
                this.Notify("MAXUnLockVolumn");
            }
        }

        public string Volumn
        {
            get
            {
                return this._Volumn;
            }
            set
            {
                // Volumn is text starting at "1"; assigning "1" raises nothing, while "01" counts
                // as a change.
                if (this._Volumn == value)
                {
                    return;
                }
                this._Volumn = value;
                this.Notify("Volumn");
            }
        }

        /// <summary>
        /// BrokerID notifies under its own name and takes no part in ShowAccount.
        /// </summary>
        public string BrokerID
        {
            get
            {
                return this._BrokerID;
            }
            set
            {
                if (this._BrokerID == value)
                {
                    return;
                }
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }


        public string Account
        {
            get
            {
                return this._Account;
            }
            set
            {
                // Notifies ShowAccount, whose getter combines this field with AccountName, so the
                // combined label refreshes.
                if (_Account == value)
                {
                    return;
                }
                this._Account = value;
                this.Notify("ShowAccount");
            }
        }

        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if (this._Symbol == value)
                {
                    return;
                }
                this._Symbol = value;
                this.Notify("Symbol");
                // Runs after Symbol is stored and notified, so Symbol handlers see the new symbol
                // while Product still holds the previous name. Product then notifies even if the
                // derived name is unchanged.
                this.Product = Util.GetProductShowName(this._Symbol);
            }
        }

        public string AccountName
        {
            get
            {
                return this._AccountName;
            }
            set
            {
                if (this._AccountName == value)
                {
                    return;
                }
                this._AccountName = value;
                // Also notifies ShowAccount, so changing the name alone updates the combined
                // label.
                this.Notify("ShowAccount");
            }
        }

        public string Product
        {
            get
            {
                return this._Product;
            }
            set
            {
                // No equality guard: every assignment, including the one made from the Symbol
                // setter, raises Product.
                this._Product = value;
                this.Notify("Product");
            }
        }

        public string ShowAccount
        {
            get
            {
                // Example: Account "A1" with AccountName "Main" gives "A1 (Main)"; with
                // AccountName "" it gives just "A1".
                return this.Account + (this.AccountName == "" ? "" : " (" + this.AccountName + ")");
            }
            // Assignments are discarded; the value always comes from Account and AccountName.
            set
            {
            }
        }

        public int SumBuyQty
        {
            get
            {
                return this._SumBuyQty;
            }
            set
            {
                if (this._SumBuyQty == value)
                {
                    return;
                }
                this._SumBuyQty = value;
                this.Notify("SumBuyQty");
                // SumBuyQtyString derives from this field, so it is notified alongside SumBuyQty.
                this.Notify("SumBuyQtyString");
            }
        }

        public string SumBuyQtyString
        {
            get
            {
                // Zero shows as an empty string, so no quantity appears; 12 gives "12", and a
                // negative sum is printed with its sign.
                if (this._SumBuyQty == 0)
                {
                    return "";
                }
                return this._SumBuyQty.ToString();
            }
            // Empty setter; the text follows SumBuyQty only.
            set
            {
            }
        }

        public int SumSellQty
        {
            get
            {
                return this._SumSellQty;
            }
            set
            {
                if (this._SumSellQty == value)
                {
                    return;
                }
                this._SumSellQty = value;
                this.Notify("SumSellQty");
                // Notifies the derived text too, in the same way as SumBuyQty.
                this.Notify("SumSellQtyString");
            }
        }

        public string SumSellQtyString
        {
            get
            {
                // Same rule as SumBuyQtyString: 0 becomes "" and any other value becomes its
                // decimal text.
                if (this._SumSellQty == 0)
                {
                    return "";
                }
                return this._SumSellQty.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// TQty and YQty are stored and notified independently; nothing here adds them into Qty.
        /// </summary>
        public int TQty
        {
            get
            {
                return this._TQty;
            }
            set
            {
                if (this._TQty == value)
                {
                    return;
                }
                this._TQty = value;
                this.Notify("TQty");
            }
        }

        public int YQty
        {
            get
            {
                return this._YQty;
            }
            set
            {
                if (this._YQty == value)
                {
                    return;
                }
                this._YQty = value;
                this.Notify("YQty");
            }
        }

        /// <summary>
        /// Qty is the only property whose setter rewrites the incoming value; all others store
        /// exactly what they are given.
        /// </summary>
        public int Qty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                if (this._Qty == value)
                {
                    return;
                }
                this._Qty = value;
                // The floor runs after the equality check. With Qty at 1, setting 0 passes the
                // check, is raised back to 1 and still notifies; setting -5 likewise stores 1.
                if (this._Qty <= 0 )
                {
                    this._Qty = 1;
                }
                // Both "Qty" and "QtyString" are raised here.
                this.Notify("Qty");
                this.Notify("QtyString");
            }
        }

        public string AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice == value)
                {
                    return;
                }
                this._AvgPrice = value;
                this.Notify("AvgPrice");
            }
        }

        public string BuyAvgPrice
        {
            get
            {
                return this._BuyAvgPrice;
            }
            set
            {
                if (this._BuyAvgPrice == value)
                {
                    return;
                }
                // Buy and sell averages are separate from AvgPrice; no setter recomputes one from
                // the others.
                this._BuyAvgPrice = value;
                this.Notify("BuyAvgPrice");
            }
        }

        public string SellAvgPrice
        {
            get
            {
                return this._SellAvgPrice;
            }
            set
            {
                if (this._SellAvgPrice == value)
                {
                    return;
                }
                this._SellAvgPrice = value;
                this.Notify("SellAvgPrice");
            }
        }


        public string IV
        {
            get
            {
                return this._IV;
            }
            set
            {
                if (this._IV == value)
                {
                    return;
                }
                // IV, Delta and Gamma accept any text, including null, with no numeric validation.
                this._IV = value;
                this.Notify("IV");
            }
        }

        public string Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (this._Delta == value)
                {
                    return;
                }
                this._Delta = value;
                this.Notify("Delta");
            }
        }

        public string Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (this._Gamma == value)
                {
                    return;
                }
                this._Gamma = value;
                this.Notify("Gamma");
            }
        }


        public int Side
        {
            get
            {
                return this._Side;
            }
            set
            {
                if (this._Side == value)
                {
                    return;
                }
                // A Side change raises only Side; no price or colour property is updated in
                // response here.
                this._Side = value;
                this.Notify("Side");
            }
        }

        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice == value)
                {
                    return;
                }
                // Each quote field is set on its own, so refreshing a full quote raises one
                // notification per changed field.
                this._TradingPrice = value;
                this.Notify("TradingPrice");
            }
        }

        public string UpperLimitPrice
        {
            get
            {
                return this._UpperLimitPrice;
            }
            set
            {
                if (this._UpperLimitPrice == value)
                {
                    return;
                }
                this._UpperLimitPrice = value;
                this.Notify("UpperLimitPrice");
            }
        }

        public string LowerLimitPrice
        {
            get
            {
                return this._LowerLimitPrice;
            }
            set
            {
                if (this._LowerLimitPrice == value)
                {
                    return;
                }
                // The lower limit, like the upper, is stored as text and notified only on a
                // textual change.
                this._LowerLimitPrice = value;
                this.Notify("LowerLimitPrice");
            }
        }

        public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid == value)
                {
                    return;
                }
                this._Bid = value;
                this.Notify("Bid");
            }
        }

        public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                if (this._Ask == value)
                {
                    return;
                }
                this._Ask = value;
                this.Notify("Ask");
            }
        }

        public string ReferencePrice
        {
            get
            {
                return this._ReferencePrice;
            }
            set
            {
                if (this._ReferencePrice == value)
                {
                    return;
                }
                // The reference price is stored as text like the other quote prices, so formatting
                // differences count as changes.
                this._ReferencePrice = value;
                this.Notify("ReferencePrice");
            }
        }

        public int BidVolume
        {
            get
            {
                return this._BidVolume;
            }
            set
            {
                if (this._BidVolume == value)
                {
                    return;
                }
                // Volumes are ints, so an unchanged depth, such as 50 replacing 50, raises
                // nothing.
                this._BidVolume = value;
                this.Notify("BidVolume");
            }
        }

        public int AskVolume
        {
            get
            {
                return this._AskVolume;
            }
            set
            {
                if (this._AskVolume == value)
                {
                    return;
                }
                this._AskVolume = value;
                this.Notify("AskVolume");
            }
        }

        public string HighPrice
        {
            get
            {
                return this._HighPrice;
            }
            set
            {
                if (this._HighPrice == value)
                {
                    return;
                }
                // High, low and opening prices follow the same guard; null assigned over a null
                // field raises nothing.
                this._HighPrice = value;
                this.Notify("HighPrice");
            }
        }

        public string LowPrice
        {
            get
            {
                return this._LowPrice;
            }
            set
            {
                if (this._LowPrice == value)
                {
                    return;
                }
                this._LowPrice = value;
                this.Notify("LowPrice");
            }
        }

        public string OpeningPrice
        {
            get
            {
                return this._OpeningPrice;
            }
            set
            {
                if (this._OpeningPrice == value)
                {
                    return;
                }
                this._OpeningPrice = value;
                this.Notify("OpeningPrice");
            }
        }
        
        public int ColorTrade
        {
            get
            {
                return this._ColorTrade;
            }
            set
            {
                if (this._ColorTrade == value)
                {
                    return;
                }
                // Colour setters only store and notify; the caller chooses the value.
                this._ColorTrade = value;
                this.Notify("ColorTrade");
            }
        }

        public int ColorUpper
        {
            get
            {
                return this._ColorUpper;
            }
            set
            {
                if (this._ColorUpper == value)
                {
                    return;
                }
                this._ColorUpper = value;
                this.Notify("ColorUpper");
            }
        }

        public int ColorLower
        {
            get
            {
                return this._ColorLower;
            }
            set
            {
                if (this._ColorLower == value)
                {
                    return;
                }
                this._ColorLower = value;
                this.Notify("ColorLower");
            }
        }

        public int ColorBid
        {
            get
            {
                return this._ColorBid;
            }
            set
            {
                if (this._ColorBid == value)
                {
                    return;
                }
                this._ColorBid = value;
                this.Notify("ColorBid");

            }
        }

        public int ColorAsk
        {
            get
            {
                return this._ColorAsk;
            }
            set
            {
                if (this._ColorAsk == value)
                {
                    return;
                }
                this._ColorAsk = value;
                this.Notify("ColorAsk");

            }
        }

        public Visibility RODVisibility
        {
            get
            {
                return this._RODVisibility;
            }
            set
            {
                // Visibility is an enum, so the check compares values; setting Visible on a fresh
                // instance raises nothing because that is already the default.
                if (this._RODVisibility == value)
                {
                    return;
                }
                this._RODVisibility = value;
                this.Notify("RODVisibility");


            }
        }

        public Visibility IOCVisibility
        {
            get
            {
                return this._IOCVisibility;
            }
            set
            {
                if (this._IOCVisibility == value)
                {
                    return;
                }
                this._IOCVisibility = value;
                // Each visibility flag is independent; changing one does not change the others.
                this.Notify("IOCVisibility");
            }
        }

        public Visibility FOKVisibility
        {
            get
            {
                return this._FOKVisibility;
            }
            set
            {
                if (this._FOKVisibility == value)
                {
                    return;
                }
                this._FOKVisibility = value;
                this.Notify("FOKVisibility");


            }
        }

        public Visibility OPGVisibility
        {
            get
            {
                return this._OPGVisibility;
            }
            set
            {
                if (this._OPGVisibility == value)
                {
                    return;
                }
                this._OPGVisibility = value;
                this.Notify("OPGVisibility");


            }
        }

        public Visibility GTCVisibility
        {
            get
            {
                return this._GTCVisibility;
            }
            set
            {
                if (this._GTCVisibility == value)
                {
                    return;
                }
                // Setting Collapsed or Hidden moves away from the Visible default and raises
                // GTCVisibility once; repeating the same value raises nothing.
                this._GTCVisibility = value;
                this.Notify("GTCVisibility");


            }
        }

        public Visibility GTDVisibility
        {
            get
            {
                return this._GTDVisibility;
            }
            set
            {
                if (this._GTDVisibility == value)
                {
                    return;
                }
                this._GTDVisibility = value;
                this.Notify("GTDVisibility");

            }
        }

        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                // Assigning here raises no PropertyChanged, so bindings on dataobj do not see the
                // replacement until they read the property again.
                this._dataobj = value;
            }
        }

    }
}
