/*
 * COM event delegate for command messages; the message text arrives marshalled as a BSTR.
 */
using System.Runtime.InteropServices;
namespace TCQuoteWrapperAPILib
{
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In] [MarshalAs(UnmanagedType.BStr)] string MsgString);
}
