/*
 * Declares a dual COM interface with a fixed GUID, so clients can call it through the vtable or
 * late-bound through IDispatch. Every method names its target connection by SystemName. Only
 * Connect and SendOrder return a value; the rest return nothing.
 */
using System.Runtime.InteropServices;

namespace NorbeNor
{
    /// <summary>
    /// The COM interface NorbeNorCom implements: the calls COM clients make.
    /// </summary>
    [ComVisible(true)]
    [Guid("A8C1120B-494A-44EE-ACA0-825D4E775D86")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INorbeNorCom
    {
        int Connect(string SystemName);
        void SetParam(string SystemName, string Key, string Val);
        void Logout(string SystemName);
        void ResotreReport(string SystemName);
        void QueryAccount(string SystemName);
        void QueryMargins(string SystemName);
        void QueryPositions(string SystemName);
        /// <summary>
        /// The whole order travels as one string, strOrderInfo, and the method returns an int to
        /// the caller.
        /// </summary>
        int SendOrder(string SystemName, string strOrderInfo);
        void DeleteOrder(string SystemName, string reportID);
        void ReplaceOrder(string SystemName, string strOrderInfo);
        void GeneralQuery(string SystemName, string Key, string Val);
    }
}
