/*
 * OMQRequest is the object serialized to JSON for each gateway call. Request carries one of the
 * OMQRequestString names, SessionKey identifies the session, and QryIndex and AccountMask qualify
 * queries. Every argument lives in OMQRequestParam as text. Unset properties stay null, and
 * Newtonsoft's default settings write them out as JSON nulls.
 */
namespace NorbeNor
{
    /// <summary>
    /// One request to the gateway, sent as one JSON frame.
    /// </summary>
    public class OMQRequest
    {
        public string Request { get; set; }
        public string SessionKey { get; set; }
        public string QryIndex { get; set; }
        public string AccountMask { get; set; }
        /// <summary>
        /// Initialized to a new instance, so callers can set Param fields directly without creating
        /// it first.
        /// </summary>
        public OMQRequestParam Param { get; set; } = new OMQRequestParam();
    }

    public class OMQRequestParam
    {
        public string SystemName { get; set; }
        public string ServiceKey { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public string Price { get; set; }
        public string Side { get; set; }
        public string TimeInForce { get; set; }
        public string OrderType { get; set; }
        public string OrderQty { get; set; }
        public string PositionEffect { get; set; }
        public string UserKey1 { get; set; }
        public string UserKey2 { get; set; }
        public string BrokerID { get; set; }
        public string ReportID { get; set; }
        public string ReplaceExecType { get; set; }
        public string StopPrice { get; set; }
    }
}
