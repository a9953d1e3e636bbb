/*
 * Declares COM event delegate types for a quote API and a trade API, each tagged with
 * TypeIdentifier so the runtime treats it as equivalent to the same-named type from the type
 * library with that GUID.
 */
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace TCQuoteWrapperAPILib
{
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [MarshalAs(UnmanagedType.BStr), In] string MsgString);

    /// <summary>
    /// The quote payload is marshaled as an IDispatch COM object, not as a typed structure.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [MarshalAs(UnmanagedType.IDispatch), In] object QuoteData);


}
namespace TCTradeWrapperAPILib
{
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);
}
