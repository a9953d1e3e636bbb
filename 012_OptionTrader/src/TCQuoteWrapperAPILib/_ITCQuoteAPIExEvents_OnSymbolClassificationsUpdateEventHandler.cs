/*
 * COM event delegate with no arguments, raised when symbol classifications are updated.
 */
using System.Runtime.InteropServices;
namespace TCQuoteWrapperAPILib
{
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
    public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
}
