/*
 * Wraps a TCQuoteAPIEx that the caller passes in. Each subscribe and unsubscribe helper builds its
 * DataParameters in Parameters, which picks the security type from the symbol's prefix.
 * SymbolLookup splits the lookup's answer into rows. The file also holds DataObject, which carries
 * a symbol's data between screens. It reads the member id from the command line and the futures
 * group from global settings, and declares enums whose values mirror the quote library's Defines.
 */
using System;
using System.Collections.Generic;
using TCQuoteWrapperAPILib;

namespace QuasaVan
{
    /// <summary>
    /// Subscriptions and symbol lookup over a caller's quote API: real-time quotes (data type 1) and option
    /// greeks (data type 6) of one symbol.
    /// </summary>
    public static class Quote
    {
        /// <summary>
        /// TradingPeriod is not used, and the string that SubQuote returns is passed back
        /// unchanged.
        /// </summary>
        public static string SubSymbol(TCQuoteAPIEx QuoteAPI, int TradingPeriod, string Symbol)
        {
            return QuoteAPI.SubQuote(Defines.DATA_TYPE_REALTIME, Parameters(Symbol, ""));
        }

        public static string UnSubSymbol(TCQuoteAPIEx QuoteAPI, int TradingPeriod, string Symbol)
        {
            return QuoteAPI.UnsubQuote(Defines.DATA_TYPE_REALTIME, Parameters(Symbol, ""));
        }

        public static string SubGreeks(TCQuoteAPIEx QuoteAPI, string Symbol, string GreeksType = "")
        {
            return QuoteAPI.SubQuote(Defines.DATA_OPTION_GREEKS, Parameters(Symbol, GreeksType));
        }

        /// <summary>
        /// Unlike the other three helpers, this one drops the result of UnsubQuote.
        /// </summary>
        public static void UnSubGreeks(TCQuoteAPIEx QuoteAPI, string Symbol, string GreeksType = "")
        {
            QuoteAPI.UnsubQuote(Defines.DATA_OPTION_GREEKS, Parameters(Symbol, GreeksType));
        }

        /// <summary>The lookup's '|'-separated rows; an empty list when there is none.</summary>
        public static List<string> SymbolLookup(TCQuoteAPIEx QuoteAPI, int LookupType, string Keyword)
        {
            List<string> result = new List<string>();
            // A null API yields an empty string, so the lookup returns an empty list instead of
            // throwing.
            string lookupStr = QuoteAPI == null ? "" : QuoteAPI.SymbolLookup(LookupType, Keyword);
            // Empty pieces are dropped, so "A|B||" gives the two rows "A" and "B".
            if (!string.IsNullOrEmpty(lookupStr))
                result.AddRange(lookupStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            return result;
        }

        private static DataParameters Parameters(string Symbol, string GreeksType)
        {
            DataParameters param = new DataParameters();
            param.Symbol = Symbol;
            param.GreeksType = GreeksType;
            // A symbol starting "TC.S." is a stock and one starting "TC.O." is an option. Every
            // other symbol is sent as a future. A null Symbol throws here.
            param.SecurityType = Symbol.StartsWith("TC.S.") ? Defines.SECURITY_TYPE_STOCK : Symbol.StartsWith("TC.O.") ? Defines.SECURITY_TYPE_OPTION : Defines.SECURITY_TYPE_FUTURE;
            return param;
        }
    }

    /// <summary>A symbol handed between screens (change symbol, open an order ticket ...).</summary>
    public class DataObject
    {
        public string Symbol { get; set; }
        public string SecurityName { get; set; }
        public string Side { get; set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string StrikePrice { get; set; }
        public string CallPut { get; set; }
        public string ProductGroup { get; set; }
        public string ButtonSkin { get; set; }
        public long TradingPrice { get; set; }
        public long ReferencePrice { get; set; }
        public long UpperLimitPrice { get; set; }
        public long LowerLimitPrice { get; set; }
    }

    /// <summary>The logged-in member.</summary>
    public static class Member
    {
        /// <summary>The member id: the launcher passes it as the fourth item of an app's second argument.</summary>
        public static string MemberID
        {
            get
            {
                string[] args = I4Framework.Prop.CommandLineArguments;
                // If the second argument is "a,b,c,42", the id is "42". With fewer than four
                // items, or no second argument, the id is empty.
                string[] app = args.Length > 1 ? args[1].Split(',') : new string[0];
                return app.Length > 3 ? app[3] : "";
            }
        }

        /// <summary>The member's futures product group (global setting "FutureGroup").</summary>
        public static string FutureGroup
        {
            get { return I4Framework.Func.GetAppGlobalPermanentData("FutureGroup", ""); }
        }
    }

    public enum SIDE { Buy = 1, Sell = 2 }
    public enum SideDefineEX { BUY = 1, SELL = 2 }
    public enum OrderTypeDefineEX { MARKET = 1, LIMIT = 2, STOP = 3, STOP_LIMIT = 4, OCO = 25, OCO_LIMIT = 26 }
    public enum TimeInForceDefineEX { ROD = 1, IOC = 2, FOK = 3, GTC = 4, GTD = 5 }
    /// <summary>
    /// These values do not follow declaration order: O is 0, C is 1 and A is 4.
    /// </summary>
    public enum PositionEffectDefineEX { A = 4, O = 0, C = 1 }

    public static class DataEnumDefineEX
    {
        /// <summary>
        /// These values are taken from Defines, so they stay equal to the constants that Parameters
        /// and the subscriptions use.
        /// </summary>
        public enum SecurityTypeDefine { STOCK = Defines.SECURITY_TYPE_STOCK, FUTURE = Defines.SECURITY_TYPE_FUTURE, OPTION = Defines.SECURITY_TYPE_OPTION }
        public enum EnumQuoteCmdType { CMD_QUOTE_REALTIME_REQUEST = Defines.DATA_TYPE_REALTIME, CMD_QUOTE_GREEKS_REQUEST = Defines.DATA_OPTION_GREEKS }
    }
}

namespace QuasaVan.Define
{
    public enum ConnectType { Quote, Trade }
    public enum OBTraden_BuySell { Buy = 1, Sell = 2 }
    public enum OBTraden_OrderType { Market = 1, Limit = 2 }
}
