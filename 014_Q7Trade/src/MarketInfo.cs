namespace Q7_Trade
{
    /// <summary>
    /// Market codes the trade screens compare report fields with.
    /// </summary>
    public static class MarketInfo
    {
        /// <summary>
        /// Execution types, with the codes RPTExecutionReport.ExecType carries.
        /// </summary>
        public enum ExecType
        {
            New = 0,
            PartialFill = 2,
            Trade = 3,
            PendingCancel = 6,
            Rejected = 8,
            PendingNew = 11,
            PendingReplace = 13,
            Expired = 14,
            PendingReject = 15
        }
    }
}
