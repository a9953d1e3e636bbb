namespace NorbeNor.Model
{
    /// <summary>
    /// 庫存部位. Deserialized from the gateway's JSON and passed as-is to COM clients through
    /// OnPositionUpdate; every field stays as the text received.
    /// </summary>
    public class Position
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public string Side { get; set; }
        public string Qty { get; set; }
        public string AvgPrice { get; set; }
    }
}
