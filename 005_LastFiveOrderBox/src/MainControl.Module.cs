/*
 * Creates the trading core's quote or trade API for the order boxes and stores it in MainControl's
 * static QuoteAPI or TradeAPI. A new quote API also subscribes quotes and greeks for every symbol
 * already in list_symbol. Any exception is logged rather than thrown.
 */
using System;
using I4Framework;
using QuasaVan;
using QuasaVan.Define;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace LastFiveOrderBox
{
    public partial class MainControl
    {
        /// <summary>
        /// Connects the trading core's services the order boxes share: MainControl's static QuoteAPI and
        /// TradeAPI, with MainControl's handlers attached before they connect.
        /// </summary>
        private static class Module
        {
            public static void connectTCoreService(ConnectType type)
            {
                try
                {
                    if (type == ConnectType.Quote)
                    {
                        // The handlers are attached before Connect, so messages raised while
                        // connecting already reach them.
                        TCQuoteAPIEx api = new TCQuoteAPIEx();
                        api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                        api.OnQuoteData += QuoteAPI_OnQuoteData;
                        api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Func.GetAppGlobalPermanentData("TCSystemName", ""));
                        // QuoteAPI is published only after Connect has returned.
                        QuoteAPI = api;
                        // A box opened before the API existed could not subscribe its symbol.
                        foreach (string symbol in list_symbol.ToArray())
                        {
                            // The loop runs over a ToArray snapshot, so a change to list_symbol
                            // during it cannot break the enumeration; SubSymbol does not use the
                            // trading period 1 passed here.
                            Quote.SubSymbol(api, 1, symbol);
                            Quote.SubGreeks(api, symbol, "");
                        }
                    }
                    else if (type == ConnectType.Trade)
                    {
                        CTCTradeAPIEx api = Trade.GetTradeAPI();
                        api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                        // Unlike in the quote branch, TradeAPI is set before Trade.Connect is
                        // called.
                        TradeAPI = api;
                        Trade.Connect(api);
                    }
                }
                catch (Exception ex)
                {
                    // The sender is null because the class is static.
                    Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
    }
}
