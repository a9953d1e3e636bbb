/*
 * Delegate for a COM event that reports the server time difference as one integer.
 */
using System.Runtime.InteropServices;

namespace TCQuoteWrapperAPILib
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler")]
	public delegate void _ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler([In] int TimeDiff);
}
