namespace TechOrder2
{
    /// <summary>Order types of the order objects (NOPFuture, NOPOption).</summary>
    public enum OrderType
    {
        Market = 1,
        Limit = 2,
        StopMarket = 3,
        StopLimit = 4
    }

    /// <summary>Times in force: 1 good for the day, 2 fill what can be filled at once, 3 all at once or nothing.</summary>
    public enum OrderTimeInForce
    {
        ROD = 1,
        IOC = 2,
        FOK = 3
    }

    /// <summary>Position effect: the core opens or closes by the account's position.</summary>
    public enum PositionEffectType
    {
        AutoOpenClose = 4
    }

    /// <summary>The kind of an order object, the first argument of the API's order calls.</summary>
    public enum SymbolType
    {
        Futures = 9,
        Options = 10
    }

    /// <summary>The quote field an alert order watches.</summary>
    public enum AlertPriceField
    {
        Trade = 1
    }
}
