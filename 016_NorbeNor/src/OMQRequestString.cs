/*
 * The values equal their identifiers and are sent as the Request text exactly as spelled,
 * including "ResotreReport". Being const, they are compiled into every caller.
 */
namespace NorbeNor
{
    /// <summary>
    /// The request names the gateway knows (OMQRequest.Request).
    /// </summary>
    public static class OMQRequestString
    {
        public const string Login = "Login";
        public const string Logout = "Logout";
        public const string ResotreReport = "ResotreReport";
        public const string Accounts = "Accounts";
        public const string Margins = "Margins";
        public const string Positions = "Positions";
        public const string NewOrder = "NewOrder";
        public const string CancelOrder = "CancelOrder";
        public const string ReplaceOrder = "ReplaceOrder";
    }
}
