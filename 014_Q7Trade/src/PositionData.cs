/*
 * PositionData is one bindable position row, filled in one go by its constructor. The constructor
 * turns the side code and the unrealized PL into display text and a colour code. After that, each
 * property is set on its own and raises PropertyChanged only when its value changes. CalcCost
 * recomputes the PL text and colour from the row's quantity, trading price, average price and
 * side. It also uses the instrument's point value from Util.GetInstrumentInfo and the currency's
 * exchange rate from Util.GetCurrencyExchangeRate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using I4Framework;
using QuasaVan;

namespace Q7_Trade
{
    /// <summary>
    /// One position row: an account's holding in a symbol as the account manager keeps it (quantities,
    /// average prices, fee and margin as display text), with the quote and PL the quote feed adds.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same change-only notify helper as the ticket's: nothing is raised when the new value
        /// equals the stored one.
        /// </summary>
        private void Set<T>(ref T field, T value, string propName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// side is the position's side code ("1" long, "2" short); unrealizedPL is in money units
        /// (long.MinValue when unknown) and gives the first PL text.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tQty, int yQty, int sumBuyQty, int sumSellQty,
            string avgPrice, string buyAvgPrice, string sellAvgPrice, long unrealizedPL, string brokerID, string symbol, string currency,
            string accountName, string usedMargin, string fee, string strikePrice, string callPut, string settlementPrice,
            string prevSettlementPrice, string tradingPrice, string bid, string ask, int colorPL, bool btnEnable)
        {
            // Assigns fields directly rather than through the properties, so no PropertyChanged is
            // raised while the row is being built.
            _Account = account;
            _Product = product;
            int nSide;
            // A side that is empty or not an integer becomes 0, and LongShort is then "". Example:
            // "2" becomes 2 and gives "Short".
            _Side = int.TryParse(side, out nSide) ? nSide : 0;
            _LongShort = _Side == 1 ? "Long" : _Side == 2 ? "Short" : "";
            _Qty = qty;
            _TQty = tQty;
            _YQty = yQty;
            _SumBuyQty = sumBuyQty;
            _SumSellQty = sumSellQty;
            _AvgPrice = avgPrice;
            _BuyAvgPrice = buyAvgPrice;
            _SellAvgPrice = sellAvgPrice;
            // Known PL is shown with the "N" format in the current culture. For example, 12345
            // becomes "12,345.00" under en-US.
            _PL = unrealizedPL == long.MinValue ? "-" : ((double)unrealizedPL).ToString("N");
            // An unknown or zero PL keeps the colour the caller passed in; otherwise positive
            // gives 1 and negative gives 2. Example: -500 gives 2.
            _ColorPL = unrealizedPL == long.MinValue || unrealizedPL == 0 ? colorPL : unrealizedPL > 0 ? 1 : 2;
            _BrokerID = brokerID;
            _Symbol = symbol;
            _Currency = currency;
            _AccountName = accountName;
            _UsedMargin = usedMargin;
            _Fee = fee;
            _StrikePrice = strikePrice;
            _CallPut = callPut;
            _SettlementPrice = settlementPrice;
            _PrevSettlementPrice = prevSettlementPrice;
            _TradingPrice = tradingPrice;
            _Bid = bid;
            _Ask = ask;
            _BtnEnable = btnEnable;
        }

        /// <summary>
        /// _Future is not set by the constructor and stays null until Future is assigned. _IsShow
        /// starts false.
        /// </summary>
        private string _Account, _Product, _LongShort, _AvgPrice, _BuyAvgPrice, _SellAvgPrice, _PL, _BrokerID, _Symbol, _Currency, _AccountName,
            _UsedMargin, _Fee, _StrikePrice, _CallPut, _SettlementPrice, _PrevSettlementPrice, _TradingPrice, _Bid, _Ask, _Future;
        /// <summary>
        /// Colour codes other than _ColorPL are not set by the constructor and start at 0.
        /// </summary>
        private int _Side, _Qty, _TQty, _YQty, _SumBuyQty, _SumSellQty, _ColorPL, _ColorDayPL, _ColorSide, _ColorQty, _ColorAvgPrice;
        private bool _BtnEnable, _IsShow;

        public string Account { get { return _Account; } set { Set(ref _Account, value, "Account"); } }
        public string AccountName { get { return _AccountName; } set { Set(ref _AccountName, value, "AccountName"); } }
        public string BrokerID { get { return _BrokerID; } set { Set(ref _BrokerID, value, "BrokerID"); } }
        public string Product { get { return _Product; } set { Set(ref _Product, value, "Product"); } }
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value, "Symbol"); } }
        /// <summary>The option's underlying future, where one is subscribed for the row.</summary>
        public string Future { get { return _Future; } set { Set(ref _Future, value, "Future"); } }
        public string Currency { get { return _Currency; } set { Set(ref _Currency, value, "Currency"); } }
        public string LongShort { get { return _LongShort; } set { Set(ref _LongShort, value, "LongShort"); } }
        public int Side { get { return _Side; } set { Set(ref _Side, value, "Side"); } }
        public int Qty { get { return _Qty; } set { Set(ref _Qty, value, "Qty"); } }
        public int TQty { get { return _TQty; } set { Set(ref _TQty, value, "TQty"); } }
        public int YQty { get { return _YQty; } set { Set(ref _YQty, value, "YQty"); } }
        public int SumBuyQty { get { return _SumBuyQty; } set { Set(ref _SumBuyQty, value, "SumBuyQty"); } }
        public int SumSellQty { get { return _SumSellQty; } set { Set(ref _SumSellQty, value, "SumSellQty"); } }
        public string AvgPrice { get { return _AvgPrice; } set { Set(ref _AvgPrice, value, "AvgPrice"); } }
        public string BuyAvgPrice { get { return _BuyAvgPrice; } set { Set(ref _BuyAvgPrice, value, "BuyAvgPrice"); } }
        public string SellAvgPrice { get { return _SellAvgPrice; } set { Set(ref _SellAvgPrice, value, "SellAvgPrice"); } }
        public string TradingPrice { get { return _TradingPrice; } set { Set(ref _TradingPrice, value, "TradingPrice"); } }
        public string Bid { get { return _Bid; } set { Set(ref _Bid, value, "Bid"); } }
        public string Ask { get { return _Ask; } set { Set(ref _Ask, value, "Ask"); } }
        public string PL { get { return _PL; } set { Set(ref _PL, value, "PL"); } }
        public string Fee { get { return _Fee; } set { Set(ref _Fee, value, "Fee"); } }
        public string UsedMargin { get { return _UsedMargin; } set { Set(ref _UsedMargin, value, "UsedMargin"); } }
        public string StrikePrice { get { return _StrikePrice; } set { Set(ref _StrikePrice, value, "StrikePrice"); } }
        public string CallPut { get { return _CallPut; } set { Set(ref _CallPut, value, "CallPut"); } }
        public string SettlementPrice { get { return _SettlementPrice; } set { Set(ref _SettlementPrice, value, "SettlementPrice"); } }
        public string PrevSettlementPrice { get { return _PrevSettlementPrice; } set { Set(ref _PrevSettlementPrice, value, "PrevSettlementPrice"); } }
        /// <summary>Colour codes as AccountManager.getColorType gives them (0 flat, 1 up, 2 down).</summary>
        public int ColorPL { get { return _ColorPL; } set { Set(ref _ColorPL, value, "ColorPL"); } }
        public int ColorDayPL { get { return _ColorDayPL; } set { Set(ref _ColorDayPL, value, "ColorDayPL"); } }
        public int ColorSide { get { return _ColorSide; } set { Set(ref _ColorSide, value, "ColorSide"); } }
        public int ColorQty { get { return _ColorQty; } set { Set(ref _ColorQty, value, "ColorQty"); } }
        public int ColorAvgPrice { get { return _ColorAvgPrice; } set { Set(ref _ColorAvgPrice, value, "ColorAvgPrice"); } }
        /// <summary>Whether the row may be closed (its close button and keys).</summary>
        public bool BtnEnable { get { return _BtnEnable; } set { Set(ref _BtnEnable, value, "BtnEnable"); } }
        public bool IsShow { get { return _IsShow; } set { Set(ref _IsShow, value, "IsShow"); } }
        /// <summary>
        /// A plain auto-property: setting dataobj raises no PropertyChanged.
        /// </summary>
        public object dataobj { get; set; }

        /// <summary>
        /// Recomputes PL when the instrument's information (point value) changes: quantity × (last −
        /// average) × exchange rate × point value, negated for a short position. Without a point value
        /// PL says so; without a last or average price it is left as it is.
        /// </summary>
        public void CalcCost()
        {
            string pv = Util.GetInstrumentInfo(Symbol).PointValue;
            if (string.IsNullOrEmpty(pv))
            {
                // The localized "no multiplier" text comes from the resource key, with English as
                // the fallback. The colour resets to 0 (flat).
                PL = Func.GetResource("PositionReport.k00", "No multiplier").ToString();
                ColorPL = 0;
                return;
            }
            decimal last, avg, point, rate;
            // A zero quantity, or any price or point value that does not parse as a decimal in the
            // current culture, leaves PL and ColorPL untouched.
            if (Qty == 0 || !decimal.TryParse(TradingPrice, out last) || !decimal.TryParse(AvgPrice, out avg) || !decimal.TryParse(pv, out point))
                return;
            // Example: Qty 2, last 105, average 100, point value 50, Side 2 (short) gives 2 × 5 ×
            // 50 × −1 = −500.
            decimal pl = Qty * (last - avg) * point * (Side == 2 ? -1 : 1);
            // The rate is looked up under the key Currency + "/". It is applied only when it
            // parses and is above 0; otherwise PL stays in the instrument's own currency. Example:
            // a rate of 30 turns −500 into −15000.
            if (decimal.TryParse(Util.GetCurrencyExchangeRate(Currency + "/"), out rate) && rate > 0)
                pl *= rate;
            // Converted to double so the "N" format applies. −15000 shows as "-15,000.00" under
            // en-US.
            PL = ((double)pl).ToString("N");
            ColorPL = pl > 0 ? 1 : pl < 0 ? 2 : 0;
        }
    }
}
