/*
 * COM event delegate carrying quote data as an IDispatch object plus symbol and data types.
 */
using System.Runtime.InteropServices;
namespace TCQuoteWrapperAPILib
{
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In] [MarshalAs(UnmanagedType.IDispatch)] object QuoteData);
}
