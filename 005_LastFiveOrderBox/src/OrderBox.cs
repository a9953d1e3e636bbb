namespace LastFiveOrderBox
{
    /// <summary>
    /// Rows of the ten-row ladder (OrderBoxWindow.datas), top to bottom: the four prices above the best ask,
    /// the best ask, the best bid, the four prices below it. The quote handler writes Ask+1..Ask+4 ticks from
    /// nAsk1 down to nAsk4 and Bid-1..Bid-4 ticks from nBid4 up to nBid1, so each side's rows are consecutive.
    /// </summary>
    public enum OrderBox
    {
        nAsk4, nAsk3, nAsk2, nAsk1, Ask, Bid, nBid4, nBid3, nBid2, nBid1
    }

    /// <summary>
    /// Rows of the product information list (OrderBoxWindow.productInfoDatas), titled by the resources
    /// LastFiveOrderBox.Column.k1..k16 in this order. A trailing underscore is the previous day's value.
    /// </summary>
    public enum Sorting
    {
        TradingPrice, ChangeRange, Volume, Volume_, OpeningPrice, HighPrice, LowPrice, YClosedPrice,
        IV, HV, Delta, Gamma, Theta, Vega, OpenInterest, OpenInterest_
    }
}
