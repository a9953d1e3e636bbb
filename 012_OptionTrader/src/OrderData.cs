using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// One strategy leg or order-ticket row: the contract and its quote, IVs and Greeks (display texts), the
    /// side and quantity, the position it stands for, the order settings of the ticket (order type, price
    /// type, time in force, open/close, iceberg) and the core's greeks list of the leg.
    /// Visibilities are kept as the int of their System.Windows.Visibility value.
    /// </summary>
    public class OrderData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void PriceChanged_InsEventHandler();
        /// <summary>Raised when the row's price or limit price changes (the ticket then works out the cost again).</summary>
        public event PriceChanged_InsEventHandler PriceChanged_Ins;

        public void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Side 1 buy, 2 sell; strike 0 takes the strike from the symbol; position is the signed quantity held
        /// (a position row), group the leg's group in the strategy.
        /// </summary>
        public OrderData(string symbol, string name, string securityName, int side, string price, string avgPrice,
            decimal strike, string strikePrice_SetPRIADJ, string callPut, string endDate, string iv, string biv, string siv,
            string delta, string gamma, string theta, string vega, string bid, string ask, string tradingPrice,
            int bidVolume, int askVolume, int position, string referencePrice, bool isDetail, string strategyNo,
            string hv20, string piv, int group = 0)
        {
            _Symbol = symbol; _Name = name; _SecurityName = securityName; _Side = side; _Price = price; _AvgPrice = avgPrice;
            strikePrice = strike; _StrikePrice_SetPRIADJ = strikePrice_SetPRIADJ; _CallPut = callPut; _EndDate = endDate;
            _IV = iv; _BIV = biv; _SIV = siv; _Delta = delta; _Gamma = gamma; _Theta = theta; _Vega = vega;
            _Bid = bid; _Ask = ask; _TradingPrice = tradingPrice; _BidVolume = bidVolume; _AskVolume = askVolume;
            _Position = position; _ReferencePrice = referencePrice; _IsDetail = isDetail; _StrategyNo = strategyNo;
            _HV20 = hv20; _PIV = piv; _Group = group;
        }

        private decimal strikePrice;

        /// <summary>The strike given, else the one the symbol ends with ("...C.22500", or "...C.25.5" split in two).</summary>
        public decimal GetStrikePrice()
        {
            if (strikePrice != 0)
                return strikePrice;
            string[] parts = (Symbol ?? "").Split('.');
            decimal strike;
            if (parts.Length > 6 && decimal.TryParse(parts.Length > 7 ? parts[6] + "." + parts[7] : parts[6], out strike))
                return strike;
            return 0;
        }

        /// <summary>The contract's point value, as the instrument gives it.</summary>
        public string PointValue { get { return QuasaVan.Util.GetInstrumentInfo(Symbol).PointValue; } }

        private int _Side;
        public int Side { get { return _Side; } set { if (_Side == value) return; _Side = value; Notify("Side"); NotifyShown(); } }
        private int _Qty;
        public int Qty { get { return _Qty; } set { if (_Qty == value) return; _Qty = value; Notify("Qty"); NotifyShown(); } }
        private int _Position;
        /// <summary>The signed quantity held (a position row), and the same as text ("" for none).</summary>
        public int Position { get { return _Position; } set { if (_Position == value) return; _Position = value; Notify("Position"); Notify("PositionString"); NotifyShown(); } }
        public string PositionString { get { return Position == 0 ? "" : Position.ToString(); } }
        private string _Delta = "";
        public string Delta { get { return _Delta; } set { if (_Delta == value) return; _Delta = value; Notify("Delta"); Notify("ShowDelta"); } }
        private string _Gamma = "";
        public string Gamma { get { return _Gamma; } set { if (_Gamma == value) return; _Gamma = value; Notify("Gamma"); Notify("ShowGamma"); } }
        private string _Theta = "";
        public string Theta { get { return _Theta; } set { if (_Theta == value) return; _Theta = value; Notify("Theta"); Notify("ShowTheta"); } }
        private string _Vega = "";
        public string Vega { get { return _Vega; } set { if (_Vega == value) return; _Vega = value; Notify("Vega"); Notify("ShowVega"); } }
        private string _Price = "";
        public string Price { get { return _Price; } set { if (_Price == value) return; _Price = value; Notify("Price"); PriceChanged(); } }
        private string _LimitPrice = "";
        public string LimitPrice { get { return _LimitPrice; } set { if (_LimitPrice == value) return; _LimitPrice = value; Notify("LimitPrice"); PriceChanged(); } }

        /// <summary>The leg's Greeks for its whole size: the Greek x (signed quantity + position); "" where the Greek is none.</summary>
        public string ShowDelta { get { return Shown(Delta, Common.frac_Delta); } }
        public string ShowGamma { get { return Shown(Gamma, Common.frac_Gamma); } }
        public string ShowTheta { get { return Shown(Theta, Common.frac_Theta); } }
        public string ShowVega { get { return Shown(Vega, Common.frac_Vega); } }

        private string Shown(string greek, int digits)
        {
            decimal value;
            if (!decimal.TryParse(greek, out value))
                return "";
            return (value * ((Side == 2 ? -Qty : Qty) + Position)).ToString("F" + digits);
        }

        private void NotifyShown()
        {
            Notify("ShowDelta");
            Notify("ShowGamma");
            Notify("ShowTheta");
            Notify("ShowVega");
        }

        private void PriceChanged()
        {
            PriceChanged_InsEventHandler handler = PriceChanged_Ins;
            if (handler != null)
                handler();
        }

        /// <summary>The core's greeks of the leg (values per price level, in the core's slot order).</summary>
        public List<decimal> GreeksList { get; set; }
        /// <summary>The objects the row stands for: the row itself, a spread's legs, the spread row of a leg.</summary>
        public object dataobj { get; set; }
        public object dataobj2 { get; set; }
        public object dataobj_spread { get; set; }

        private List<ComboBoxItem> orderTypeList;
        /// <summary>The ticket's order types (Tag: QuasaVan.OrderTypeDefineEX), made on first use.</summary>
        public List<ComboBoxItem> OrderTypeList
        {
            get
            {
                if (orderTypeList == null)
                {
                    orderTypeList = new List<ComboBoxItem>();
                    foreach (QuasaVan.OrderTypeDefineEX type in new[] { QuasaVan.OrderTypeDefineEX.MARKET, QuasaVan.OrderTypeDefineEX.LIMIT, QuasaVan.OrderTypeDefineEX.STOP, QuasaVan.OrderTypeDefineEX.STOP_LIMIT })
                        orderTypeList.Add(new ComboBoxItem { Content = type.ToString().Replace('_', ' '), Tag = ((int)type).ToString() });
                }
                return orderTypeList;
            }
            set { orderTypeList = value; Notify("OrderTypeList"); }
        }

        /// <summary>
        /// Sets the order type from the ticket's price type (OrderType2: 0 limit, 1 hit, 2 join, 3 mid, 4
        /// market): market for 4, limit for the others; a market order has no limit price and no ROD, and
        /// only a typed limit price may be edited.
        /// </summary>
        public void ChangeOrderTypeByOrderType2()
        {
            bool market = OrderType2 == 4;
            OrderType = market ? (int)QuasaVan.OrderTypeDefineEX.MARKET : (int)QuasaVan.OrderTypeDefineEX.LIMIT;
            OrderTypeIndex = market ? 0 : 1;
            LimitPriceVisibility = market ? Visibility.Collapsed : Visibility.Visible;
            RODVisibility = market ? Visibility.Collapsed : Visibility.Visible;
            if (market && TimeInForce == (int)QuasaVan.TimeInForceDefineEX.ROD)
                TimeInForce = (int)QuasaVan.TimeInForceDefineEX.IOC;
            EnableLimitPrice = OrderType2 == 0;
        }

        /// <summary>
        /// Sets the limit price the price type shows (show): hit takes the other side's price (the ask to buy,
        /// the bid to sell), join this side's, mid the middle price; a typed limit price is filled from the hit
        /// price (else the last price) only while it is empty and fillEmpty is set.
        /// </summary>
        public void SetShowPrice(bool show, bool fillEmpty = true)
        {
            if (!show)
                return;
            string hit = Side == 2 ? Bid : Ask, join = Side == 2 ? Ask : Bid;
            if (OrderType2 == 1)
                LimitPrice = hit;
            else if (OrderType2 == 2)
                LimitPrice = join;
            else if (OrderType2 == 3)
                LimitPrice = Mid;
            else if (OrderType2 == 0 && fillEmpty && LimitPrice == "")
                LimitPrice = hit != "" ? hit : TradingPrice;
        }

        private string _Symbol = "";
        public string Symbol { get { return _Symbol; } set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol"); } }
        private string _Name = "";
        public string Name { get { return _Name; } set { if (_Name == value) return; _Name = value; Notify("Name"); } }
        private string _SecurityName = "";
        public string SecurityName { get { return _SecurityName; } set { if (_SecurityName == value) return; _SecurityName = value; Notify("SecurityName"); } }
        private string _AvgPrice = "";
        public string AvgPrice { get { return _AvgPrice; } set { if (_AvgPrice == value) return; _AvgPrice = value; Notify("AvgPrice"); } }
        private string _StrikePrice_SetPRIADJ = "";
        public string StrikePrice_SetPRIADJ { get { return _StrikePrice_SetPRIADJ; } set { if (_StrikePrice_SetPRIADJ == value) return; _StrikePrice_SetPRIADJ = value; Notify("StrikePrice_SetPRIADJ"); } }
        private string _StrikePrice_SetPRIADJ_A = "";
        public string StrikePrice_SetPRIADJ_A { get { return _StrikePrice_SetPRIADJ_A; } set { if (_StrikePrice_SetPRIADJ_A == value) return; _StrikePrice_SetPRIADJ_A = value; Notify("StrikePrice_SetPRIADJ_A"); } }
        private string _StrikePrice_SetPRIADJ_B = "";
        public string StrikePrice_SetPRIADJ_B { get { return _StrikePrice_SetPRIADJ_B; } set { if (_StrikePrice_SetPRIADJ_B == value) return; _StrikePrice_SetPRIADJ_B = value; Notify("StrikePrice_SetPRIADJ_B"); } }
        private string _CallPut = "";
        public string CallPut { get { return _CallPut; } set { if (_CallPut == value) return; _CallPut = value; Notify("CallPut"); } }
        private string _EndDate = "";
        public string EndDate { get { return _EndDate; } set { if (_EndDate == value) return; _EndDate = value; Notify("EndDate"); } }
        private string _IV = "";
        public string IV { get { return _IV; } set { if (_IV == value) return; _IV = value; Notify("IV"); } }
        private string _BIV = "";
        public string BIV { get { return _BIV; } set { if (_BIV == value) return; _BIV = value; Notify("BIV"); } }
        private string _SIV = "";
        public string SIV { get { return _SIV; } set { if (_SIV == value) return; _SIV = value; Notify("SIV"); } }
        private string _PIV = "";
        public string PIV { get { return _PIV; } set { if (_PIV == value) return; _PIV = value; Notify("PIV"); } }
        private string _HV20 = "";
        public string HV20 { get { return _HV20; } set { if (_HV20 == value) return; _HV20 = value; Notify("HV20"); } }
        private string _Bid = "";
        public string Bid { get { return _Bid; } set { if (_Bid == value) return; _Bid = value; Notify("Bid"); } }
        private string _Ask = "";
        public string Ask { get { return _Ask; } set { if (_Ask == value) return; _Ask = value; Notify("Ask"); } }
        private string _Mid = "";
        public string Mid { get { return _Mid; } set { if (_Mid == value) return; _Mid = value; Notify("Mid"); } }
        private string _TradingPrice = "";
        public string TradingPrice { get { return _TradingPrice; } set { if (_TradingPrice == value) return; _TradingPrice = value; Notify("TradingPrice"); } }
        private string _ReferencePrice = "";
        public string ReferencePrice { get { return _ReferencePrice; } set { if (_ReferencePrice == value) return; _ReferencePrice = value; Notify("ReferencePrice"); } }
        private string _UpperLimitPrice = "";
        public string UpperLimitPrice { get { return _UpperLimitPrice; } set { if (_UpperLimitPrice == value) return; _UpperLimitPrice = value; Notify("UpperLimitPrice"); } }
        private string _LowerLimitPrice = "";
        public string LowerLimitPrice { get { return _LowerLimitPrice; } set { if (_LowerLimitPrice == value) return; _LowerLimitPrice = value; Notify("LowerLimitPrice"); } }
        private string _Theory = "";
        public string Theory { get { return _Theory; } set { if (_Theory == value) return; _Theory = value; Notify("Theory"); } }
        private string _Margin = "";
        public string Margin { get { return _Margin; } set { if (_Margin == value) return; _Margin = value; Notify("Margin"); } }
        private int _BidVolume;
        public int BidVolume { get { return _BidVolume; } set { if (_BidVolume == value) return; _BidVolume = value; Notify("BidVolume"); } }
        private int _AskVolume;
        public int AskVolume { get { return _AskVolume; } set { if (_AskVolume == value) return; _AskVolume = value; Notify("AskVolume"); } }
        private string _StrategyNo = "";
        public string StrategyNo { get { return _StrategyNo; } set { if (_StrategyNo == value) return; _StrategyNo = value; Notify("StrategyNo"); } }
        private int _Group;
        public int Group { get { return _Group; } set { if (_Group == value) return; _Group = value; Notify("Group"); } }
        private bool _IsDetail;
        public bool IsDetail { get { return _IsDetail; } set { if (_IsDetail == value) return; _IsDetail = value; Notify("IsDetail"); } }
        private bool _IsAnalysis = true;
        public bool IsAnalysis { get { return _IsAnalysis; } set { if (_IsAnalysis == value) return; _IsAnalysis = value; Notify("IsAnalysis"); } }
        private bool _IsOrderBox;
        public bool IsOrderBox { get { return _IsOrderBox; } set { if (_IsOrderBox == value) return; _IsOrderBox = value; Notify("IsOrderBox"); } }
        private bool _IsSpread;
        public bool IsSpread { get { return _IsSpread; } set { if (_IsSpread == value) return; _IsSpread = value; Notify("IsSpread"); } }
        private int _IndexCallPut;
        public int IndexCallPut { get { return _IndexCallPut; } set { if (_IndexCallPut == value) return; _IndexCallPut = value; Notify("IndexCallPut"); } }
        private int _OrderQty;
        public int OrderQty { get { return _OrderQty; } set { if (_OrderQty == value) return; _OrderQty = value; Notify("OrderQty"); } }
        private int _QtyMin = 1;
        public int QtyMin { get { return _QtyMin; } set { if (_QtyMin == value) return; _QtyMin = value; Notify("QtyMin"); } }
        private int _QtyMax = 9999;
        public int QtyMax { get { return _QtyMax; } set { if (_QtyMax == value) return; _QtyMax = value; Notify("QtyMax"); } }
        private int _QtyIncrement = 1;
        public int QtyIncrement { get { return _QtyIncrement; } set { if (_QtyIncrement == value) return; _QtyIncrement = value; Notify("QtyIncrement"); } }
        private int _OrderType = 2;
        public int OrderType { get { return _OrderType; } set { if (_OrderType == value) return; _OrderType = value; Notify("OrderType"); } }
        private int _OrderType2;
        public int OrderType2 { get { return _OrderType2; } set { if (_OrderType2 == value) return; _OrderType2 = value; Notify("OrderType2"); } }
        private int _OrderTypeIndex = 1;
        public int OrderTypeIndex { get { return _OrderTypeIndex; } set { if (_OrderTypeIndex == value) return; _OrderTypeIndex = value; Notify("OrderTypeIndex"); } }
        private int _TimeInForce = 1;
        public int TimeInForce { get { return _TimeInForce; } set { if (_TimeInForce == value) return; _TimeInForce = value; Notify("TimeInForce"); } }
        private int _PositionEffect = 4;
        public int PositionEffect { get { return _PositionEffect; } set { if (_PositionEffect == value) return; _PositionEffect = value; Notify("PositionEffect"); } }
        private int _PositionIndex;
        public int PositionIndex { get { return _PositionIndex; } set { if (_PositionIndex == value) return; _PositionIndex = value; Notify("PositionIndex"); } }
        private string _StopPrice = "";
        public string StopPrice { get { return _StopPrice; } set { if (_StopPrice == value) return; _StopPrice = value; Notify("StopPrice"); } }
        private bool _EnableBuySell = true;
        public bool EnableBuySell { get { return _EnableBuySell; } set { if (_EnableBuySell == value) return; _EnableBuySell = value; Notify("EnableBuySell"); } }
        private bool _EnableOrderType2 = true;
        public bool EnableOrderType2 { get { return _EnableOrderType2; } set { if (_EnableOrderType2 == value) return; _EnableOrderType2 = value; Notify("EnableOrderType2"); } }
        private bool _EnableOrderType2ComboBox = true;
        public bool EnableOrderType2ComboBox { get { return _EnableOrderType2ComboBox; } set { if (_EnableOrderType2ComboBox == value) return; _EnableOrderType2ComboBox = value; Notify("EnableOrderType2ComboBox"); } }
        private bool _EnableLimitPrice = true;
        public bool EnableLimitPrice { get { return _EnableLimitPrice; } set { if (_EnableLimitPrice == value) return; _EnableLimitPrice = value; Notify("EnableLimitPrice"); } }
        private bool _CanUseIceberg;
        public bool CanUseIceberg { get { return _CanUseIceberg; } set { if (_CanUseIceberg == value) return; _CanUseIceberg = value; Notify("CanUseIceberg"); } }
        private bool _EnableIceberg;
        public bool EnableIceberg { get { return _EnableIceberg; } set { if (_EnableIceberg == value) return; _EnableIceberg = value; Notify("EnableIceberg"); } }
        private bool _EnableIcebergChain;
        public bool EnableIcebergChain { get { return _EnableIcebergChain; } set { if (_EnableIcebergChain == value) return; _EnableIcebergChain = value; Notify("EnableIcebergChain"); } }
        private int _DiscloseQty;
        public int DiscloseQty { get { return _DiscloseQty; } set { if (_DiscloseQty == value) return; _DiscloseQty = value; Notify("DiscloseQty"); } }
        private int _DiscloseQtyMin;
        public int DiscloseQtyMin { get { return _DiscloseQtyMin; } set { if (_DiscloseQtyMin == value) return; _DiscloseQtyMin = value; Notify("DiscloseQtyMin"); } }
        private int _DiscloseQtyMax = 9999;
        public int DiscloseQtyMax { get { return _DiscloseQtyMax; } set { if (_DiscloseQtyMax == value) return; _DiscloseQtyMax = value; Notify("DiscloseQtyMax"); } }
        private int _DiscloseQtyIncrement = 1;
        public int DiscloseQtyIncrement { get { return _DiscloseQtyIncrement; } set { if (_DiscloseQtyIncrement == value) return; _DiscloseQtyIncrement = value; Notify("DiscloseQtyIncrement"); } }
        private int _DiscloseQtyType;
        public int DiscloseQtyType { get { return _DiscloseQtyType; } set { if (_DiscloseQtyType == value) return; _DiscloseQtyType = value; Notify("DiscloseQtyType"); } }
        private int _IcebergVisibility = 2;
        public Visibility IcebergVisibility { get { return (Visibility)_IcebergVisibility; } set { if (_IcebergVisibility == (int)value) return; _IcebergVisibility = (int)value; Notify("IcebergVisibility"); } }
        private int _LimitPriceVisibility;
        public Visibility LimitPriceVisibility { get { return (Visibility)_LimitPriceVisibility; } set { if (_LimitPriceVisibility == (int)value) return; _LimitPriceVisibility = (int)value; Notify("LimitPriceVisibility"); } }
        private int _PriceVisibility;
        public Visibility PriceVisibility { get { return (Visibility)_PriceVisibility; } set { if (_PriceVisibility == (int)value) return; _PriceVisibility = (int)value; Notify("PriceVisibility"); } }
        private int _OrderTypeVisibility;
        public Visibility OrderTypeVisibility { get { return (Visibility)_OrderTypeVisibility; } set { if (_OrderTypeVisibility == (int)value) return; _OrderTypeVisibility = (int)value; Notify("OrderTypeVisibility"); } }
        private int _TimeInForceVisibility;
        public Visibility TimeInForceVisibility { get { return (Visibility)_TimeInForceVisibility; } set { if (_TimeInForceVisibility == (int)value) return; _TimeInForceVisibility = (int)value; Notify("TimeInForceVisibility"); } }
        private int _PositionEffectVisibility;
        public Visibility PositionEffectVisibility { get { return (Visibility)_PositionEffectVisibility; } set { if (_PositionEffectVisibility == (int)value) return; _PositionEffectVisibility = (int)value; Notify("PositionEffectVisibility"); } }
        private int _RODVisibility;
        public Visibility RODVisibility { get { return (Visibility)_RODVisibility; } set { if (_RODVisibility == (int)value) return; _RODVisibility = (int)value; Notify("RODVisibility"); } }
        private int _IOCVisibility;
        public Visibility IOCVisibility { get { return (Visibility)_IOCVisibility; } set { if (_IOCVisibility == (int)value) return; _IOCVisibility = (int)value; Notify("IOCVisibility"); } }
        private int _FOKVisibility;
        public Visibility FOKVisibility { get { return (Visibility)_FOKVisibility; } set { if (_FOKVisibility == (int)value) return; _FOKVisibility = (int)value; Notify("FOKVisibility"); } }
        private int _OrderType2Visibility_HIT;
        public Visibility OrderType2Visibility_HIT { get { return (Visibility)_OrderType2Visibility_HIT; } set { if (_OrderType2Visibility_HIT == (int)value) return; _OrderType2Visibility_HIT = (int)value; Notify("OrderType2Visibility_HIT"); } }
        private int _OrderType2Visibility_JOIN;
        public Visibility OrderType2Visibility_JOIN { get { return (Visibility)_OrderType2Visibility_JOIN; } set { if (_OrderType2Visibility_JOIN == (int)value) return; _OrderType2Visibility_JOIN = (int)value; Notify("OrderType2Visibility_JOIN"); } }
        private int _OrderType2Visibility_MID;
        public Visibility OrderType2Visibility_MID { get { return (Visibility)_OrderType2Visibility_MID; } set { if (_OrderType2Visibility_MID == (int)value) return; _OrderType2Visibility_MID = (int)value; Notify("OrderType2Visibility_MID"); } }
    }
}
