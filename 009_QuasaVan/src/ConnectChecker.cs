using System;
using I4Framework;

namespace TCoreService
{
    /// <summary>
    /// The shared quote connection Util falls back on when no caller has set Util.QuoteAPI: created and
    /// connected on first use; QuoteAPI_connected turns true when the core reports the connection (2,1).
    /// </summary>
    public static class ConnectChecker
    {
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        public static bool QuoteAPI_connected = false;

        static ConnectChecker()
        {
            try
            {
                QuoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                QuoteAPI.OnCommandMsg += (MsgType, MsgCode, MsgString) =>
                {
                    if (MsgType == 2 && MsgCode == 1)
                        QuoteAPI_connected = true;
                };
                QuoteAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "TCoreAPI.ConnectChecker", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
