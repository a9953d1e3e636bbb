/*
 * Defines the handler signature for a COM account-update event, with the account string marshaled
 * as a BSTR.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier ties this embedded type to its type-library GUID and name for type
    /// equivalence.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);
}
