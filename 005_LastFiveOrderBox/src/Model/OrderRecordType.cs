namespace LastFiveOrderBox.Model
{
    /// <summary>The side of an order record, as ForegroundColorConverter colours it.</summary>
    public enum OrderRecordType
    {
        Buy = 1, Sell = 2
    }
}
