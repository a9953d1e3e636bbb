// Stand-in for the trading core's older trade client (COM namespace TCTradeAPILib), not the library itself:
// the TradeAPI class QuasaVan's Trade.Connect2 connects, placing orders into TradingCore.Core like CTCTradeAPIEx.
namespace TCTradeAPILib
{
    public partial class TradeAPI : TCTradeWrapperAPILib.CTCTradeAPIEx
    {
    }
}
