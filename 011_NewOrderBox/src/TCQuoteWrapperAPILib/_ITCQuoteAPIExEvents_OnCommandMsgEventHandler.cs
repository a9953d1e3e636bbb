/*
 * Delegate for a quote-library COM event carrying a message type, a numeric code and message text.
 */
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler")]
	public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [MarshalAs(UnmanagedType.BStr), In] string MsgString);
}
