/*
 * Defines the handler signature for a COM command-message event carrying a type, a code and BSTR
 * text.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This uses the same library GUID as the account-update delegate, so both resolve against one
    /// type library.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);
}
