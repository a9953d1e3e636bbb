namespace NewOrderBox
{
    /// <summary>
    /// Order types of the order objects (NOPStock, NOPFutOpt), numbered as the order-type tags the ticket's
    /// combo box uses: MARKET 1, LIMIT 2, STOP 3, STPLMT 4, TSTOP 5, TSTPLMT 6, MIT 7, LIT 8, HIT 10, JOIN 11,
    /// DTS 12, DTSL 13, mid 15, BST..MTL 20-24 (sent with price "0"), and the ticket's own quote-priced types
    /// 499 (opposite side), 599 (own side), 699 (last price).
    /// </summary>
    public enum NOP_OrderType
    {
        Market = 1,
        Limit = 2,
        StopMarket = 3,
        StopLimit = 4,
        TouchToMarket = 5,
        StopLimitToMarket = 6,
        TouchToQuote = 7,
        QuoteStopLimit = 8,
        HitPrice = 10,
        JoinPrice = 11,
        QuoteTouchToMarket = 12,
        QuoteStopLimitToMarket = 13,
        MarketToLimit = 15,
        Mid = 20,
        Spread = 21,
        Conditional = 22,
        NetNetSys = 23,
        NetNet = 24,
        MarketAtHitPrice = 499,
        MarketAtJoinPrice = 599,
        MarketAtLastPrice = 699
    }

    public enum NOP_Side
    {
        Buy = 1,
        Sell = 2
    }

    /// <summary>The price a touch or stop condition watches.</summary>
    public enum NOP_TouchField
    {
        LastSalePrice = 1
    }

    /// <summary>The watched price must fall to (Less) or rise to (Greater) the touch price.</summary>
    public enum NOP_TouchCondition
    {
        Less = 1,
        Greater = 2
    }

    /// <summary>Order sockets of NewOrder2: 9 futures and options (NOPFutOpt); stock orders go to 8.</summary>
    public enum SocketType
    {
        FUTOPT = 9
    }
}
