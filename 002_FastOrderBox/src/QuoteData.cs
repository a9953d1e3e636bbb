// The ladder row (FOrderBox.Listdata): one price with its depth, trades, marks, own working orders and the
// colour codes the view reads. The part's own view-model; each setter notifies only on a
// change, as OrderData's do.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace FastOrderBox
{
    /// <summary>
    /// Every property stores its value in a plain backing field and writes it only through Set, so
    /// a bound view hears of a change only when the value really differs. A fresh row has empty
    /// texts, zero numbers and codes, Arrow cursors and zero-width columns until someone fills it.
    /// The event is raised on whatever thread assigns the property, because Set does not marshal to
    /// the UI thread.
    /// </summary>
    public class QuoteData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised synchronously from inside the property setter, after the new value is stored.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills name with the calling property's name, so each setter passes only its
        /// field and the value. A caller outside a property setter must pass name explicitly, or
        /// the event reports that caller's member name instead.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // The default comparer compares strings by content, so assigning "12" to a cell that
            // already holds "12" raises nothing. For double it uses Equals, which treats NaN as
            // equal to NaN, so assigning NaN twice in a row notifies only once.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            // The field is stored before the event is raised, so a handler that reads the property
            // back sees the new value.
            field = value;
            // With no binding attached, the value is still kept; only the notification is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>The price as the API carries it (scaled by 10^10); long.MinValue for a blank row.</summary>
        private long _PriceLong = long.MinValue;
        /// <summary>
        /// With the 10^10 scale, a price of 12.5 is held as 125000000000. Because the field starts
        /// at long.MinValue, a newly created row counts as blank until a price is assigned, and
        /// assigning long.MinValue to a blank row raises nothing.
        /// </summary>
        public long PriceLong { get { return _PriceLong; } set { Set(ref _PriceLong, value); } }

        /// <summary>Display texts; Price is "" for a blank row and "  " for the totals row.</summary>
        private string _Symbol = "";
        /// <summary>
        /// Symbol and the texts below all start as "", so an unset cell shows empty and assigning
        /// "" to it sends no notification.
        /// </summary>
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value); } }
        private string _Price = "";
        public string Price { get { return _Price; } set { Set(ref _Price, value); } }
        private string _PriceF = "";
        public string PriceF { get { return _PriceF; } set { Set(ref _PriceF, value); } }
        private string _PriceB = "";
        public string PriceB { get { return _PriceB; } set { Set(ref _PriceB, value); } }
        private string _Alert = "";
        public string Alert { get { return _Alert; } set { Set(ref _Alert, value); } }
        /// <summary>
        /// Bid through BuyMatch2 are display texts only; the row does no arithmetic on them.
        /// Whoever fills the row formats each one, and each one notifies independently when its
        /// text changes.
        /// </summary>
        private string _Bid = "";
        public string Bid { get { return _Bid; } set { Set(ref _Bid, value); } }
        private string _Ask = "";
        public string Ask { get { return _Ask; } set { Set(ref _Ask, value); } }
        private string _BidCount = "";
        public string BidCount { get { return _BidCount; } set { Set(ref _BidCount, value); } }
        private string _AskCount = "";
        public string AskCount { get { return _AskCount; } set { Set(ref _AskCount, value); } }
        private string _BidSnapShot = "";
        public string BidSnapShot { get { return _BidSnapShot; } set { Set(ref _BidSnapShot, value); } }
        private string _AskSnapShot = "";
        public string AskSnapShot { get { return _AskSnapShot; } set { Set(ref _AskSnapShot, value); } }
        private string _CurrentTradesBid = "";
        public string CurrentTradesBid { get { return _CurrentTradesBid; } set { Set(ref _CurrentTradesBid, value); } }
        private string _CurrentTradesAsk = "";
        public string CurrentTradesAsk { get { return _CurrentTradesAsk; } set { Set(ref _CurrentTradesAsk, value); } }
        private string _PricebyVol = "";
        public string PricebyVol { get { return _PricebyVol; } set { Set(ref _PricebyVol, value); } }
        private string _PriceVolBid = "";
        public string PriceVolBid { get { return _PriceVolBid; } set { Set(ref _PriceVolBid, value); } }
        private string _PriceVolAsk = "";
        public string PriceVolAsk { get { return _PriceVolAsk; } set { Set(ref _PriceVolAsk, value); } }
        private string _TradeVolume = "";
        public string TradeVolume { get { return _TradeVolume; } set { Set(ref _TradeVolume, value); } }
        private string _TradeQuantityString = "";
        public string TradeQuantityString { get { return _TradeQuantityString; } set { Set(ref _TradeQuantityString, value); } }
        private string _BuyL = "";
        public string BuyL { get { return _BuyL; } set { Set(ref _BuyL, value); } }
        private string _BuyS = "";
        public string BuyS { get { return _BuyS; } set { Set(ref _BuyS, value); } }
        private string _BuySL = "";
        public string BuySL { get { return _BuySL; } set { Set(ref _BuySL, value); } }
        private string _SellL = "";
        public string SellL { get { return _SellL; } set { Set(ref _SellL, value); } }
        private string _SellS = "";
        public string SellS { get { return _SellS; } set { Set(ref _SellS, value); } }
        private string _SellSL = "";
        public string SellSL { get { return _SellSL; } set { Set(ref _SellSL, value); } }
        private string _BuyWork = "";
        public string BuyWork { get { return _BuyWork; } set { Set(ref _BuyWork, value); } }
        private string _BuyWork2 = "";
        public string BuyWork2 { get { return _BuyWork2; } set { Set(ref _BuyWork2, value); } }
        private string _BuyMatch = "";
        public string BuyMatch { get { return _BuyMatch; } set { Set(ref _BuyMatch, value); } }
        private string _BuyMatch2 = "";
        public string BuyMatch2 { get { return _BuyMatch2; } set { Set(ref _BuyMatch2, value); } }

        /// <summary>
        /// The whole-number fields start at 0, so setting 0 on a fresh row raises no change; the
        /// row itself never relates one of these values to another.
        /// </summary>
        private int _TradeQuantity;
        public int TradeQuantity { get { return _TradeQuantity; } set { Set(ref _TradeQuantity, value); } }
        private int _FlagOfBuySell;
        public int FlagOfBuySell { get { return _FlagOfBuySell; } set { Set(ref _FlagOfBuySell, value); } }
        private int _MarketMax;
        public int MarketMax { get { return _MarketMax; } set { Set(ref _MarketMax, value); } }
        private int _CurrentTradesMax;
        public int CurrentTradesMax { get { return _CurrentTradesMax; } set { Set(ref _CurrentTradesMax, value); } }
        private int _PricebyVolMax;
        public int PricebyVolMax { get { return _PricebyVolMax; } set { Set(ref _PricebyVolMax, value); } }
        private int _PriceVolMax;
        public int PriceVolMax { get { return _PriceVolMax; } set { Set(ref _PriceVolMax, value); } }

        /// <summary>
        /// The ratio fields start at 0.0 and are stored exactly as given; the row does not clamp
        /// them to any range.
        /// </summary>
        private double _BidMarketRatio;
        public double BidMarketRatio { get { return _BidMarketRatio; } set { Set(ref _BidMarketRatio, value); } }
        private double _AskMarketRatio;
        public double AskMarketRatio { get { return _AskMarketRatio; } set { Set(ref _AskMarketRatio, value); } }
        private double _BidMarketRatio2;
        public double BidMarketRatio2 { get { return _BidMarketRatio2; } set { Set(ref _BidMarketRatio2, value); } }
        private double _AskMarketRatio2;
        public double AskMarketRatio2 { get { return _AskMarketRatio2; } set { Set(ref _AskMarketRatio2, value); } }
        private double _BidProfileRatio;
        public double BidProfileRatio { get { return _BidProfileRatio; } set { Set(ref _BidProfileRatio, value); } }
        private double _AskProfileRatio;
        public double AskProfileRatio { get { return _AskProfileRatio; } set { Set(ref _AskProfileRatio, value); } }
        private double _BidCurrentTradesRatio;
        public double BidCurrentTradesRatio { get { return _BidCurrentTradesRatio; } set { Set(ref _BidCurrentTradesRatio, value); } }
        private double _AskCurrentTradesRatio;
        public double AskCurrentTradesRatio { get { return _AskCurrentTradesRatio; } set { Set(ref _AskCurrentTradesRatio, value); } }

        /// <summary>Colour codes of the shared colour table (see Defines.cs).</summary>
        private int _Color_AlertBack;
        /// <summary>
        /// The row holds only the integer code, not a colour; the view translates the code through
        /// the shared table. Every code starts at 0, so a row that is never coloured shows whatever
        /// entry 0 of that table is.
        /// </summary>
        public int Color_AlertBack { get { return _Color_AlertBack; } set { Set(ref _Color_AlertBack, value); } }
        private int _Color_AlertFront;
        public int Color_AlertFront { get { return _Color_AlertFront; } set { Set(ref _Color_AlertFront, value); } }
        private int _Color_AlertHighlight;
        public int Color_AlertHighlight { get { return _Color_AlertHighlight; } set { Set(ref _Color_AlertHighlight, value); } }
        private int _Color_AlertHistogramAsk;
        public int Color_AlertHistogramAsk { get { return _Color_AlertHistogramAsk; } set { Set(ref _Color_AlertHistogramAsk, value); } }
        private int _Color_AlertHistogramBid;
        public int Color_AlertHistogramBid { get { return _Color_AlertHistogramBid; } set { Set(ref _Color_AlertHistogramBid, value); } }
        private int _Color_Ask;
        public int Color_Ask { get { return _Color_Ask; } set { Set(ref _Color_Ask, value); } }
        private int _Color_Bid;
        public int Color_Bid { get { return _Color_Bid; } set { Set(ref _Color_Bid, value); } }
        private int _Color_CenterLine;
        public int Color_CenterLine { get { return _Color_CenterLine; } set { Set(ref _Color_CenterLine, value); } }
        private int _Color_Down;
        public int Color_Down { get { return _Color_Down; } set { Set(ref _Color_Down, value); } }
        private int _Color_MarketAskHistogram;
        public int Color_MarketAskHistogram { get { return _Color_MarketAskHistogram; } set { Set(ref _Color_MarketAskHistogram, value); } }
        private int _Color_MarketBidHistogram;
        public int Color_MarketBidHistogram { get { return _Color_MarketBidHistogram; } set { Set(ref _Color_MarketBidHistogram, value); } }
        private int _Color_OrderBack;
        public int Color_OrderBack { get { return _Color_OrderBack; } set { Set(ref _Color_OrderBack, value); } }
        private int _Color_OrderBackAsk;
        public int Color_OrderBackAsk { get { return _Color_OrderBackAsk; } set { Set(ref _Color_OrderBackAsk, value); } }
        private int _Color_OrderBackBid;
        public int Color_OrderBackBid { get { return _Color_OrderBackBid; } set { Set(ref _Color_OrderBackBid, value); } }
        private int _Color_OrderBackOCOAsk;
        public int Color_OrderBackOCOAsk { get { return _Color_OrderBackOCOAsk; } set { Set(ref _Color_OrderBackOCOAsk, value); } }
        private int _Color_OrderBackOCOBid;
        public int Color_OrderBackOCOBid { get { return _Color_OrderBackOCOBid; } set { Set(ref _Color_OrderBackOCOBid, value); } }
        private int _Color_OrderFrontAsk;
        public int Color_OrderFrontAsk { get { return _Color_OrderFrontAsk; } set { Set(ref _Color_OrderFrontAsk, value); } }
        private int _Color_OrderFrontBid;
        public int Color_OrderFrontBid { get { return _Color_OrderFrontBid; } set { Set(ref _Color_OrderFrontBid, value); } }
        private int _Color_Position_Long_Price;
        public int Color_Position_Long_Price { get { return _Color_Position_Long_Price; } set { Set(ref _Color_Position_Long_Price, value); } }
        private int _Color_Position_Short_Price;
        public int Color_Position_Short_Price { get { return _Color_Position_Short_Price; } set { Set(ref _Color_Position_Short_Price, value); } }
        private int _Color_Price;
        public int Color_Price { get { return _Color_Price; } set { Set(ref _Color_Price, value); } }
        private int _Color_Report;
        public int Color_Report { get { return _Color_Report; } set { Set(ref _Color_Report, value); } }
        private int _Color_Report2;
        public int Color_Report2 { get { return _Color_Report2; } set { Set(ref _Color_Report2, value); } }
        private int _Color_SnapshotBackAsk;
        public int Color_SnapshotBackAsk { get { return _Color_SnapshotBackAsk; } set { Set(ref _Color_SnapshotBackAsk, value); } }
        private int _Color_SnapshotBackBid;
        public int Color_SnapshotBackBid { get { return _Color_SnapshotBackBid; } set { Set(ref _Color_SnapshotBackBid, value); } }
        private int _Color_TAsk;
        public int Color_TAsk { get { return _Color_TAsk; } set { Set(ref _Color_TAsk, value); } }
        private int _Color_TBid;
        public int Color_TBid { get { return _Color_TBid; } set { Set(ref _Color_TBid, value); } }
        private int _Color_TPrice;
        public int Color_TPrice { get { return _Color_TPrice; } set { Set(ref _Color_TPrice, value); } }
        private int _Color_Up;
        public int Color_Up { get { return _Color_Up; } set { Set(ref _Color_Up, value); } }

        /// <summary>
        /// Each row carries its own cursors, so the view can show a different pointer over each
        /// area of a given price line. They start as Arrow.
        /// </summary>
        private Cursor _BuyCursor = Cursors.Arrow;
        public Cursor BuyCursor { get { return _BuyCursor; } set { Set(ref _BuyCursor, value); } }
        private Cursor _SellCursor = Cursors.Arrow;
        public Cursor SellCursor { get { return _SellCursor; } set { Set(ref _SellCursor, value); } }
        private Cursor _CenterCursor = Cursors.Arrow;
        public Cursor CenterCursor { get { return _CenterCursor; } set { Set(ref _CenterCursor, value); } }
        private Cursor _ChangePriceCursor = Cursors.Arrow;
        public Cursor ChangePriceCursor { get { return _ChangePriceCursor; } set { Set(ref _ChangePriceCursor, value); } }

        /// <summary>
        /// GridLength(0) is a zero-pixel width, so these columns stay collapsed on a row until a
        /// wider GridLength is assigned to them.
        /// </summary>
        private GridLength _ReportBuyLWidth = new GridLength(0);
        public GridLength ReportBuyLWidth { get { return _ReportBuyLWidth; } set { Set(ref _ReportBuyLWidth, value); } }
        private GridLength _ReportSellLWidth = new GridLength(0);
        public GridLength ReportSellLWidth { get { return _ReportSellLWidth; } set { Set(ref _ReportSellLWidth, value); } }
        private GridLength _Width_Position_Long = new GridLength(0);
        public GridLength Width_Position_Long { get { return _Width_Position_Long; } set { Set(ref _Width_Position_Long, value); } }
        private GridLength _Width_Position_Short = new GridLength(0);
        public GridLength Width_Position_Short { get { return _Width_Position_Short; } set { Set(ref _Width_Position_Short, value); } }
    }
}
