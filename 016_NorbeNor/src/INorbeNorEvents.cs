/*
 * An IDispatch-only source interface for COM events. Clients bind their handlers by the DispIds 1
 * to 5, so changing an id changes which handler a client's existing binding reaches.
 */
using NorbeNor.Model;
using System.Runtime.InteropServices;

namespace NorbeNor
{
    /// <summary>
    /// The COM source interface: the events NorbeNorCom raises to COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("94AB3B57-6CD8-4590-BC3B-F9E3EA3760F6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INorbeNorEvents
    {
        [DispId(1)]
        void OnReportReset();
        [DispId(2)]
        void OnExecutionReport(Order order, bool isReportReset);
        [DispId(3)]
        void OnMarginUpdate(Margin magin);
        [DispId(4)]
        void OnPositionUpdate(Position position);
        [DispId(5)]
        void OnConnectionStatus(string SystemName, string s);
    }
}
