/*
 * Caches instrument metadata from a quote API connection and builds on it: display names for
 * symbols, tick-band price stepping, scaled-price text conversion in both directions, mid-price
 * picking, bond trading units and per-account order settings read from INI files. Lookups go to
 * Util.QuoteAPI when it is set, otherwise to ConnectChecker.QuoteAPI while ConnectChecker reports
 * it connected, and otherwise yield an empty string. Results land in static concurrent
 * dictionaries keyed by symbol; the static constructor hooks quote events that clear the
 * instrument and currency caches when the server's symbol data changes. GetInstrumentInfo is the
 * hub: the tick-size, price-stepping, trade-conversion and bond-unit helpers all read its cached
 * struct, so its defaults shape their answers. The INI helpers wrap the kernel32 profile calls,
 * and the setting lookups read a default file first and let a non-empty custom-file value win.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using TCoreService;
using TCTradeWrapperAPILib;
using Microsoft.Win32;

namespace QuasaVan
{
    /// <summary>
    /// Util is static so that Normalize near the end can be an extension method on decimal. All
    /// members share the static caches declared below, and they last for the whole process. Within
    /// Util only the quote event handlers ever empty a cache, and only the instrument-info and
    /// currency-rate ones. Display-name, digit, tick-size and formatted-price entries therefore
    /// stay until restart, even if the server later sends different data for the same symbol.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Holds one symbol's metadata as raw strings, exactly as the quote API returned them, plus
        /// three values that GetInstrumentInfo derives: TickSizeList, TotalTradableHour and
        /// OrderTypeMatrix. Because it is a struct, each caller gets a copy of the cached value,
        /// but the list and dictionary fields are references shared by every copy of the same
        /// cached entry. default(InstrumentInfo), which the error paths return, has null strings, a
        /// null list and null dictionaries, so callers that index TickSizeList on it throw.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct InstrumentInfo
        {
            public string QuoteSourceDenominator;
            /// <summary>
            /// Raw tick-size text. When GetInstrumentInfo parses a banded form it overwrites this
            /// with the first band's tick, e.g. "0:0.01;10:0.05" becomes "0.01", so the full
            /// banding survives only in TickSizeList.
            /// </summary>
            public string TickSize;
            public string TickSizeUnderlying;
            /// <summary>
            /// Session text in the form "HH:mm~HH:mm;..." that GetInstrumentInfo totals into
            /// TotalTradableHour; the string itself is kept unparsed.
            /// </summary>
            public string TradableTime;
            /// <summary>
            /// Fetched with the key "M" unless a param overrides id "4", and set to "1" when empty.
            /// ConvertToTrade divides by this value whenever Numerator and Denominator are not both
            /// "1".
            /// </summary>
            public string Numerator;
            /// <summary>
            /// Fetched with the key "DEN" unless a param overrides id "5", and set to "1" when
            /// empty. Being "1" together with Numerator makes ConvertToTrade treat the price as a
            /// plain decimal.
            /// </summary>
            public string Denominator;
            /// <summary>
            /// Never empty or "0" in a built struct, because GetInstrumentInfo replaces both with
            /// "1", so multiplying by it cannot zero a value.
            /// </summary>
            public string PointValue;
            public string TradableOrderType;
            public string TradableTimeInForce;
            /// <summary>
            /// Price bands as (threshold, tick) pairs, in the order delivered. GetPriceTickSize and
            /// GetPriceTickSize2 scan from the end and take the first threshold below the price, so
            /// they rely on ascending thresholds. A plain tick such as "0.25" becomes a single
            /// entry with threshold 0.
            /// </summary>
            public List<TickSize> TickSizeList;
            /// <summary>
            /// Sum of all session lengths in hours; it is 24 when no session could be totalled, and
            /// stays 0 only if parsing threw.
            /// </summary>
            public double TotalTradableHour;
            public string SettlementTime;

            /// <summary>
            /// Holds only the keys BeginHHmm, EndHHmm, LIMIT and MARKET. When the source array has
            /// several elements each one overwrites the previous, so only the last element's values
            /// remain.
            /// </summary>
            public Dictionary<string, string> OrderTypeMatrix;
            public string HotMonth;
            public string HotMonth2;
            public string Currency;
            public string PositionEffect;
            public string Underlying;
            public string Underlying_F;
            public string Future;
            /// <summary>
            /// Adjustment suffix that GetProductShowName hands to GetProductShowNameWithSetPRIADJ
            /// for option symbols. That method strips the suffix from the product segment and
            /// re-appends it at a fixed spot in the display name.
            /// </summary>
            public string SetPRIADJ;
            public string NewFormatOCT;
            public string NewFormatReset;
            public string BULimit;
            public string SULimit;
            /// <summary>
            /// Parsed by GetBondsLongTradingUnit; an empty, non-numeric or non-positive value makes
            /// it fall back to the bonds table.
            /// </summary>
            public string BUnit;
            /// <summary>
            /// Parsed by GetBondsShortTradingUnit with the same fallback to the bonds table as
            /// BUnit.
            /// </summary>
            public string SUnit;
            /// <summary>
            /// Used as the display name by GetProductShowNameWithSetPRIADJ when the
            /// OrderManager_STK property is "1" and an option's underlying is a "TC.S." symbol.
            /// </summary>
            public string Instrument;
            public string SpreadType;
            public string SpecificOCT;
            public string SPecificReset;
            public string ResetTime;
            public string TradingDate;

            /// <summary>
            /// Per-key memo for GetItemData. GetInstrumentInfo creates it for every built struct,
            /// but it is null in default(InstrumentInfo).
            /// </summary>
            public Dictionary<string, string> dict_key_value;

            /// <summary>
            /// Returns the memoized value for key, or fetches it with GetSingleInstrumentInfo for
            /// the given symbol and stores it. Even an empty answer is stored, so it is not asked
            /// again until the cached struct is rebuilt after a cache clear. On a default struct
            /// the null dictionary throws, the catch swallows it, and the result is "". Because the
            /// dictionary is shared, a stored value is seen by every copy of the same cached
            /// struct.
            /// </summary>
            public string GetItemData(string key, string symbol)
            {
                string ret = "";
                try
                {
                    if (dict_key_value.ContainsKey(key))
                    {
                        return dict_key_value[key];
                    }
                    else
                    {
                        ret = Util.GetSingleInstrumentInfo(key, symbol);
                        // Storing before returning means repeated calls with the same key cost one
                        // API lookup per built struct, whatever symbol a later caller passes.
                        dict_key_value[key] = ret;
                    }
                }
                catch (Exception)
                {
                }
                return ret;
            }
        }

        /// <summary>
        /// One price band: ticks of size value apply to prices above price. Both fields are 0 when
        /// their source text did not parse.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TickSize
        {
            public decimal price;
            public decimal value;
        }

        /// <summary>
        /// Order-entry preferences filled by GetTradePreferenceSetting from INI keys of the same
        /// names. Strings stay null and integers stay 0 when a key is absent or, for the two
        /// quantities, not an integer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TradePreferenceInfo
        {
            public string PL_PRICE_TYPE;
            public string STRATEGY_PRICE;
            public string PRICE;
            public int ORDER_QTY;
            public int CHANGE_QTY;
            public string FLAT_PRICE;
            public string FLAT_TICK;
            public string FLAT_TICK_ENABLE;
            public string REVERSE_PRICE;
            public string REVERSE_TICK;
            public string REVERSE_TICK_ENABLE;
            public string THEORY_PL_PRICE_TYPE;
            public string POSITION_EFFECT;
        }

        /// <summary>
        /// Unicode import filling an unmanaged buffer with "key=value" entries separated by nulls.
        /// ReadKeyValuePairs owns that buffer and sizes it in characters, allocating two bytes per
        /// character.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern int GetPrivateProfileSection(string section, IntPtr keyValue, int size, string filePath);
        /// <summary>
        /// Byte-array parameters pass the already encoded bytes straight through, so WriteString
        /// can choose the text encoding instead of the marshaller.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrivateProfileString(byte[] section, byte[] key, byte[] val, string filePath);
        /// <summary>
        /// Same byte-array form as the write call; retVal receives the bytes, and the return value
        /// is the number of bytes copied, which ReadString uses to decode only that span.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPrivateProfileString(byte[] section, byte[] key, byte[] def, byte[] retVal, int size, string filePath);

        /// <summary>
        /// When non-null it is preferred over ConnectChecker.QuoteAPI by every lookup in Util; no
        /// member of Util assigns it.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        static ErrCode ini_errCode = null;

        /// <summary>
        /// Cache of built InstrumentInfo keyed by symbol alone. The param string is not part of the
        /// key, so the first build of a symbol decides the field keys until one of the event
        /// handlers clears the cache.
        /// </summary>
        static ConcurrentDictionary<string, InstrumentInfo> dict_InstrumentInfo = new ConcurrentDictionary<string, InstrumentInfo>();
        /// <summary>
        /// Currency to rate text; only non-empty answers are cached, and two of the event handlers
        /// clear it.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_currency_rate = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Key sent for the numerator in place of id "4" when GetInstrumentInfo gets no param;
        /// ConvertToDisplay and ConvertToDisplay2 query it directly as the multiplier.
        /// </summary>
        static string QuoteMultiplier = "M";
        /// <summary>
        /// Key sent for the denominator in place of id "5" when no param is given; the display
        /// converters also read it directly.
        /// </summary>
        static string QuoteDenominator = "DEN";

        /// <summary>
        /// Memo for GetProductShowName2 keyed by the original symbol, before any SetPRIADJ
        /// stripping. No code in Util clears it.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_symbol_showName2 = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Memo for GetProductShowName3, keyed and kept the same way as the one above.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_symbol_showName3 = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Memo for GetProductShowNameWithSetPRIADJ, keyed by symbol only, so the first SetPRIADJ
        /// passed for a symbol decides its cached name.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_symbol_showNameSetPRIADJ = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Symbol to expiration text; GetExpirationDate stores only non-empty answers.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_expirationDate = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Symbol to name; GetSymbolName stores only non-empty answers.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_symbolName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// When true, a whole fractional price shows as "101 0/32"; when false, as "101".
        /// ConvertToDisplay caches its output, so flipping this flag does not change prices already
        /// formatted.
        /// </summary>
        public static bool showZeroNumerator = false;

        /// <summary>
        /// ConvertToDisplay output keyed by "symbol,price"; one entry per distinct price ever
        /// shown, and no code here removes entries.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_symbol_price = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Decimal places per symbol, where -1 means no tick information was found.
        /// ConvertToDisplay keys it by symbol and ConvertToDisplay2 by "symbol,minDigit"; the two
        /// keys share one dictionary but never collide because of the comma suffix.
        /// </summary>
        static ConcurrentDictionary<string, int> dict_symbol_digit = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Raw TickSize.Underlying per symbol; empty answers are not stored, so symbols without one
        /// are queried again on every cache miss of the digit table.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_TickSizeUnderlying = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// First band text of the raw tick size per symbol, cut at the first ';'.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_TickSize = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Multiplier text per symbol, from the "M" key; empty answers are not stored.
        /// </summary>
        static ConcurrentDictionary<string, string> dict_Numerator = new ConcurrentDictionary<string, string>();
        static ConcurrentDictionary<string, string> dict_Denominator = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Plain dictionary filled from broker_name.txt by GetBrokerName on every call; entries are
        /// added or overwritten and never removed.
        /// </summary>
        static Dictionary<string, string> dict_brokerName = new Dictionary<string, string>();

        /// <summary>
        /// Bond trading units keyed by the symbol's first three segments plus the first three
        /// characters of the code, e.g. "TC.S.SSE.204". GetBondsInfo fills them from bonds.txt.
        /// </summary>
        public static ConcurrentDictionary<string, int> dict_bond_long_trading_unit = new ConcurrentDictionary<string, int>();
        public static ConcurrentDictionary<string, int> dict_bond_short_trading_unit = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Same keys as the unit tables; values are the file's IsBondRepurchase text, "0" when the
        /// entry lacks it.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_bond_IsBondRepurchase = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Character sets MaskID uses to decide whether an id contains any ASCII letter or digit.
        /// </summary>
        static char[] letter_upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        static char[] letter_lower = "abcdefghijklmnopqrstuvwxyz".ToCharArray();
        static char[] letter_num = "0123456789".ToCharArray();

        /// <summary>
        /// The core sends its events to every connected client, so the shared connection's events
        /// reach the handlers below.
        /// </summary>
        static Util()
        {
            // Runs once, on the first touch of Util. If ConnectChecker has no API object at that
            // moment, no handler is attached and the instrument and currency caches are never
            // cleared by events. Handlers attach to ConnectChecker.QuoteAPI, not to Util.QuoteAPI.
            TCQuoteWrapperAPILib.TCQuoteAPIEx api = ConnectChecker.QuoteAPI;
            if (api != null)
            {
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                api.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                api.OnInstrumentInfoUpdate += QuoteAPI_OnInstrumentInfoUpdate;
            }
        }

        /// <summary>
        /// After a classification update, cached instrument structs and currency rates may be
        /// stale, so both are dropped and rebuilt lazily on the next request. Display-name, digit
        /// and formatted-price caches are left as they are.
        /// </summary>
        private static void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.Info, "TCoreAPI.Util", "[QuoteAPI_OnSymbolClassificationsUpdate]");
            dict_InstrumentInfo.Clear();
            dict_currency_rate.Clear();
        }

        /// <summary>
        /// Only message type 2 with code 4 acts; it drops the same two caches as a classification
        /// update, and every other message is ignored.
        /// </summary>
        private static void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                if (MsgCode == 4) //清盤
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, "TCoreAPI.Util", "[QuoteAPI_OnCommandMsg] 2,4 清盤");
                    dict_InstrumentInfo.Clear();
                    dict_currency_rate.Clear();
                }
            }
        }

        /// <summary>
        /// Forwards the lookup update to clients as a NotifyClient message and leaves every cache
        /// untouched.
        /// </summary>
        private static void QuoteAPI_OnSymbolLookupUpdate()
        {
            Func.SendMessage(null, I4Framework.Define.MessageType.NotifyClient, null, "TCoreAPI_OnSymbolLookupUpdate");
        }

        /// <summary>
        /// Drops only the instrument cache; currency rates survive this event, unlike the other two
        /// handlers.
        /// </summary>
        private static void QuoteAPI_OnInstrumentInfoUpdate()
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "[QuoteAPI_OnInstrumentInfoUpdate]");
            dict_InstrumentInfo.Clear();
        }

        /// <summary>
        /// Single uncached field lookup. key is either a numeric id such as "2" or a named key such
        /// as "Underlying". Returns "" when neither API object is usable, and whatever the API
        /// returns otherwise.
        /// </summary>
        public static string GetSingleInstrumentInfo(string key, string symbol)
        {
            if (QuoteAPI != null)
            {
                return QuoteAPI.GetInstrumentInfo(key, symbol);
            }
            else if (ConnectChecker.QuoteAPI_connected)
            {
                return ConnectChecker.QuoteAPI.GetInstrumentInfo(key, symbol);
            }
            return "";
        }

        /// <summary>
        /// Builds, caches and returns the metadata struct for one symbol. param is optional JSON
        /// mapping field ids to the keys to query, e.g. {"2":"TickSizeX"}. On a cache hit param is
        /// ignored. The method then fetches 31 fields, applies defaults, derives the session hours,
        /// the order-type matrix and the tick bands, and stores the result under symbol. Any
        /// exception outside the inner tries returns an uncached default struct with null lists.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(string symbol, string param)
        {
            InstrumentInfo ret;
            try
            {
                // A hit returns the stored copy without contacting the API, even if param now asks
                // for different keys.
                if (dict_InstrumentInfo.TryGetValue(symbol, out ret))
                {
                    return ret;
                }

                JObject param_j = null;
                // Without param the defaults swap ids "4" and "5" for the "M" and "DEN" keys. With
                // a non-empty param that lacks "4" or "5", the plain ids "4" and "5" are used, so
                // the numerator key depends on whether param was given.
                if (param != null && param != "")
                {
                    try
                    {
                        param_j = JsonConvert.DeserializeObject(param) as JObject;
                    }
                    catch (Exception e)
                    {
                        // Malformed JSON is logged and leaves param_j null, so every field falls
                        // back to its default id, including the plain "4" and "5".
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
                else
                {
                    param_j = new JObject();
                    param_j["4"] = QuoteMultiplier;
                    param_j["5"] = QuoteDenominator;
                }

                InstrumentInfo ret1 = new InstrumentInfo();
                // Created before the connection check so that GetItemData works even on the empty
                // struct returned just below.
                ret1.dict_key_value = new Dictionary<string, string>();

                // No connected quote source. The empty struct is returned without caching, so a later
                // call after connecting will build the real one.
                if ((QuoteAPI == null && !ConnectChecker.QuoteAPI_connected))
                {
                    return ret1;
                }

                // Raw JSON text of the order-type matrix; it is parsed further down and not stored
                // in the struct.
                string OrderTypeMatrix_str = "";

                // Default keys: numeric ids for the first eight fields and named keys for the
                // rest. Each one is replaced below when param holds an entry under the same id or
                // name.
                string QuoteSourceDenominator_id = "1";                 // 1分母來源
                string TickSize_id = "2";                               // 2價位檔
                string TradableTime_id = "3";                           // 3可交易時間
                string Numerator_id = "4";                              // 4分子
                string Denominator_id = "5";                            // 5分母
                string PointValue_id = "6";                             // 6點價價值
                string TradableOrderType_id = "7";                      // 7可交易ORATTYPE
                string TradableTimeInForce_id = "8";                    // 8可用TIF
                string SettlementTime_id = "SettlementTime";            // SettlementTime
                string OrderTypeMatrix_id = "OrderTypeMatrix";          // OrderTypeMatrix
                string HotMonth_id = "HotMonth";                        // HotMonth
                string HotMonth2_id = "HotMonth2";                      // HotMonth2
                string Currency_id = "Currency";                        // Currency
                string Position_id = "Position";                        // Position
                string Underlying_id = "Underlying";                    // Underlying
                string Underlying_F_id = "Underlying.F";                // Underlying.F
                string Future_id = "Future";                            // Future
                string SetPRIADJ_id = "SetPRIADJ";                      // SetPRIADJ
                string NewFormatOCT_id = "NewFormatOCT";                // NewFormatOCT
                string NewFormatReset_id = "NewFormatReset";            // NewFormatReset
                string BULimit_id = "BULimit";                          // BULimit
                string SULimit_id = "SULimit";                          // SULimit
                string BUnit_id = "BUnit";                              // BUnit
                string SUnit_id = "SUnit";                              // SUnit
                string Instrument_id = "Instrument";                    // Instrument
                string SpreadType_id = "SpreadType";                    // SpreadType
                string SpecificOCT_id = "SpecificOCT";                  // SpecificOCT
                string SPecificReset_id = "SPecificReset";              // SPecificReset
                string TickSizeUnderlying_id = "TickSize.Underlying";   // TickSize.Underlying
                string ResetTime_id = "ResetTime";                      // ResetTime
                string TradingDate_id = "TradingDate";                  // TradingDate

                // Each present entry overrides one key; entries with other names are ignored, and
                // values are used as their string form.
                if (param_j != null)
                {
                    if (param_j["1"] != null)
                    {
                        QuoteSourceDenominator_id = param_j["1"].ToString();
                    }
                    if (param_j["2"] != null)
                    {
                        TickSize_id = param_j["2"].ToString();
                    }
                    if (param_j["3"] != null)
                    {
                        TradableTime_id = param_j["3"].ToString();
                    }
                    if (param_j["4"] != null)
                    {
                        Numerator_id = param_j["4"].ToString();
                    }
                    if (param_j["5"] != null)
                    {
                        Denominator_id = param_j["5"].ToString();
                    }
                    if (param_j["6"] != null)
                    {
                        PointValue_id = param_j["6"].ToString();
                    }
                    if (param_j["7"] != null)
                    {
                        TradableOrderType_id = param_j["7"].ToString();
                    }
                    if (param_j["8"] != null)
                    {
                        TradableTimeInForce_id = param_j["8"].ToString();
                    }
                    if (param_j["SettlementTime"] != null)
                    {
                        SettlementTime_id = param_j["SettlementTime"].ToString();
                    }
                    if (param_j["OrderTypeMatrix"] != null)
                    {
                        OrderTypeMatrix_id = param_j["OrderTypeMatrix"].ToString();
                    }
                    if (param_j["HotMonth"] != null)
                    {
                        HotMonth_id = param_j["HotMonth"].ToString();
                    }
                    if (param_j["HotMonth2"] != null)
                    {
                        HotMonth2_id = param_j["HotMonth2"].ToString();
                    }
                    if (param_j["Currency"] != null)
                    {
                        Currency_id = param_j["Currency"].ToString();
                    }
                    if (param_j["Position"] != null)
                    {
                        Position_id = param_j["Position"].ToString();
                    }
                    if (param_j["Underlying"] != null)
                    {
                        Underlying_id = param_j["Underlying"].ToString();
                    }
                    if (param_j["Underlying.F"] != null)
                    {
                        Underlying_F_id = param_j["Underlying.F"].ToString();
                    }
                    if (param_j["Future"] != null)
                    {
                        Future_id = param_j["Future"].ToString();
                    }
                    if (param_j["SetPRIADJ"] != null)
                    {
                        SetPRIADJ_id = param_j["SetPRIADJ"].ToString();
                    }
                    if (param_j["NewFormatOCT"] != null)
                    {
                        NewFormatOCT_id = param_j["NewFormatOCT"].ToString();
                    }
                    if (param_j["NewFormatReset"] != null)
                    {
                        NewFormatReset_id = param_j["NewFormatReset"].ToString();
                    }
                    if (param_j["BULimit"] != null)
                    {
                        BULimit_id = param_j["BULimit"].ToString();
                    }
                    if (param_j["SULimit"] != null)
                    {
                        SULimit_id = param_j["SULimit"].ToString();
                    }
                    if (param_j["BUnit"] != null)
                    {
                        BUnit_id = param_j["BUnit"].ToString();
                    }
                    if (param_j["SUnit"] != null)
                    {
                        SUnit_id = param_j["SUnit"].ToString();
                    }
                    if (param_j["Instrument"] != null)
                    {
                        Instrument_id = param_j["Instrument"].ToString();
                    }
                    if (param_j["SpreadType"] != null)
                    {
                        SpreadType_id = param_j["SpreadType"].ToString();
                    }
                    if (param_j["SpecificOCT"] != null)
                    {
                        SpecificOCT_id = param_j["SpecificOCT"].ToString();
                    }
                    if (param_j["SPecificReset"] != null)
                    {
                        SPecificReset_id = param_j["SPecificReset"].ToString();
                    }
                    if (param_j["TickSize.Underlying"] != null)
                    {
                        TickSizeUnderlying_id = param_j["TickSize.Underlying"].ToString();
                    }
                    if (param_j["ResetTime"] != null)
                    {
                        ResetTime_id = param_j["ResetTime"].ToString();
                    }
                    if (param_j["TradingDate"] != null)
                    {
                        TradingDate_id = param_j["TradingDate"].ToString();
                    }
                }

                // One GetSingleInstrumentInfo call per field, 31 in all, each made with the
                // possibly overridden key.
                ret1.QuoteSourceDenominator = GetSingleInstrumentInfo(QuoteSourceDenominator_id, symbol);
                ret1.TickSize = GetSingleInstrumentInfo(TickSize_id, symbol);
                ret1.TradableTime = GetSingleInstrumentInfo(TradableTime_id, symbol);
                ret1.Numerator = GetSingleInstrumentInfo(Numerator_id, symbol);
                ret1.Denominator = GetSingleInstrumentInfo(Denominator_id, symbol);
                ret1.PointValue = GetSingleInstrumentInfo(PointValue_id, symbol);
                ret1.TradableOrderType = GetSingleInstrumentInfo(TradableOrderType_id, symbol);
                ret1.TradableTimeInForce = GetSingleInstrumentInfo(TradableTimeInForce_id, symbol);
                ret1.SettlementTime = GetSingleInstrumentInfo(SettlementTime_id, symbol);
                // Kept only as raw text here; it becomes the OrderTypeMatrix dictionary further
                // down.
                OrderTypeMatrix_str = GetSingleInstrumentInfo(OrderTypeMatrix_id, symbol);
                ret1.HotMonth = GetSingleInstrumentInfo(HotMonth_id, symbol);
                ret1.HotMonth2 = GetSingleInstrumentInfo(HotMonth2_id, symbol);
                ret1.Currency = GetSingleInstrumentInfo(Currency_id, symbol);
                ret1.PositionEffect = GetSingleInstrumentInfo(Position_id, symbol);
                ret1.Underlying = GetSingleInstrumentInfo(Underlying_id, symbol);
                ret1.Underlying_F = GetSingleInstrumentInfo(Underlying_F_id, symbol);
                ret1.Future = GetSingleInstrumentInfo(Future_id, symbol);
                ret1.SetPRIADJ = GetSingleInstrumentInfo(SetPRIADJ_id, symbol);
                ret1.NewFormatOCT = GetSingleInstrumentInfo(NewFormatOCT_id, symbol);
                ret1.NewFormatReset = GetSingleInstrumentInfo(NewFormatReset_id, symbol);
                ret1.BULimit = GetSingleInstrumentInfo(BULimit_id, symbol);
                ret1.SULimit = GetSingleInstrumentInfo(SULimit_id, symbol);
                ret1.BUnit = GetSingleInstrumentInfo(BUnit_id, symbol);
                ret1.SUnit = GetSingleInstrumentInfo(SUnit_id, symbol);
                ret1.Instrument = GetSingleInstrumentInfo(Instrument_id, symbol);
                ret1.SpreadType = GetSingleInstrumentInfo(SpreadType_id, symbol);
                ret1.SpecificOCT = GetSingleInstrumentInfo(SpecificOCT_id, symbol);
                ret1.SPecificReset = GetSingleInstrumentInfo(SPecificReset_id, symbol);
                ret1.TickSizeUnderlying = GetSingleInstrumentInfo(TickSizeUnderlying_id, symbol);
                ret1.ResetTime = GetSingleInstrumentInfo(ResetTime_id, symbol);
                ret1.TradingDate = GetSingleInstrumentInfo(TradingDate_id, symbol);

                // Treats an empty or zero point value as 1, so it never zeroes a product.
                if (string.IsNullOrEmpty(ret1.PointValue) || ret1.PointValue == "0")
                {
                    ret1.PointValue = "1";
                }

                // Shanghai stock symbols without a tick size get 0.001, so their tick bands are
                // not empty.
                if (string.IsNullOrEmpty(ret1.TickSize) && symbol.StartsWith("TC.S.SSE."))
                {
                    ret1.TickSize = "0.001";
                }

                // Both collections exist in every built struct even when their source text is
                // empty, so helpers can read Count without a null check.
                ret1.TickSizeList = new List<TickSize>();
                ret1.OrderTypeMatrix = new Dictionary<string, string>();

                // Sessions are "HH:mm~HH:mm" joined by ';', e.g. "08:45~13:45;15:00~23:00" gives 5
                // + 8 = 13 hours. A session that crosses midnight runs into the next day, e.g.
                // "15:00~05:00" is 14 hours. A parse error leaves TotalTradableHour at 0.
                try
                {
                    double totalHour = 0.0;
                    // A null TradableTime would throw at Split; the catch then leaves
                    // TotalTradableHour at 0.
                    if (ret1.TradableTime != "")
                    {
                        string[] tradableTimes = ret1.TradableTime.Split(';');
                        foreach (string t in tradableTimes)
                        {
                            string[] hhmms = t.Split('~');
                            // Entries without a '~' are skipped and add nothing to the total.
                            if (hhmms.Length > 1)
                            {
                                DateTime d1 = DateTime.ParseExact(hhmms[0], "HH:mm", CultureInfo.InvariantCulture);
                                TimeSpan span = DateTime.ParseExact(hhmms[1], "HH:mm", CultureInfo.InvariantCulture) - d1;
                                // A negative span means the session ends after midnight, e.g.
                                // 15:00 to 05:00 is -10 + 24 = 14 hours.
                                totalHour += span.TotalHours < 0 ? span.TotalHours + 24 : span.TotalHours;
                            }
                        }
                    }
                    // No parsable session, e.g. an empty string or "08:45~08:45", is treated as
                    // round-the-clock, 24 hours.
                    if (totalHour == 0)
                    {
                        totalHour = 24;
                    }
                    ret1.TotalTradableHour = totalHour;
                }
                catch (Exception)
                {
                }

                // Only text starting with '[' is parsed. A malformed array throws outside the
                // inner try, and the outer catch then returns an empty, uncached struct for the
                // whole symbol.
                if (OrderTypeMatrix_str.StartsWith("["))
                {
                    JArray ordertypeMatrixs = JsonConvert.DeserializeObject(OrderTypeMatrix_str) as JArray;
                    if (ordertypeMatrixs != null)
                    {
                        try
                        {
                            foreach (JObject matrix in ordertypeMatrixs)
                            {
                                // Every element overwrites the same four keys, so the last element
                                // wins. An element missing one of them throws, is logged, and
                                // stops the loop, keeping the values already written.
                                ret1.OrderTypeMatrix["BeginHHmm"] = matrix["BeginHHmm"].ToString();
                                ret1.OrderTypeMatrix["EndHHmm"] = matrix["EndHHmm"].ToString();
                                ret1.OrderTypeMatrix["LIMIT"] = matrix["LIMIT"].ToString();
                                ret1.OrderTypeMatrix["MARKET"] = matrix["MARKET"].ToString();
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }
                }

                decimal tickOut;
                // Three tick-size forms are accepted. A plain decimal such as "0.25" gives one
                // band with threshold 0. A JSON array such as [{"p":0,"v":0.01}] gives one band
                // per object. Semicolon text such as "0:0.01;10:0.05" gives bands (0, 0.01) and
                // (10, 0.05). An empty string fails the parse and ends up with an empty list.
                if (!decimal.TryParse(ret1.TickSize, out tickOut))
                {
                    // A malformed JSON array throws outside the inner try and makes the whole
                    // method return an empty, uncached struct.
                    if (ret1.TickSize.StartsWith("["))
                    {
                        JArray arr = JsonConvert.DeserializeObject(ret1.TickSize) as JArray;
                        if (arr != null)
                        {
                            try
                            {
                                for (int i = 0; i < arr.Count; i++)
                                {
                                    JObject obj = arr[i] as JObject;
                                    decimal p;
                                    // A p or v that does not parse stays 0; an element that is not
                                    // an object throws at obj["p"], is logged, and stops the loop
                                    // with the bands so far.
                                    decimal.TryParse(obj["p"].ToString(), out p);
                                    decimal v;
                                    decimal.TryParse(obj["v"].ToString(), out v);

                                    TickSize ts = new TickSize();
                                    ts.price = p;
                                    ts.value = v;
                                    ret1.TickSizeList.Add(ts);

                                    // The first band's tick replaces the TickSize text, so code
                                    // that reads TickSize as one number sees the lowest band.
                                    if (i == 0)
                                    {
                                        ret1.TickSize = v.ToString();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }
                    }
                    else
                    {
                        // Split form: each "price:tick" pair becomes a band; e.g. "0:0.01;10:0.05"
                        // gives thresholds 0 and 10.
                        string[] arr = ret1.TickSize.Split(';');
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // Empty pieces, such as the one after a trailing ';', are skipped.
                            if (arr[i].Trim() == "") { continue; }
                            string[] tempArr = arr[i].Split(':');
                            decimal p = 0;
                            decimal v = 0;
                            // Pieces without ':' add no band.
                            if (tempArr.Length > 1)
                            {
                                decimal.TryParse(tempArr[0], out p);
                                decimal.TryParse(tempArr[1], out v);

                                TickSize ts = new TickSize();
                                ts.price = p;
                                ts.value = v;
                                ret1.TickSizeList.Add(ts);

                                // The index is the position in the split array, so if the first
                                // piece was blank or had no ':', TickSize keeps its raw text.
                                if (i == 0)
                                {
                                    ret1.TickSize = v.ToString();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A plain tick applies to every price, so it becomes a single band with
                    // threshold 0.
                    TickSize ts = new TickSize();
                    ts.price = 0;
                    ts.value = tickOut;
                    ret1.TickSizeList.Add(ts);
                }

                // Empty source, numerator and denominator become "1"; only "" is replaced, not
                // null.
                if (ret1.QuoteSourceDenominator == "")
                {
                    ret1.QuoteSourceDenominator = "1";
                }

                if (ret1.Numerator == "")
                {
                    ret1.Numerator = "1";
                }

                if (ret1.Denominator == "")
                {
                    ret1.Denominator = "1";
                }

                // Cached only after every step succeeded; any earlier exception skips this line,
                // so the next call tries again.
                dict_InstrumentInfo[symbol] = ret1;
                return ret1;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            // Error result: a default struct with null lists and dictionaries, not cached.
            InstrumentInfo temp = new InstrumentInfo();
            return temp;
        }

        /// <summary>
        /// Default-key overload; it shares the symbol-only cache, so it returns whatever an earlier
        /// call with a param stored.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(string symbol)
        {
            try
            {
                // The empty param selects the "M" and "DEN" keys for numerator and denominator.
                return GetInstrumentInfo(symbol, "");
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null,e.Message + Environment.NewLine + e.StackTrace);
                return default(InstrumentInfo);
            }
        }

        /// <summary>
        /// Uncached direct lookup of the "Underlying" key; "" when no connection is usable or the
        /// call throws.
        /// </summary>
        public static string GetUnderlying(string symbol)
        {
            string result = "";
            try
            {
                result = GetSingleInstrumentInfo("Underlying", symbol);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        public static string GetUnderlying_F(string symbol)
        {
            string result = "";
            try
            {
                result = GetSingleInstrumentInfo("Underlying.F", symbol);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Same uncached lookup for "Underlying.G", a key that GetInstrumentInfo never fetches.
        /// </summary>
        public static string GetUnderlying_G(string symbol)
        {
            string result = "";
            try
            {
                result = GetSingleInstrumentInfo("Underlying.G", symbol);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Resolves an option's SetPRIADJ through the cached instrument struct and formats with
        /// GetProductShowNameWithSetPRIADJ. For any failure it returns the raw symbol, and an empty
        /// symbol returns "".
        /// </summary>
        public static string GetProductShowName(string symbol)
        {
            string ret = "";
            try
            {
                if (symbol != "")
                {
                    string SetPRIADJ = "";
                    // Only "TC.O." symbols carry an adjustment suffix; every other type is
                    // formatted with an empty SetPRIADJ.
                    if (symbol.StartsWith("TC.O."))
                    {
                        SetPRIADJ = GetInstrumentInfo(symbol).SetPRIADJ;
                        if (SetPRIADJ == null)
                        {
                            SetPRIADJ = "";
                        }
                    }
                    // The formatter caches by symbol, so the SetPRIADJ passed on a symbol's first
                    // call decides what later calls get.
                    ret = GetProductShowNameWithSetPRIADJ(symbol, SetPRIADJ);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace + " symbol=" + symbol);
                ret = symbol;
            }
            return ret;
        }

        /// <summary>
        /// Short name built from the dotted symbol parts: [1] is the type, [3] the product, [4] the
        /// month and, for options, [5] call or put, [6] the strike and [7] the strike's decimals.
        /// "TC.F.EXA.ABC.202406" gives "ABC 2406", "TC.S.EXA.XYZ" gives "XYZ", and
        /// "TC.O.EXA.ABC.202406.C.2.75" gives "ABC 2406 C2.75". Results are cached under the
        /// original symbol. Any exception returns the raw symbol uncached, so it is tried again
        /// next time.
        /// </summary>
        public static string GetProductShowName2(string symbol)
        {
            string cKey = symbol;
            string ret = "";
            try
            {
                if (symbol != "")
                {
                    if (dict_symbol_showName2.ContainsKey(cKey))
                    {
                        ret = dict_symbol_showName2[cKey];
                    }
                    else
                    {
                        // Options read indexes up to [6], and month "20xxxx" values are cut with
                        // Substring(2, 4); too few parts or a short month throws and falls to the
                        // catch.
                        string[] symbolArray = symbol.Split('.');
                        if (symbol.StartsWith("TC.S."))//股票
                        {
                            ret = symbolArray[3];
                        }
                        else if (symbol.StartsWith("TC.F."))//期貨
                        {
                            // A future without a month part shows the product alone.
                            if (symbolArray.Length > 4)
                            {
                                if (symbolArray[4].ToUpper() == "HOT")
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4];
                                }
                                else if (symbolArray[4].StartsWith("20"))
                                {
                                    if (symbolArray[4].Length >= 6)
                                    {
                                        // Drops the century and keeps year and month, e.g.
                                        // "202406" gives "2406"; months shorter than six
                                        // characters are shown as they are.
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4];
                                    }
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4];
                                }
                            }
                            else
                            {
                                ret = symbolArray[3];
                            }
                        }
                        else if (symbol.StartsWith("TC.O."))//選擇權
                        {
                            // Uncached lookup; this method does not go through the instrument
                            // struct.
                            string SetPRIADJ = GetSingleInstrumentInfo("SetPRIADJ", symbol);
                            bool isSH = false;
                            if (SetPRIADJ == null)
                            {
                                SetPRIADJ = "";
                            }
                            // Strips the suffix from the product part so the rest of the method
                            // sees the plain product. "XYZ_A" with SetPRIADJ "A" becomes "XYZ"
                            // because of the underscore test, and "XYZA" becomes "XYZ" through the
                            // plain-suffix test.
                            if (SetPRIADJ != "")
                            {
                                string[] symbolArray2 = symbol.Split('.');
                                string SingleExchangeProduct = "";
                                if (symbolArray2.Length > 2)
                                {
                                    SingleExchangeProduct = symbolArray2[2];
                                }
                                // Shanghai and Shenzhen options put the suffix after the strike;
                                // other exchanges put it after the month.
                                if (SingleExchangeProduct == "SSE" || SingleExchangeProduct == "SZSE")
                                {
                                    isSH = true;
                                }
                                if (symbolArray2.Length >= 4)
                                {
                                    if (symbolArray2[3].EndsWith("_" + SetPRIADJ))
                                    {
                                        int PRIADJLen = SetPRIADJ.Length;
                                        string PRIADJOri = symbolArray2[3].Substring(0, symbolArray2[3].Length - PRIADJLen - 1);
                                        symbol = symbol.Replace("." + symbolArray2[3], "." + PRIADJOri);
                                        symbolArray = symbol.Split('.');
                                    }
                                    else if (symbolArray2[3].EndsWith(SetPRIADJ))
                                    {
                                        int PRIADJLen = SetPRIADJ.Length;
                                        string PRIADJOri = symbolArray2[3].Substring(0, symbolArray2[3].Length - PRIADJLen);
                                        symbol = symbol.Replace("." + symbolArray2[3], "." + PRIADJOri);
                                        symbolArray = symbol.Split('.');
                                    }
                                }
                            }

                            // A rolling "HOT" month is shown as it is, with no suffix and no year
                            // cut.
                            if (symbolArray[4].ToUpper() == "HOT")//HOT18.08
                            {
                                string Strike = symbolArray[6];
                                // Splitting on '.' breaks a decimal strike in two, so parts [6]
                                // and [7] are joined again, e.g. "2" and "75" give "2.75".
                                if (symbolArray.Length > 7)
                                {
                                    Strike = symbolArray[6] + "." + symbolArray[7];
                                }
                                string PorC = symbolArray[5];
                                ret = symbolArray[3] + " " + symbolArray[4] + " " + PorC + Strike;
                            }
                            else//18.06
                            {
                                string Strike = symbolArray[6];
                                if (symbolArray.Length > 7)
                                {
                                    Strike = symbolArray[6] + "." + symbolArray[7];
                                }
                                string PorC = symbolArray[5];
                                // e.g. product "XYZ", month "202406", "C", strike "2.75",
                                // SetPRIADJ "A": Shanghai or Shenzhen gives "XYZ 2406 C2.75A", any
                                // other exchange gives "XYZ 2406A C2.75".
                                if (!string.IsNullOrEmpty(SetPRIADJ))
                                {
                                    if (isSH)
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4) + " " + PorC + Strike + SetPRIADJ;
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4) + SetPRIADJ + " " + PorC + Strike;
                                    }
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4) + " " + PorC + Strike;
                                }
                            }
                        }
                        else
                        {
                            ret = symbol;
                        }
                        // Stored under cKey, the symbol as passed in, so a later call with the
                        // suffixed symbol hits this entry.
                        dict_symbol_showName2[cKey] = ret;
                    }
                }
            }
            catch (Exception e)
            {
                // The raw symbol is returned and nothing is stored, so a malformed symbol is
                // parsed again on every call.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace + " symbol=" + symbol);
                ret = symbol;
            }
            return ret;
        }

        /// <summary>
        /// Variant for option displays with the strike first, e.g. "TC.O.EXA.ABC.202406.C.2.75"
        /// gives "2.75-C 2406 ABC". Stocks and futures are formatted as in GetProductShowName2.
        /// Results go to their own cache, and errors return the raw symbol uncached.
        /// </summary>
        public static string GetProductShowName3(string symbol)
        {
            string cKey = symbol;
            string ret = "";
            try
            {
                if (symbol != "")
                {
                    if (dict_symbol_showName3.ContainsKey(cKey))
                    {
                        ret = dict_symbol_showName3[cKey];
                    }
                    else
                    {
                        string[] symbolArray = symbol.Split('.');
                        if (symbol.StartsWith("TC.S."))//股票
                        {
                            ret = symbolArray[3];
                        }
                        else if (symbol.StartsWith("TC.F."))//期貨
                        {
                            if (symbolArray.Length > 4)
                            {
                                // Same month cut as GetProductShowName2; a "HOT" month falls to
                                // the else branch and is shown as it is.
                                if (symbolArray[4].StartsWith("20"))
                                {
                                    if (symbolArray[4].Length >= 6)
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4];
                                    }
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4];
                                }
                            }
                            else
                            {
                                ret = symbolArray[3];
                            }
                        }
                        else if (symbol.StartsWith("TC.O."))//選擇權
                        {
                            // Uncached SetPRIADJ lookup, stripped from the product part before
                            // formatting.
                            string SetPRIADJ = GetSingleInstrumentInfo("SetPRIADJ", symbol);
                            if (SetPRIADJ == null)
                            {
                                SetPRIADJ = "";
                            }
                            if (SetPRIADJ != "")
                            {
                                string[] symbolArry2 = symbol.Split('.');
                                // Only the plain-suffix form is stripped here, so "XYZ_A" with "A"
                                // becomes "XYZ_", keeping the underscore.
                                if (symbolArry2.Length >= 4 && symbolArry2[3].EndsWith(SetPRIADJ))
                                {
                                    int PRIADJLen = SetPRIADJ.Length;
                                    string PRIADJOri = symbolArry2[3].Substring(0, symbolArry2[3].Length - PRIADJLen);
                                    symbol = symbol.Replace("." + symbolArry2[3], "." + PRIADJOri);
                                    symbolArray = symbol.Split('.');
                                }
                            }

                            // A month starting with "20" gets the year cut and the suffix after
                            // the strike, e.g. strike "2.75", "A", "C" gives "2.75A-C 2406 XYZ".
                            if (symbolArray[4].StartsWith("20"))
                            {
                                string Strike = symbolArray[6];
                                if (symbolArray.Length > 7)
                                {
                                    Strike = symbolArray[6] + "." + symbolArray[7];
                                }
                                string PorC = symbolArray[5];
                                ret = Strike + SetPRIADJ + "-" + PorC + " " + symbolArray[4].Substring(2, 4) + " " + symbolArray[3];
                            }
                            else//18.06
                            {
                                // Other months, such as "HOT", are shown as they are, and the
                                // suffix is left out.
                                string PorC = symbolArray[5];
                                if (symbolArray.Length > 6)
                                {
                                    string Strike = symbolArray[6];
                                    if (symbolArray.Length > 7)
                                    {
                                        Strike = symbolArray[6] + "." + symbolArray[7];
                                    }
                                    ret = Strike + "-" + PorC + " " + symbolArray[4] + " " + symbolArray[3];
                                }
                                else
                                {
                                    // Symbols with no strike part show only call or put, month and
                                    // product.
                                    ret = PorC + " " + symbolArray[4] + " " + symbolArray[3];
                                }
                            }
                        }
                        else
                        {
                            ret = symbol;
                        }
                        dict_symbol_showName3[cKey] = ret;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace + " symbol=" + symbol);
                ret = symbol;
            }
            return ret;
        }

        /// <summary>
        /// Display name for any symbol, taking SetPRIADJ from the caller. Options get a localized
        /// call or put word and a strike, and the suffix sits after the strike for Shanghai and
        /// Shenzhen or after the month elsewhere. e.g. "TC.O.EXA.ABC.202406.C.2.75" with SetPRIADJ
        /// "" gives "ABC 2406 2.75 C", where "C" is the resource text. Results are cached by
        /// symbol, and errors return the raw symbol.
        /// </summary>
        public static string GetProductShowNameWithSetPRIADJ(string symbol, string SetPRIADJ)
        {
            string cKey = symbol;
            string ret = "";
            try
            {
                // Checked before the cache, so with OrderManager_STK "1" stock-underlying options
                // always read Instrument from the instrument struct, which is fetched twice here.
                if(((string)Func.GetAppCommonProperty("OrderManager_STK", "")) == "1")
                {
                    string Underlying = GetInstrumentInfo(cKey).Underlying;
                    if (cKey.StartsWith("TC.O.") && Underlying.StartsWith("TC.S."))
                    {
                        // An empty Instrument falls through to the normal formatting below.
                        ret = GetInstrumentInfo(cKey).Instrument;
                        if (ret != "")
                        {
                            dict_symbol_showNameSetPRIADJ[cKey] = ret;
                            return ret;
                        }
                    }
                }
                // An empty symbol returns "" without caching.
                if (symbol != "")
                {
                    if (dict_symbol_showNameSetPRIADJ.ContainsKey(cKey))
                    {
                        ret = dict_symbol_showNameSetPRIADJ[cKey];
                    }
                    else
                    {
                        string[] symbolArray = symbol.Split('.');
                        if (symbol.StartsWith("TC.S."))//股票
                        {
                            ret = symbolArray[3];
                        }
                        else if (symbol.StartsWith("TC.F."))//期貨
                        {
                            if (symbolArray.Length > 4)
                            {
                                if (symbolArray[4].ToUpper() == "HOT")
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4];
                                }
                                else if (symbolArray[4].StartsWith("20"))
                                {
                                    if (symbolArray[4].Length >= 6)
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4];
                                    }
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4];
                                }
                            }
                            else
                            {
                                ret = symbolArray[3];
                            }
                        }
                        else if (symbol.StartsWith("TC.O."))//選擇權
                        {
                            string SingleExchangeProduct = "";
                            string[] symbolArray2 = symbol.Split('.');
                            if (symbolArray2.Length > 2)
                            {
                                SingleExchangeProduct = symbolArray2[2];
                            }
                            // Symbols without ".C" or ".P" anywhere are returned raw and uncached.
                            // The test is a substring check, so an exchange part beginning with C
                            // or P, such as ".CFFEX", also passes it.
                            if (!symbol.Contains(".C") && !symbol.Contains(".P"))
                            {
                                return symbol;
                            }
                            if (SetPRIADJ == null)
                            {
                                SetPRIADJ = "";
                            }
                            // Removes the suffix, with or without a leading underscore, from the
                            // product part, e.g. "XYZ_A" or "XYZA" with "A" both become "XYZ".
                            if (SetPRIADJ != "")
                            {
                                symbolArray2 = symbol.Split('.');
                                if (symbolArray2.Length >= 4 && symbolArray2[3].EndsWith(SetPRIADJ))
                                {
                                    int PRIADJLen = SetPRIADJ.Length;
                                    string PRIADJOri = "";
                                    if (symbolArray2[3].EndsWith("_" + SetPRIADJ))
                                    {
                                        PRIADJOri = symbolArray2[3].Substring(0, symbolArray2[3].Length - (PRIADJLen + 1));
                                    }
                                    else
                                    {
                                        PRIADJOri = symbolArray2[3].Substring(0, symbolArray2[3].Length - PRIADJLen);
                                    }
                                    symbol = symbol.Replace("." + symbolArray2[3], "." + PRIADJOri);
                                    symbol = symbol.Replace("." + symbolArray2[3], "." + PRIADJOri);
                                    symbolArray = symbol.Split('.');
                                }
                            }

                            // Reads the strike from the already stripped parts; decimal strikes
                            // are joined again from parts [6] and [7].
                            string Strike = symbolArray[6];
                            if (symbolArray.Length > 7)
                            {
                                Strike = symbolArray[6] + "." + symbolArray[7];
                            }

                            string PorC = symbolArray[5];

                            // The call or put letter is replaced by resource text chosen per
                            // exchange group. Shanghai and Shenzhen use k01/k02, TWF uses k03/k04,
                            // and every other exchange uses k05/k06, the same pair as the listed
                            // mainland futures exchanges.
                            if(symbol.StartsWith("TC.O.SSE") || symbol.StartsWith("TC.O.SZSE"))
                            {
                                if (PorC.ToUpper() == "C")
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k01", "C");
                                }
                                else
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k02", "P");
                                }
                            }
                            else if (symbol.StartsWith("TC.O.TWF")) //中文C, P 英文Call, Put
                            {
                                if (PorC.ToUpper() == "C")
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k03", "C");
                                }
                                else
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k04", "P");
                                }
                            }
                            else if (symbol.StartsWith("TC.O.CFFEX") || symbol.StartsWith("TC.O.DCE")
                                || symbol.StartsWith("TC.O.CZCE") || symbol.StartsWith("TC.O.SHFE")) // 中文專C, 專P  英文Call, Put
                            {
                                if (PorC.ToUpper() == "C")
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k05", "C");
                                }
                                else
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k06", "P");
                                }
                            }
                            else
                            {
                                if (PorC.ToUpper() == "C")
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k05", "C");
                                }
                                else
                                {
                                    PorC = (string)Func.GetResource("TCoreAPI.ProductName.k06", "P");
                                }
                            }

                            // Month "HOT..." stays whole, "20xxxx" is cut to four characters, and
                            // shorter or other months stay whole; in every form the suffix follows
                            // the strike for Shanghai and Shenzhen and the month otherwise.
                            if (symbolArray[4].ToUpper().StartsWith("HOT"))//HOT18.08
                            {
                                if(SingleExchangeProduct == "SSE" || SingleExchangeProduct == "SZSE")
                                {
                                    // e.g. "XYZ HOT 2.75A C" here, against "XYZ HOTA 2.75 C" for
                                    // other exchanges.
                                    ret = symbolArray[3] + " " + symbolArray[4] + " " + Strike + SetPRIADJ + " " + PorC;
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4] + SetPRIADJ + " " + Strike + " " + PorC;
                                }
                            }
                            else if (symbolArray[4].StartsWith("20"))//2018.08
                            {
                                if (symbolArray[4].Length >= 6)
                                {
                                    if (SingleExchangeProduct == "SSE" || SingleExchangeProduct == "SZSE")
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4) + " " + Strike + SetPRIADJ + " " + PorC;
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4].Substring(2, 4) + SetPRIADJ + " " + Strike + " " + PorC;
                                    }
                                }
                                else
                                {
                                    if (SingleExchangeProduct == "SSE" || SingleExchangeProduct == "SZSE")
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4] + " " + Strike + SetPRIADJ + " " + PorC;
                                    }
                                    else
                                    {
                                        ret = symbolArray[3] + " " + symbolArray[4] + SetPRIADJ + " " + Strike + " " + PorC;
                                    }
                                }
                            }
                            else
                            {
                                if (SingleExchangeProduct == "SSE" || SingleExchangeProduct == "SZSE")
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4] + " " + Strike + SetPRIADJ + " " + PorC;
                                }
                                else
                                {
                                    ret = symbolArray[3] + " " + symbolArray[4] + SetPRIADJ + " " + Strike + " " + PorC;
                                }
                            }
                        }
                        else
                        {
                            ret = symbol;
                        }
                        // Stored under the incoming symbol before stripping, so the unsuffixed
                        // form does not share this entry.
                        dict_symbol_showNameSetPRIADJ[cKey] = ret;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a symbol with too few parts, logs and returns the raw
                // symbol without caching.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace + " symbol=" + symbol);
                ret = symbol;
            }
            return ret;
        }

        /// <summary>
        /// Fills a product label and a product name for a single or spread order. The spread label
        /// comes from an exchange-specific resource, then the caller's _SpreadTypeString, then a
        /// generic resource. Without a spread label the legs are joined with " &amp; "; with one
        /// the label is prefixed, e.g. "SPD ABC 2406 &amp; ABC 2409". Empty results fall back to
        /// the symbol, and the name falls back to the product. Exceptions are swallowed, leaving
        /// both refs as far as they were filled.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString,
            ref string _Product, ref string _ProductName)
        {
            try
            {
                string SpreadTypeString = "";

                // Part [2] is the exchange, so e.g. spread type "2" on exchange "EXA" looks up
                // resource "TCoreAPI.SpreadType.k2.EXA" first.
                string[] arrySymbol = _Symbol.Split('.');
                if (arrySymbol.Length >= 3)
                {
                    string SingleExchangeProduct = arrySymbol[2];
                    SpreadTypeString = (string)Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + SingleExchangeProduct, "");
                }

                // A caller-supplied label always beats the exchange-specific resource.
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    SpreadTypeString = _SpreadTypeString;
                }

                // The generic per-type resource is tried only when both earlier sources gave
                // nothing.
                if (SpreadTypeString == "")
                {
                    SpreadTypeString = (string)Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "");
                }

                // Type empty or "0", or no label found, means the order is shown as a plain symbol
                // or as a leg pair.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(SpreadTypeString))
                {
                    // IndexOf > 0 requires a '^' after the first character; a symbol starting with
                    // '^' is formatted as a single symbol.
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string tempSymbolA = GetProductShowName(_SymbolA);
                            string tempSymbolB = GetProductShowName(_SymbolB);
                            _Product = tempSymbolA + " & " + tempSymbolB;

                            string tempSymbolAN = GetSymbolName(_SymbolA);
                            string tempSymbolBN = GetSymbolName(_SymbolB);
                            _ProductName = tempSymbolAN + " & " + tempSymbolBN;
                        }
                        else
                        {
                            // Without both legs a '^' symbol shows as is, and _ProductName is left
                            // for the final fallback.
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        _Product = GetProductShowName(_Symbol);
                        _ProductName = GetSymbolName(_Symbol);
                    }
                }
                else //複式委託
                {
                    // Spread orders start both outputs with the label, then append the leg names.
                    _Product = SpreadTypeString;
                    _ProductName = SpreadTypeString;

                    string tempSymbolA = GetProductShowName(_SymbolA);
                    string tempSymbolB = GetProductShowName(_SymbolB);
                    // Known leg show names give e.g. "SPD ABC 2406 & ABC 2409".
                    if (tempSymbolA != "" && tempSymbolB != "")
                    {
                        _Product = _Product + " " + tempSymbolA + " & " + tempSymbolB;
                    }
                    else
                    {
                        // Without show names the legs come from the symbol itself: the part before
                        // '^' drops its first three dotted parts, e.g. "TC.F.EXA.ABC.2406^2409"
                        // gives "SPD ABC.2406 & 2409".
                        string[] arrySymbol2 = _Symbol.Split('^');
                        if (arrySymbol2.Length > 1)
                        {
                            tempSymbolA = arrySymbol2[0];

                            string[] symbolArray = tempSymbolA.Split('.');
                            // Parts from index 3 on are joined again with '.', keeping product and
                            // month together.
                            if (symbolArray.Length > 3)
                            {
                                tempSymbolA = "";
                                for (int i = 3; i < symbolArray.Length; i++)
                                {
                                    if (tempSymbolA.Length > 0)
                                    {
                                        tempSymbolA += ".";
                                    }
                                    tempSymbolA += symbolArray[i];
                                }
                            }
                            // A first leg with three or fewer parts keeps its raw text.
                            if (tempSymbolA == "")
                            {
                                tempSymbolA = arrySymbol2[0];
                            }

                            tempSymbolB = arrySymbol2[1];

                            _Product = _Product + " " + tempSymbolA + " & " + tempSymbolB;
                        }
                        else
                        {
                            string tempSymbol = GetProductShowName(_Symbol);
                            if (tempSymbol != "")
                            {
                                _Product = tempSymbol;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // The name half repeats the same fallbacks with GetSymbolName in place of
                    // GetProductShowName.
                    tempSymbolA = GetSymbolName(_SymbolA);
                    tempSymbolB = GetSymbolName(_SymbolB);
                    if (tempSymbolA != "" && tempSymbolB != "")
                    {
                        _ProductName = _ProductName + " " + tempSymbolA + " & " + tempSymbolB;
                    }
                    else
                    {
                        string[] arrySymbol2 = _Symbol.Split('^');
                        if (arrySymbol2.Length > 1)
                        {
                            tempSymbolA = arrySymbol2[0];

                            string[] symbolArray = tempSymbolA.Split('.');
                            if (symbolArray.Length > 3)
                            {
                                tempSymbolA = "";
                                for (int i = 3; i < symbolArray.Length; i++)
                                {
                                    if (tempSymbolA.Length > 0)
                                    {
                                        tempSymbolA += ".";
                                    }
                                    tempSymbolA += symbolArray[i];
                                }
                            }
                            if (tempSymbolA == "")
                            {
                                tempSymbolA = arrySymbol2[0];
                            }

                            tempSymbolB = arrySymbol2[1];

                            _ProductName = _ProductName + " " + tempSymbolA + " & " + tempSymbolB;
                        }
                        else
                        {
                            string tempSymbol = GetSymbolName(_Symbol);
                            if (tempSymbol != "")
                            {
                                _ProductName = tempSymbol;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }

                // A final guard so a caller never receives an empty product.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }

                // The name falls back to the already resolved product, not to the raw symbol.
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cached expiration text; only non-empty answers are stored, so symbols without a date ask
        /// the API on every call. Errors return "".
        /// </summary>
        public static string GetExpirationDate(string symbol)
        {
            string ret = "";
            try
            {
                if (dict_expirationDate.ContainsKey(symbol))
                {
                    ret = dict_expirationDate[symbol];
                }
                else
                {
                    if (QuoteAPI != null)
                    {
                        ret = QuoteAPI.GetExpirationDate(symbol);
                    }
                    else if (ConnectChecker.QuoteAPI_connected)
                    {
                        ret = ConnectChecker.QuoteAPI.GetExpirationDate(symbol);
                    }
                    if (ret != "")
                    {
                        dict_expirationDate[symbol] = ret;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null,e.Message + Environment.NewLine + e.StackTrace + " symbol="+ symbol);
                // Unlike GetSymbolName, a failure yields "" rather than the symbol.
                ret = "";
            }
            return ret;
        }

        /// <summary>
        /// Cached symbol name; only non-empty answers are stored, "" comes back when no connection
        /// is usable, and a thrown error returns the symbol itself.
        /// </summary>
        public static string GetSymbolName(string symbol)
        {
            string ret = "";
            try
            {
                if (dict_symbolName.ContainsKey(symbol))
                {
                    ret = dict_symbolName[symbol];
                }
                else
                {
                    if (QuoteAPI != null)
                    {
                        ret = QuoteAPI.GetSymbolName(symbol);
                    }
                    else if (ConnectChecker.QuoteAPI_connected)
                    {
                        ret = ConnectChecker.QuoteAPI.GetSymbolName(symbol);
                    }
                    if (ret != "")
                    {
                        dict_symbolName[symbol] = ret;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace + " symbol=" + symbol);
                ret = symbol;
            }
            return ret;
        }

        /// <summary>
        /// Tick size for one price. A single band applies to every price. Otherwise the scan runs
        /// from the last band backward and takes the first whose threshold is strictly below the
        /// price. With bands (0, 0.01) and (10, 0.05), price 12 gives 0.05 and price 10 gives 0.01,
        /// because 10 &gt; 10 is false; price 0 or below matches no band and gives 0. A default
        /// struct's null list throws, is logged, and also gives 0.
        /// </summary>
        public static decimal GetPriceTickSize(string symbol, decimal price)
        {
            decimal tickSize = 0;
            try
            {
                InstrumentInfo info = GetInstrumentInfo(symbol);
                // With one band even negative prices get its tick, unlike the multi-band scan.
                if (info.TickSizeList.Count == 1)
                {
                    tickSize = info.TickSizeList[0].value;
                }
                else
                {
                    for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                    {
                        TickSize ts = info.TickSizeList[i];
                        // Strict comparison, so a price exactly on a threshold uses the band below
                        // it.
                        if (price > ts.price)
                        {
                            tickSize = ts.value;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI.Util", e.Message + Environment.NewLine + e.StackTrace);
            }
            return tickSize;
        }

        /// <summary>
        /// Returns [down, up]: the tick for stepping below price and for stepping above it. They
        /// differ only at an exact band threshold. With bands (0, 0.01) and (10, 0.05), price 10
        /// gives [0.01, 0.05], while 12 gives [0.05, 0.05]. No match gives [0, 0]. If the
        /// instrument list is null the catch returns an empty list, and a caller indexing [1]
        /// throws.
        /// </summary>
        public static List<decimal> GetPriceTickSize2(string symbol, decimal price)
        {
            List<decimal> result = new List<decimal>();
            try
            {
                InstrumentInfo info = GetInstrumentInfo(symbol);
                if (info.TickSizeList.Count == 1)
                {
                    result.Add(info.TickSizeList[0].value);
                    result.Add(info.TickSizeList[0].value);
                }
                else
                {
                    for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                    {
                        TickSize ts = info.TickSizeList[i];
                        // Exact threshold hit: going down uses the band below, going up uses this
                        // band.
                        if (price == ts.price)
                        {
                            // At the first threshold there is no lower band, so both directions
                            // use its tick.
                            if (i == 0)
                            {
                                result.Add(ts.value); //down
                                result.Add(ts.value); //up
                            }
                            else
                            {
                                TickSize ts2 = info.TickSizeList[i - 1];
                                result.Add(ts2.value); //down
                                result.Add(ts.value); //up
                            }
                            break;
                        }
                    }
                    // Not on a threshold: both directions use the band strictly below the price.
                    if (result.Count == 0)
                    {
                        for (int i = info.TickSizeList.Count - 1; i >= 0; i--)
                        {
                            TickSize ts = info.TickSizeList[i];
                            if (price > ts.price)
                            {
                                result.Add(ts.value);//down
                                result.Add(ts.value);//up
                                break;
                            }
                        }
                    }
                }

                // Guarantees two elements on the normal path, so callers can index [0] and [1].
                if (result.Count == 0)
                {
                    result.Add(decimal.Zero);
                    result.Add(decimal.Zero);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI.Util", e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Moves price by tick steps, asking for the band at each intermediate price so band edges
        /// are crossed correctly. With bands (0, 0.01) and (10, 0.05), 9.99 up two ticks gives
        /// 10.00 and then 10.05, and 10.05 down two gives 10.00 and then 9.99. A tick of 0 returns
        /// the price unchanged. On failure the price reached so far is returned.
        /// </summary>
        public static decimal GetPriceByTick(string symbol, decimal price, int tick)
        {
            decimal result = price;
            try
            {
                if (tick > 0)
                {
                    // Every step calls GetPriceTickSize2 and so GetInstrumentInfo, which is a
                    // cache read once the symbol is built.
                    for (; tick > 0; tick--)
                    {
                        List<decimal> tickSize = GetPriceTickSize2(symbol, result);
                        result += tickSize[1];//up
                    }
                }
                else
                {
                    // A zero tick size, e.g. a price outside every band, leaves the price where it
                    // is for the remaining steps.
                    for (; tick < 0; tick++)
                    {
                        List<decimal> tickSize = GetPriceTickSize2(symbol, result);
                        result -= tickSize[0];//down
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI.Util", e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Turns a scaled integer price into display text. It divides by Defines.PRICE_FACTOR,
        /// applies the symbol's multiplier, renders a fraction when a denominator applies, and
        /// rounds to the decimal places of the tick size. Results are cached per "symbol,price", so
        /// showZeroNumerator only affects prices not yet shown. Errors give "-".
        /// </summary>
        public static string ConvertToDisplay(string symbol, long price)
        {
            try
            {
                // The cache check comes before everything else, so even the "Market" and zero
                // cases are answered from it once stored.
                if (dict_symbol_price.ContainsKey(symbol + "," + price) == true)
                {
                    return dict_symbol_price[symbol + "," + price];
                }

                // Only these two exact values are replaced by the resource text under
                // "TCoreAPI.k001", and that text is not cached.
                if (price == 9999999990000000 || price == -9999999990000000)
                {
                    return (string)Func.GetResource("TCoreAPI.k001", "Market");
                }

                // -1 stands for no tick information; it keeps every digit instead of rounding.
                int digit = -1;

                string num = "";
                string den = "";
                // Multiplier and denominator come straight from the "M" and "DEN" keys, not from
                // the instrument struct; empty answers are not cached and are asked again next
                // time.
                if (dict_Numerator.TryGetValue(symbol, out num) == false)
                {
                    num = Util.GetSingleInstrumentInfo(QuoteMultiplier, symbol);
                    if (string.IsNullOrEmpty(num) == false)
                    {
                        dict_Numerator[symbol] = num;
                    }
                }
                if (dict_Denominator.TryGetValue(symbol, out den) == false)
                {
                    den = Util.GetSingleInstrumentInfo(QuoteDenominator, symbol);
                    if (string.IsNullOrEmpty(den) == false)
                    {
                        dict_Denominator[symbol] = den;
                    }
                }

                // Digits are cached per symbol, so a tick-size change on the server does not
                // affect symbols already shown.
                if (dict_symbol_digit.ContainsKey(symbol))
                {
                    digit = dict_symbol_digit[symbol];
                }
                else
                {
                    string tickSizeUnderlying = "";
                    string ticksize = "";
                    if (dict_TickSizeUnderlying.TryGetValue(symbol, out tickSizeUnderlying) == false)
                    {
                        tickSizeUnderlying = Util.GetSingleInstrumentInfo("TickSize.Underlying", symbol);
                        if (string.IsNullOrEmpty(tickSizeUnderlying) == false)
                        {
                            dict_TickSizeUnderlying[symbol] = tickSizeUnderlying;
                        }
                    }
                    // The raw tick text is cut at the first ';', so a banded "0:0.01;10:0.05"
                    // keeps "0:0.01", whose digits after '.' count 2.
                    if (dict_TickSize.TryGetValue(symbol, out ticksize) == false)
                    {
                        ticksize = Util.GetSingleInstrumentInfo("2", symbol);
                        if (string.IsNullOrEmpty(ticksize) == false)
                        {
                            // Only the first band sets the digits, so higher bands with coarser
                            // ticks still show that many places.
                            if (ticksize.Contains(";"))
                            {
                                ticksize = ticksize.Split(';')[0];
                            }
                            dict_TickSize[symbol] = ticksize;
                        }
                    }

                    // Part [4] is the month; a future with fewer than five parts has none and
                    // takes its digits from the underlying's tick instead.
                    string resetYYMM = "";
                    string[] symbolArray = symbol.Split('.');
                    if (symbolArray.Length > 4)
                    {
                        resetYYMM = symbolArray[4];
                    }

                    // e.g. TickSize.Underlying "0.25" gives 2 digits and "5" gives 0; an empty
                    // value leaves -1.
                    if (symbol.StartsWith("TC.F.") && string.IsNullOrEmpty(resetYYMM))
                    {
                        if (tickSizeUnderlying != null && tickSizeUnderlying != "")
                        {
                            if (tickSizeUnderlying.Contains("."))
                            {
                                digit = tickSizeUnderlying.Split('.')[1].Length;
                            }
                            else
                            {
                                digit = 0;
                            }
                        }
                    }
                    else
                    {
                        // The same digit rule applied to the symbol's own first-band tick.
                        if (ticksize != null && ticksize != "")
                        {
                            if (ticksize.Contains("."))
                            {
                                digit = ticksize.Split('.')[1].Length;
                            }
                            else
                            {
                                digit = 0;
                            }
                        }
                    }

                    // Symbols ending in "V", in any case, always show whole numbers.
                    if (symbol.ToUpper().EndsWith("V"))
                    {
                        digit = 0;
                    }
                    // Cached even when -1, so a symbol without tick data keeps showing full
                    // precision.
                    dict_symbol_digit[symbol] = digit;
                }

                // Zero and long.MinValue are tested after the digit work, and their results are
                // not cached.
                if (price == 0)
                {
                    return "0";
                }
                // long.MinValue is shown as "-".
                if (price == long.MinValue)
                {
                    return "-";
                }

                decimal itemMultiplier = 0;
                decimal itemDenominator = 0;
                // Unparsable, zero or negative factors are treated as 1.
                decimal.TryParse(num, out itemMultiplier);
                decimal.TryParse(den, out itemDenominator);
                if (itemMultiplier <= 0)
                {
                    itemMultiplier = 1;
                }
                if (itemDenominator <= 0)
                {
                    itemDenominator = 1;
                }

                // Any factor other than 1 takes the scaled path; with both equal to 1 the plain
                // path below is used.
                if (itemMultiplier != 1 || itemDenominator != 1)
                {
                    // e.g. a scaled price that divides to 101.5 with multiplier 2 gives tempPrice
                    // 203.
                    decimal tempPrice = (decimal)price / Defines.PRICE_FACTOR * itemMultiplier;
                    if (itemDenominator == 1)
                    {
                        if (digit == -1)
                        {
                            decimal resultPrice = tempPrice.Normalize();
                            string ret = resultPrice.ToString();
                            dict_symbol_price[symbol + "," + price] = ret;
                            return ret;
                        }
                        else if (digit == 0)
                        {
                            decimal resultPrice = tempPrice.Normalize();
                            // digit 0 floors instead of rounding here, so 203.7 shows "203" and
                            // -101.2 shows "-102".
                            string ret = Math.Floor(resultPrice).ToString();
                            dict_symbol_price[symbol + "," + price] = ret;
                            return ret;
                        }
                        else
                        {
                            // Rounds half away from zero, then Normalize strips trailing zeros,
                            // e.g. 101.505 at 2 digits gives "101.51" and 101.50 gives "101.5".
                            decimal resultPrice = Math.Round(tempPrice, digit, MidpointRounding.AwayFromZero).Normalize();
                            string ret = resultPrice.ToString();
                            dict_symbol_price[symbol + "," + price] = ret;
                            return ret;
                        }
                    }
                    else
                    {
                        // Fraction display: the integer part stays and the decimal part times the
                        // denominator becomes the numerator.
                        string str = tempPrice.ToString();
                        if (str.Contains('.'))
                        {
                            // e.g. 101.25 with denominator "32" splits into "101" and "25", and
                            // 0.25 × 32 = 8 gives "101 8/32".
                            string[] arryStr = str.Split('.');
                            string tempStr1 = arryStr[0];
                            string tempStr2;
                            if (digit == -1)
                            {
                                // The numerator keeps every digit here, e.g. 0.3 × 32 gives "9.6".
                                tempStr2 = (decimal.Parse("0." + arryStr[1]) * itemDenominator).Normalize().ToString();
                            }
                            else if (digit == 0)
                            {
                                tempStr2 = Math.Floor((decimal.Parse("0." + arryStr[1]) * itemDenominator).Normalize()).ToString();
                            }
                            else
                            {
                                tempStr2 = Math.Round(decimal.Parse("0." + arryStr[1]) * itemDenominator, digit, MidpointRounding.AwayFromZero).Normalize().ToString();
                            }

                            // A price whose integer and numerator both come out as 0 is shown as
                            // "-".
                            if (tempStr1 == "0" && tempStr2 == "0")
                            {
                                string ret = "-";
                                dict_symbol_price[symbol + "," + price] = ret;
                                return ret;
                            }
                            else
                            {
                                string ret = tempStr1 + " " + tempStr2 + "/" + den;
                                dict_symbol_price[symbol + "," + price] = ret;
                                return ret;
                            }
                        }
                        else
                        {
                            // A price with no decimal point is whole: "0" stays "0", and any other
                            // value shows with " 0/den" only when showZeroNumerator is true.
                            if (str == "0")
                            {
                                string ret = "0";
                                dict_symbol_price[symbol + "," + price] = ret;
                                return ret;
                            }
                            else
                            {
                                string ret = str + " 0/" + den;
                                if(showZeroNumerator)
                                {
                                    dict_symbol_price[symbol + "," + price] = ret;
                                    return ret;
                                }
                                else
                                {
                                    ret = str;
                                    dict_symbol_price[symbol + "," + price] = ret;
                                    return ret;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Plain path: divide by PRICE_FACTOR, round to digit places half away from
                    // zero, and strip trailing zeros.
                    if (digit == -1)
                    {
                        string ret = (((decimal)price / Defines.PRICE_FACTOR)).Normalize().ToString();
                        dict_symbol_price[symbol + "," + price] = ret;
                        return ret;
                    }
                    else if (digit == 0)
                    {
                        string ret = Math.Round(((decimal)price / Defines.PRICE_FACTOR), digit, System.MidpointRounding.AwayFromZero).Normalize().ToString();
                        dict_symbol_price[symbol + "," + price] = ret;
                        return ret;
                    }
                    else
                    {
                        string ret = Math.Round(((decimal)price / Defines.PRICE_FACTOR), digit, System.MidpointRounding.AwayFromZero).Normalize().ToString();
                        dict_symbol_price[symbol + "," + price] = ret;
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, such as a failed numerator parse, return "-" without caching.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "-";
            }
        }

        /// <summary>
        /// Same conversion as ConvertToDisplay with padding options and no result cache. showDigit
        /// pads to the tick's decimal places, e.g. 101.5 with digit 2 gives "101.50". minDigit
        /// raises the digit count, e.g. digit 1 with minDigit 3 gives 3. Digits are cached per
        /// "symbol,minDigit", so each minDigit value has its own entry.
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long price, bool showDigit = true, int minDigit = 0)
        {
            try
            {
                if (price == 9999999990000000 || price == -9999999990000000)
                {
                    return (string)Func.GetResource("TCoreAPI.k001", "Market");
                }

                int digit = -1;
                string num = "";
                string den = "";
                if (dict_Numerator.TryGetValue(symbol, out num) == false)
                {
                    num = Util.GetSingleInstrumentInfo(QuoteMultiplier, symbol);
                    if (string.IsNullOrEmpty(num) == false)
                    {
                        dict_Numerator[symbol] = num;
                    }
                }
                if (dict_Denominator.TryGetValue(symbol, out den) == false)
                {
                    den = Util.GetSingleInstrumentInfo(QuoteDenominator, symbol);
                    if (string.IsNullOrEmpty(den) == false)
                    {
                        dict_Denominator[symbol] = den;
                    }
                }

                // The suffix keeps these entries apart from ConvertToDisplay's plain symbol keys
                // in the shared dictionary.
                string cKey = symbol + "," + minDigit;
                if (dict_symbol_digit.ContainsKey(cKey))
                {
                    digit = dict_symbol_digit[cKey];
                }
                else
                {
                    string tickSizeUnderlying = "";
                    string ticksize = "";
                    if (dict_TickSizeUnderlying.TryGetValue(symbol, out tickSizeUnderlying) == false)
                    { 
                        tickSizeUnderlying = Util.GetSingleInstrumentInfo("TickSize.Underlying", symbol);
                        if (string.IsNullOrEmpty(tickSizeUnderlying) == false)
                        {
                            dict_TickSizeUnderlying[symbol] = tickSizeUnderlying;
                        }
                    }
                    if (dict_TickSize.TryGetValue(symbol, out ticksize) == false)
                    { 
                        ticksize = Util.GetSingleInstrumentInfo("2", symbol);
                        if (string.IsNullOrEmpty(ticksize) == false)
                        {
                            if (ticksize.Contains(";"))
                            {
                                ticksize = ticksize.Split(';')[0];
                            }
                            dict_TickSize[symbol] = ticksize;
                        }
                    }
                    
                    string resetYYMM = "";
                    string[] symbolArray = symbol.Split('.');
                    if (symbolArray.Length > 4)
                    {
                        resetYYMM = symbolArray[4];
                    }

                    if (symbol.StartsWith("TC.F.") && string.IsNullOrEmpty(resetYYMM))
                    {
                        if (!string.IsNullOrEmpty(tickSizeUnderlying))
                        {
                            if (tickSizeUnderlying.Contains("."))
                            {
                                digit = tickSizeUnderlying.Split('.')[1].Length;
                            }
                            else
                            {
                                digit = 0;
                            }
                        }
                    }
                    else
                    {
                        if (ticksize != null && ticksize != "")
                        {
                            if (ticksize.Contains("."))
                            {
                                digit = ticksize.Split('.')[1].Length;
                            }
                            else
                            {
                                digit = 0;
                            }
                        }
                    }

                    // minDigit only raises the count, and the "V" rule below still forces 0.
                    if (minDigit > 0 && digit < minDigit)
                    {
                        digit = minDigit;
                    }

                    if (symbol.ToUpper().EndsWith("V"))
                    {
                        digit = 0;
                    }
                    // Cached after the minDigit and "V" adjustments, so those take effect only on
                    // the first call for each key.
                    dict_symbol_digit[cKey] = digit;
                }

                if (price == 0)
                {
                    return "0";
                }
                if (price == long.MinValue)
                {
                    return "-";
                }

                decimal itemMultiplier = 0;
                decimal itemDenominator = 0;
                decimal.TryParse(num, out itemMultiplier);
                decimal.TryParse(den, out itemDenominator);
                if (itemMultiplier <= 0)
                {
                    itemMultiplier = 1;
                }
                if (itemDenominator <= 0)
                {
                    itemDenominator = 1;
                }

                if (itemMultiplier != 1 || itemDenominator != 1)
                {
                    decimal tempPrice = (decimal)price / Defines.PRICE_FACTOR * itemMultiplier;
                    if (itemDenominator == 1)
                    {
                        // Multiplier path with padding; a -1 digit count shows tempPrice as it is
                        // and 0 floors.
                        if (showDigit)
                        {
                            if (digit == -1)
                            {
                                return tempPrice.ToString();
                            }
                            else if (digit == 0)
                            {
                                decimal resultPrice = Math.Floor(tempPrice);
                                return resultPrice.ToString();
                            }
                            else
                            {
                                // Padding drops one place for each character after the first in
                                // the multiplier text, e.g. multiplier "100" and digit 4 give
                                // "f2". When that goes negative the value is shown normalized.
                                int digitValue = num.Length - 1;
                                if ((digit - digitValue) >= 0)
                                {
                                    decimal resultPrice = tempPrice.Normalize();
                                    // Fixed-point formatting pads with zeros, e.g. 203.5 with "f2"
                                    // gives "203.50".
                                    return resultPrice.ToString("f" + (digit - digitValue));
                                }
                                else
                                {
                                    decimal resultPrice = tempPrice.Normalize();
                                    return resultPrice.ToString();
                                }
                            }
                        }
                        {
                            // Reached only when showDigit is false; the normalized value drops
                            // trailing zeros.
                            decimal resultPrice = tempPrice.Normalize();
                            return resultPrice.ToString();
                        }
                    }
                    else
                    {
                        // Normalized before splitting, unlike ConvertToDisplay, so trailing zeros
                        // never create a spurious fractional part.
                        string str = tempPrice.Normalize().ToString();
                        if (str.Contains('.'))
                        {
                            string[] arryStr = str.Split('.');
                            string tempStr1 = arryStr[0];
                            string tempStr2;
                            if (digit == -1)
                            {
                                tempStr2 = (decimal.Parse("0." + arryStr[1]) * itemDenominator).Normalize().ToString();
                            }
                            else if (digit == 0)
                            {
                                tempStr2 = Math.Floor((decimal.Parse("0." + arryStr[1]) * itemDenominator).Normalize()).ToString();
                            }
                            else
                            {
                                tempStr2 = Math.Round(decimal.Parse("0." + arryStr[1]) * itemDenominator, digit, MidpointRounding.AwayFromZero).Normalize().ToString();
                            }

                            // The numerator is compared as a number, so "0.0" also counts as zero
                            // and gives "-".
                            if (tempStr1 == "0" && decimal.Parse(tempStr2) == decimal.Zero)
                            {
                                return "-";
                            }
                            else
                            {
                                return tempStr1 + " " + tempStr2 + "/" + den;
                            }
                        }
                        else
                        {
                            if (str == "0")
                            {
                                return "0";
                            }
                            else
                            {
                                string ret = str + " 0/" + den;
                                if (showZeroNumerator)
                                {
                                    return ret;
                                }
                                else
                                {
                                    ret = str;
                                    return ret;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Plain path with padding: digit 2 turns 101.5 into "101.50", and digit 0
                    // rounds half away from zero.
                    if (showDigit)
                    {
                        if (digit == -1)
                        {
                            string ret = (((decimal)price / Defines.PRICE_FACTOR)).Normalize().ToString();
                            return ret;
                        }
                        else if (digit == 0)
                        {
                            string ret = Math.Round(((decimal)price / Defines.PRICE_FACTOR), digit, MidpointRounding.AwayFromZero).Normalize().ToString();
                            return ret;
                        }
                        else
                        {
                            // Normalize removes trailing zeros and "f" then adds exactly digit
                            // places back.
                            string ret = Math.Round(((decimal)price / Defines.PRICE_FACTOR), digit, MidpointRounding.AwayFromZero).Normalize().ToString("f" + digit);
                            return ret;
                        }
                    }
                    else
                    {
                        // Without showDigit, a digit count of 0 keeps the full value instead of
                        // rounding, and positive counts round without padding.
                        if (digit == -1)
                        {
                            string ret = (((decimal)price / Defines.PRICE_FACTOR)).Normalize().ToString();
                            return ret;
                        }
                        else if (digit == 0)
                        {
                            string ret = (((decimal)price / Defines.PRICE_FACTOR)).Normalize().ToString();
                            return ret;
                        }
                        else
                        {
                            string ret = Math.Round(((decimal)price / Defines.PRICE_FACTOR), digit, MidpointRounding.AwayFromZero).Normalize().ToString();
                            return ret;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "-";
            }
        }

        /// <summary>
        /// Inverse of the display converters, turning display text back into a scaled long. "-",
        /// "", "0" and null give 0. When the numerator and denominator are not both "1", the value
        /// is divided by the integer numerator, and "whole num/den" text is read as a fraction.
        /// Otherwise the decimal is scaled by PRICE_FACTOR. The long cast truncates toward zero.
        /// Any parse failure is logged and gives 0.
        /// </summary>
        public static long ConvertToTrade(string symbol, string price)
        {
            InstrumentInfo info; 

            try
            {
                info = GetInstrumentInfo(symbol);

                // Checked after the instrument lookup, so even these quick returns build the
                // symbol's cache entry.
                if (price == null || price == "-" || price == "" || price == "0")
                {
                    return 0;
                }

                // A default struct from an instrument error has null strings and skips to the
                // plain decimal path.
                if (info.Numerator != null && info.Denominator != null)
                {
                    if (info.Numerator != "1" || info.Denominator != "1")
                    {
                        // int.Parse means a numerator with decimals, such as "0.5", throws here
                        // and the method returns 0.
                        int tempNum = int.Parse(info.Numerator);
                        if (price.Contains('/'))
                        {
                            // Expects exactly "whole num/den" with one space, e.g. "101 8/32";
                            // other layouts throw at the indexes and give 0.
                            string[] tempArry = price.Split(' ');
                            string tempPrice1 = tempArry[0];
                            string[] tempArry2 = tempArry[1].Split('/');
                            string tempPrice2 = tempArry2[0];
                            string tempPrice3 = tempArry2[1];
                            // e.g. "101 8/32" with numerator 1 gives (101 + 0.25) × PRICE_FACTOR.
                            // The denominator is taken from the text itself, not from the
                            // instrument.
                            decimal value = (Math.Abs(decimal.Parse(tempPrice1)) + decimal.Parse(tempPrice2) / decimal.Parse(tempPrice3)) * Defines.PRICE_FACTOR / tempNum;
                            long value2 = (long)value;
                            // The whole part was made absolute above, so a leading '-' restores
                            // the sign once, e.g. "-101 8/32" gives -(101.25 × PRICE_FACTOR).
                            if (price.StartsWith("-") && value2 > 0)
                            {
                                value2 *= -1;
                            }
                            return value2;
                        }
                        else
                        {
                            // Plain decimal text divided by the numerator, e.g. "203" with
                            // numerator "2" gives 101.5 × PRICE_FACTOR.
                            long t = (long)(decimal.Parse(price) * Defines.PRICE_FACTOR / tempNum);
                            return t;
                        }
                    }
                }

                // Plain path: text that does not parse gives 0 without an error log.
                decimal tempOut = 0;
                if (decimal.TryParse(price, out tempOut))
                {
                    long ret = (long)(tempOut * Defines.PRICE_FACTOR);
                    return ret;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, "symbol="+symbol+" price="+price+" "+ e.Message + Environment.NewLine + e.StackTrace);
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the '|'-separated lookup answer as a list; empty pieces are dropped, and no
        /// connection or an error gives an empty list.
        /// </summary>
        public static List<string> SymbolLookup(int LookupType, string Keyword)
        {
            List<string> result = new List<string>();
            try
            {
                string lookupStr = "";
                if (QuoteAPI != null)
                {
                    lookupStr = QuoteAPI.SymbolLookup(LookupType, Keyword);
                }
                else if (ConnectChecker.QuoteAPI_connected)
                {
                    lookupStr = ConnectChecker.QuoteAPI.SymbolLookup(LookupType, Keyword);
                }
                if (string.IsNullOrEmpty(lookupStr) == false)
                {
                    // e.g. "A|B||C|" gives ["A", "B", "C"].
                    result.AddRange(lookupStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Error text for an order result code. Only negative codes are looked up, e.g. -5 reads
        /// resource "OrderError.k-5". A missing text gives "Unknow Error(-5)", and zero or positive
        /// codes give "".
        /// </summary>
        public static string GetNewOrderErrorMsg(int code)
        {
            string result = "";
            try
            {
                if (code < 0)
                {
                    result = (string)Func.GetResource("OrderError.k" + code, "");
                    if (result == "")
                    {
                        result = "Unknow Error(" + code + ")";
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null,e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Reads resource "TCoreAPI.k&lt;ExecType&gt;"; a non-string resource fails the cast, is
        /// logged, and gives "".
        /// </summary>
        public static string GetExecTypeText(int ExecType)
        {
            try
            {
                string ret = (string)Func.GetResource("TCoreAPI.k" + ExecType, "");//OrderInfo.ExecType
                return ret;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Publishes {"Title", "Msg", "AppID"} as compact JSON on topic "App_SystemTrayMessage".
        /// With no usable connection nothing is sent and nothing is logged.
        /// </summary>
        public static void SendSystemMessage(string title, string message)
        {
            try
            {
                JObject json = new JObject();
                json["Title"] = title;
                json["Msg"] = message;
                json["AppID"] = I4Framework.Prop.AppID;
                if (QuoteAPI != null)
                {
                    object res = "";
                    QuoteAPI.TopicPublish("App_SystemTrayMessage", 0, json.ToString(Newtonsoft.Json.Formatting.None), ref res);
                }
                else if (ConnectChecker.QuoteAPI_connected)
                {
                    object res = "";
                    ConnectChecker.QuoteAPI.TopicPublish("App_SystemTrayMessage", 0, json.ToString(Newtonsoft.Json.Formatting.None), ref res);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reads resource "OrderType.k&lt;OrderType&gt;", with "" on a failed cast or lookup error.
        /// </summary>
        public static string GetOrderTypeText(int OrderType)
        {
            try
            {
                return (string)Func.GetResource("OrderType.k" + OrderType, "");
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Reads resource "OrderType.Chinese.k&lt;OrderType&gt;"; ShowMarketDialogMessage uses it
        /// to name the replacement order type.
        /// </summary>
        public static string GetOrderTypeTextChinese(int OrderType)
        {
            try
            {
                return (string)Func.GetResource("OrderType.Chinese.k" + OrderType, "");
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Reads resource "TCoreAPI.TIF.k&lt;TimeInForce&gt;", with "" on error.
        /// </summary>
        public static string GetTimeInForceText(int TimeInForce)
        {
            try
            {
                return (string)Func.GetResource("TCoreAPI.TIF.k" + TimeInForce, "");//OrderInfo.TimeInForce
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Starts exeFileName with "RunApp &lt;escaped JSON&gt;" and returns the Process, or null
        /// when the file is missing or the start fails. The JSON carries this process's PID, an
        /// optional WID from callerWindow, the geometry and the two position enums. Any geometry
        /// argument left at int.MinValue counts as not given: it is copied from callerWindow when
        /// there is one and omitted otherwise.
        /// </summary>
        public static Process ExecExternalExe(string exeFileName, Window callerWindow = null, JObject jObject = null, Defines.ProcessWindowPosition processPosition = Defines.ProcessWindowPosition.None, Defines.ProcessWindowHeight processWindowHeight = Defines.ProcessWindowHeight.None,
            int left = int.MinValue, int top = int.MinValue, int width = int.MinValue, int height = int.MinValue)
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, Application.Current, "[ExecExternalExe] exeFileName="+exeFileName
                    + " jObject="+ (jObject != null ? jObject.ToString(Formatting.None).Replace("\"","'") : "")
                    + " processPosition="+processPosition.ToString()
                    + " processWindowHeight="+ processWindowHeight.ToString());
                // A missing file is logged as Info, not Error, and yields null.
                if (File.Exists(exeFileName) == false)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, Application.Current,"[ExecExternalExe] " + exeFileName + " not found!!");
                    return null;
                }

                Process process = null;
                ProcessStartInfo startInfo = new ProcessStartInfo();

                FileInfo fileInfo = new FileInfo(exeFileName);
                int this_pid = Process.GetCurrentProcess().Id;

                JObject json = null;
                // The caller's JObject is used directly, not copied, so PID, WID, geometry and the
                // two enum keys are written into the caller's object.
                if (jObject != null)
                {
                    json = jObject;
                }
                else
                {
                    json = new JObject();
                }
                // The child receives this process's id, so it can tell which process launched it.
                json["PID"] = this_pid.ToString();
                if (callerWindow != null)
                {
                    // WID is the window's hash code as text, not a native handle.
                    json["WID"] = callerWindow.GetHashCode().ToString();

                    // Explicit values are stored as numbers and window values as strings, so the
                    // JSON types differ by source.
                    if (left != int.MinValue)
                    {
                        json["LEFT"] = left;
                    }else{
                        json["LEFT"] = callerWindow.Left.ToString();
                    }

                    if (top != int.MinValue)
                    {
                        json["TOP"] = top;
                    }
                    else
                    {
                        json["TOP"] = callerWindow.Top.ToString();
                    }

                    if (width != int.MinValue)
                    {
                        json["WIDTH"] = width;
                    }
                    else
                    {
                        json["WIDTH"] = callerWindow.Width.ToString();
                    }

                    if (height != int.MinValue)
                    {
                        json["HEIGHT"] = height;
                    }
                    else
                    {
                        json["HEIGHT"] = callerWindow.Height.ToString();
                    }
                }
                else
                {
                    // Without a window only the explicit values are sent, and absent keys are left
                    // out of the JSON.
                    if (left != int.MinValue)
                    {
                        json["LEFT"] = left;
                    }

                    if (top != int.MinValue)
                    {
                        json["TOP"] = top;
                    }

                    if (width != int.MinValue)
                    {
                        json["WIDTH"] = width;
                    }

                    if (height != int.MinValue)
                    {
                        json["HEIGHT"] = height;
                    }
                }
                // The enums travel by name, e.g. "None".
                json["PROCPOSITION"] = processPosition.ToString();
                json["PROCHEIGHT"] = processWindowHeight.ToString();

                string jsonString = JsonConvert.SerializeObject(json);
                // Escaping lets the JSON travel as one command-line token even with spaces or
                // quotes.
                jsonString = Uri.EscapeDataString(jsonString);

                startInfo.Arguments = "RunApp " + jsonString;
                // The working directory is the exe's own folder, so relative loads resolve beside
                // the exe.
                startInfo.WorkingDirectory = fileInfo.DirectoryName; //带上工作目录，避免工作目录不在本地dll目录下而走数据库连接失败的逻辑
                startInfo.FileName = exeFileName;
                // Needed so the WindowStyle and CreateNoWindow settings on the next lines govern
                // the launch.
                startInfo.UseShellExecute = false;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;//设置启动动作,确保不显示窗口
                startInfo.CreateNoWindow = true;//设置不显示窗口

                // Sets the "runas" verb when this process runs as Administrator on OS major
                // version 6 or later.
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)
                && Environment.OSVersion.Version.Major >= 6)
                {
                    startInfo.Verb = "runas";
                }

                process = new Process();
                process.StartInfo = startInfo;
                process.Start();
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, Application.Current, "[ExecExternalExe] process id=" + process.Id);
                // Set after Start and before returning, so the caller can attach an Exited handler
                // to the returned object.
                process.EnableRaisingEvents = true;
                return process;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Publishes param on topic "App_ExternalExe_&lt;pid&gt;" named after the child's own
        /// process id. A null process does nothing, and the log line is written even when no
        /// connection was usable.
        /// </summary>
        public static void SendMessageToExternalExe(Process process, string param)
        {
            try
            {
                if (process != null)
                {
                    if (QuoteAPI != null)
                    {
                        object res = null;
                        QuoteAPI.TopicPublish("App_ExternalExe_"+process.Id, 0, param, ref res);
                    }
                    else if (ConnectChecker.QuoteAPI_connected)
                    {
                        object res = null;
                        ConnectChecker.QuoteAPI.TopicPublish("App_ExternalExe_" + process.Id, 0, param, ref res);
                    }
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "[SendMessageToExternalExe] TopicPublish topic = App_ExternalExe_" + process.Id);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Rate text for a currency, cached when non-empty; the classification and clearing events
        /// empty this cache, and errors give "".
        /// </summary>
        public static string GetCurrencyExchangeRate(string currency)
        {
            string result = "";
            try
            {
                string temp = "";
                if (dict_currency_rate.TryGetValue(currency, out temp))
                {
                    result = temp;
                }
                else
                {
                    if (QuoteAPI != null)
                    {
                        result = QuoteAPI.GetCurrencyExchangeRate(currency);
                    }
                    else if (ConnectChecker.QuoteAPI_connected)
                    {
                        result = ConnectChecker.QuoteAPI.GetCurrencyExchangeRate(currency);
                    }
                    if (string.IsNullOrEmpty(result) == false)
                    {
                        dict_currency_rate[currency] = result;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Reads resource "TCoreAPI.Report.ErrorCode.k&lt;errorCode&gt;", e.g. "-12" reads key
        /// "…k-12"; "" when missing or on error.
        /// </summary>
        public static string GetErrorCodeString(string errorCode)
        {
            string errorString = "";
            try
            {
                errorString = (string)Func.GetResource("TCoreAPI.Report.ErrorCode.k" + errorCode, "");
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return errorString;
        }


        /// <summary>
        /// Builds user text from an execution report.
        /// "ERRCODE_&lt;key&gt;(&lt;value&gt;)&lt;msg&gt;" text is looked up in the broker error
        /// table. Other text uses ErrorCode's resource when one exists, or else the part inside the
        /// first '['. Every failure leaves the result "".
        /// </summary>
        public static string ExecTypeTextToErrorMessage(string ExecTypeText, int ErrorCode)
        {
            string errorString = "";
            try
            {
                // e.g. "ERRCODE_XYZ(123)Rejected" gives key "XYZ", value "123" and msg "Rejected".
                if (ExecTypeText.StartsWith("ERRCODE_"))
                {
                    string t = ExecTypeText.Replace("ERRCODE_", "");
                    // Text without '(' makes IndexOf return -1, Substring throws, and the method
                    // returns "".
                    string key = t.Substring(0, t.IndexOf("("));
                    string value = ExecTypeText;
                    // value is what lies between the first '(' and the first ')'.
                    value = value.Substring(value.IndexOf("(") + 1, value.IndexOf(")") - value.IndexOf("(") - 1);
                    // msg is everything after the first ')', possibly empty.
                    string msg = ExecTypeText.Substring(ExecTypeText.IndexOf(")") + 1);
                    // The table maps broker key, then code, to text; a hit returns only the table
                    // text.
                    if (ReadINI.ErrCode.dict_broker_errCode.Keys.Contains(key))
                    {
                        if (ReadINI.ErrCode.dict_broker_errCode[key].ContainsKey(value))
                        {
                            errorString += ReadINI.ErrCode.dict_broker_errCode[key][value];
                        }
                        else
                        {
                            // Known broker without this code: "(123)Rejected" when a message
                            // follows, or the whole original text when none does.
                            if (string.IsNullOrEmpty(msg))
                                errorString += ExecTypeText;
                            else
                                errorString = errorString + "(" + value + ")" + msg;
                        }
                    }
                    else
                    {
                        errorString += ExecTypeText;
                    }
                }
                else
                {
                    string tempError = "";
                    // Non-ERRCODE text: negative codes other than -777 read the resource, and any
                    // other code gives no resource text.
                    if (ErrorCode < 0 && ErrorCode != -777)
                    {
                        tempError = GetErrorCodeString(ErrorCode.ToString());
                    }

                    // e.g. resource "Price limit" for -12 gives "Price limit(-12)".
                    if (tempError != "")
                    {
                        tempError += "(" + ErrorCode + ")";
                        errorString = tempError;
                    }
                    else
                    {
                        if (ExecTypeText.StartsWith("ERRCODE_"))
                        {
                            string t = ExecTypeText.Replace("ERRCODE_", "");
                            string key = t.Substring(0, t.IndexOf("("));
                            string value = t.Replace(key, "").Replace("(", "").Replace(")", "");

                            string textData = "";
                            if (ExecTypeText.IndexOf(',') >= 0)
                            {
                                //前段是需要翻譯的，所以不需要考慮翻譯外的其他字元，不然key會變超長
                                textData = ExecTypeText.Substring(ExecTypeText.IndexOf(',') + 1);
                            }

                            if (ReadINI.ErrCode.dict_broker_errCode.Keys.Contains(key))
                            {
                                if (ReadINI.ErrCode.dict_broker_errCode[key].ContainsKey(value))
                                {
                                    errorString += ReadINI.ErrCode.dict_broker_errCode[key][value];
                                }
                                else if (!string.IsNullOrEmpty(textData))
                                {
                                    errorString += textData;
                                }
                                else
                                {
                                    errorString += ExecTypeText;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(textData))
                                {
                                    errorString += textData;
                                }
                                else
                                {
                                    errorString += ExecTypeText;
                                }
                            }
                        }
                        else if (ExecTypeText.Contains("["))
                        {
                            // e.g. "Order failed [Price out of range]" gives "Price out of range";
                            // only the part after the first '[' is used, trimmed and without a
                            // final ']'.
                            string[] arry = ExecTypeText.Split('[');
                            if (arry.Length > 1)
                            {
                                errorString = arry[1].Trim();
                                if (errorString.EndsWith("]"))
                                {
                                    errorString = errorString.Substring(0, errorString.Length - 1);
                                }
                            }
                        }
                        else
                        {
                            // Text with neither form gives "", so callers cannot tell a missing
                            // message from an error.
                            errorString = "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return errorString;
        }

        /// <summary>
        /// Maps a broker id to a display name from broker_name.txt in the parent folder of the
        /// users root path. Lines are "id,name", later lines override earlier ones, and extra
        /// fields are ignored. The file is read again on every call and entries are merged into the
        /// static dictionary, so removed lines keep their old mapping. Unknown ids return
        /// themselves.
        /// </summary>
        public static string GetBrokerName(string brokerID)
        {
            string ret = brokerID;
            try
            {
                DirectoryInfo di = new DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                // Read fresh each call; no file leaves the dictionary as it was.
                string tempFile = di.Parent.FullName + "\\broker_name.txt";
                if (File.Exists(tempFile))
                {
                    StreamReader sr = new StreamReader(tempFile);
                    string tempLine = null;
                    // Lines without a comma are skipped.
                    while ((tempLine = sr.ReadLine()) != null)
                    {
                        string[] brokerName = tempLine.Split(',');
                        if (brokerName.Length > 1)
                        {
                            dict_brokerName[brokerName[0]] = brokerName[1];
                        }
                    }
                    sr.Close();
                }

                // e.g. a line "B01,Sample Broker" makes "B01" map to "Sample Broker".
                if (dict_brokerName.ContainsKey(brokerID))
                {
                    ret = dict_brokerName[brokerID];
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Shows a modal confirmation dialog and returns the window after ShowDialog returns, so
        /// the caller reads the choice from it. Types 1 to 4 set a fixed prompt prefixed by Param.
        /// Type 5 asks about cancelling orders, replacing "[COUNT]" with Param, and only when
        /// ShowAllCloseAlertMessage is "1"; otherwise it returns null without showing anything. Any
        /// other type shows the dialog with its own default content.
        /// </summary>
        public static Window ShowDialogMessage(int MsgType, string Param = "", Window ParentWindow = null)
        {
            DialogWindow dialog = new DialogWindow(false);
            try
            {
                // Assigning an owner can throw, e.g. for a window that is not yet shown; the catch
                // falls back to the main window.
                if (ParentWindow != null)
                {
                    try
                    {
                        dialog.Owner = ParentWindow;
                    }
                    catch (Exception)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    dialog.Owner = Application.Current.MainWindow;
                }

                // The four market-order prompts differ only in their resource key; each gets width
                // 330 and the yes/no labels.
                if (MsgType == 1)
                {
                    dialog.Width = 330;
                    dialog.txtBlock1.Text = (string)Func.GetResource("TCoreAPI.DialogWindow.k003", "不支援市价单，是否以涨跌停限价送出？");
                    dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                    dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                    if (Param != "")
                    {
                        // Param, typically a symbol name, is put in front of the prompt with a
                        // space.
                        dialog.txtBlock1.Text = Param + " " + dialog.txtBlock1.Text;
                    }
                }
                else if (MsgType == 2)
                {
                    dialog.Width = 330;
                    dialog.txtBlock1.Text = (string)Func.GetResource("TCoreAPI.DialogWindow.k006", "不支援市价单，是否以五档市价送出？" );
                    dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                    dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                    if (Param != "")
                    {
                        dialog.txtBlock1.Text = Param + " " + dialog.txtBlock1.Text;
                    }
                }
                else if (MsgType == 3)
                {
                    dialog.Width = 330;
                    dialog.txtBlock1.Text = (string)Func.GetResource("TCoreAPI.DialogWindow.k007", "不支援市价单，是否以五档市价转限价送出？");
                    dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                    dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                    if (Param != "")
                    {
                        dialog.txtBlock1.Text = Param + " " + dialog.txtBlock1.Text;
                    }
                }
                else if (MsgType == 4)
                {
                    dialog.Width = 330;
                    dialog.txtBlock1.Text = (string)Func.GetResource("TCoreAPI.DialogWindow.k009", "不支援市价单，是否根据市价转换设定送出替换的类型委托？");
                    dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                    dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                    if (Param != "")
                    {
                        dialog.txtBlock1.Text = Param + " " + dialog.txtBlock1.Text;
                    }
                }
                else if(MsgType == 5)
                {
                    // Gated by the ShowAllCloseAlertMessage setting; any value other than "1"
                    // means the caller gets null.
                    if((string)Func.GetAppGlobalPermanentData("ShowAllCloseAlertMessage", "0", false) == "1")
                    {
                        dialog.Width = 330;
                        // The resource stores "\n" literally, so it is turned into a real line
                        // break.
                        dialog.txtBlock1.Text = ((string)Func.GetResource("TCoreAPI.DialogWindow.k010", "确定要撤销当前[COUNT]笔委托单吗？\n(总共[COUNT]笔可撤委托单)")).Replace("\\n", Environment.NewLine);
                        dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                        dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                        if (Param != "")
                        {
                            // Replace covers every "[COUNT]", so both placeholders get the same
                            // Param.
                            dialog.txtBlock1.Text = dialog.txtBlock1.Text.Replace("[COUNT]", Param);
                        }
                    }
                    else return null;
                }
                // Blocks until the dialog closes.
                dialog.ShowDialog();
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            // The dialog is returned even after a caught error, possibly never shown.
            return dialog;
        }

        /// <summary>
        /// Asks whether to send an unsupported market order as another order type. Param is JSON
        /// with "MarketOrderType", an integer id named through GetOrderTypeTextChinese and put into
        /// the "[ORDERTYPE]" placeholder. With no Param, an unparsable type or an empty name it
        /// returns null without showing. Otherwise the result is the window after the modal dialog
        /// closes.
        /// </summary>
        public static Window ShowMarketDialogMessage(string Param = "", Window ParentWindow = null, string Symbol = "")
        {
            DialogWindow dialog = new DialogWindow(false);
            try
            {
                if (ParentWindow != null)
                {
                    try
                    {
                        dialog.Owner = ParentWindow;
                    }
                    catch (Exception)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    dialog.Owner = Application.Current.MainWindow;
                }

                // The owner is already set at this point, but the early return leaves the dialog
                // unshown.
                if (Param == "" || Param == null)
                {
                    return null;
                }

                string showName = Symbol;
                string marketOrderType = "";
                string MarketOrderTypeString = "";
                if (Symbol != "")
                {
                    // The symbol's name, or "" when the lookup finds none, which drops the prefix.
                    showName = GetSymbolName(Symbol);
                }
                try
                {
                    // Bad JSON is swallowed and leaves the type empty, which leads to the null
                    // return below.
                    var jsonObj = JsonConvert.DeserializeObject(Param) as JObject;
                    if (jsonObj["MarketOrderType"] != null)
                    {
                        marketOrderType = jsonObj["MarketOrderType"].ToString();
                    }
                    int temp;
                    if (int.TryParse(marketOrderType, out temp))
                    {
                        // e.g. {"MarketOrderType":"3"} reads resource "OrderType.Chinese.k3".
                        MarketOrderTypeString = GetOrderTypeTextChinese(temp);
                    }
                }
                catch (Exception)
                {
                }

                // Both the id and its text are needed; a known id without resource text still
                // returns null.
                if (!string.IsNullOrEmpty(marketOrderType) && !string.IsNullOrEmpty(MarketOrderTypeString))
                {
                    dialog.Width = 330;
                    dialog.txtBlock1.Text = ((string)Func.GetResource("TCoreAPI.DialogWindow.k008", "不支援市价单，是否以[ORDERTYPE]送出？")).Replace("[ORDERTYPE]", MarketOrderTypeString);
                    dialog.btn_ok.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k004", "Yes"));
                    dialog.btn_no.Content = ((string)Func.GetResource("TCoreAPI.DialogWindow.k005", "No"));
                    if (showName != "")
                    {
                        dialog.txtBlock1.Text = showName + " " + dialog.txtBlock1.Text;
                    }
                    // Prefixed by the symbol name when known, then shown modally.
                    dialog.ShowDialog();
                }
                else
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return dialog;
        }

        /// <summary>
        /// Creates an OrderCheckBox and reads the order fields from param JSON. The window is
        /// returned without being shown here, even when parsing fails.
        /// </summary>
        public static Window ShowOrderCheckBox(string param)
        {
            OrderCheckBox dialog = new OrderCheckBox();
            try
            {
                // A null param makes DeserializeObject throw; the error is logged and the window
                // is still returned.
                object parameter = JsonConvert.DeserializeObject(param);
                if (parameter != null)
                {
                    var jsonObj = parameter as JObject;

                    string brokerName = "";
                    string accountName = "";
                    string symbol = "";
                    string sideString = "";
                    string priceString = "";
                    string stopPriceString = "";
                    string orderType = "";

                    if (jsonObj["BrokerName"] != null)
                    {
                        brokerName = jsonObj["BrokerName"].ToString();
                    }
                    if (jsonObj["AccountName"] != null)
                    {
                        accountName = jsonObj["AccountName"].ToString();
                    }
                    if (jsonObj["Symbol"] != null)
                    {
                        symbol = jsonObj["Symbol"].ToString();
                    }
                    if (jsonObj["Side"] != null)
                    {
                        sideString = jsonObj["Side"].ToString();
                    }
                    if (jsonObj["Price"] != null)
                    {
                        priceString = jsonObj["Price"].ToString();
                    }
                    if (jsonObj["StopPrice"] != null)
                    {
                        stopPriceString = jsonObj["StopPrice"].ToString();
                    }
                    if (jsonObj["OrderType"] != null)
                    {
                        orderType = jsonObj["OrderType"].ToString();
                    }


                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return dialog;
        }

        /// <summary>
        /// Searches the local SQLite SymbolSearch table and returns matching rows as 13
        /// comma-joined columns, with rows separated by '|'. Column 0 must be a type found in
        /// GetTypeDictionary, and the key must occur in column searchcolumn, with "*" matching any
        /// row and "" matching none. The category must be in the row's list or be empty. Types are
        /// '~'-separated and at least one must be among the row's types, or searchtype must be
        /// "All"; an empty searchtype matches no row. Column 4 must equal the exchange, or the
        /// exchange must be "". Errors give "".
        /// </summary>
        public static string SymbolSearch(int searchcolumn, string searchsymbolkey, string searchexchange, string searchtype, string category = "")
        {
            try
            {
                string cstr = "C:\\ProgramData\\TCore\\API\\DataBase\\IceCream_AlgoUAT.db";
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + cstr);
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select * from SymbolSearch", conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                StringBuilder strS = new StringBuilder();

                string ret = "";
                string Type;
                bool searchkeyOK = false;
                bool typeOK = false;
                bool exchangeOK = false;
                bool CategoryOK = true;

                StringBuilder stringBuilder = new StringBuilder();
                // Opens the database a second time to map each contract type to its '|'-joined
                // types and categories.
                Dictionary<string, string[]> matchType = GetTypeDictionary();
                // e.g. "Stock~Fund" accepts rows whose type list holds either "Stock" or "Fund".
                string[] splitDataType = searchtype.Split('~');

                while (reader.Read())
                {
                    stringBuilder.Clear();
                    searchkeyOK = false;
                    typeOK = false;
                    exchangeOK = false;
                    // Flags are reset for every row, and the category flag's starting value above
                    // is always overwritten here.
                    CategoryOK = false;

                    // Rows whose type is missing from ContractList are skipped entirely.
                    Type = reader[0].ToString();
                    if (matchType.ContainsKey(Type) == true)
                    {
                        string[] typesAndCategories = matchType[Type];
                        string[] typestr = typesAndCategories[0].Split('|');
                        // An empty key never matches, so callers pass "*" to list all rows.
                        if(searchsymbolkey != "")
                        {
                            if (searchsymbolkey == "*")
                            {
                                searchkeyOK = true;
                            }
                            else if (reader[searchcolumn].ToString().Contains(searchsymbolkey) == true)
                            {
                                searchkeyOK = true;
                            }
                        }
                        
                        
                        // The row's categories are the second element, parallel to its types.
                        if(category == "")
                        {
                            CategoryOK = true;
                        }
                        else
                        {
                            string[] categoryc = typesAndCategories[1].Split('|');
                            for (int i = 0; i < categoryc.Length; i++)
                            {
                                if (category == categoryc[i])
                                {
                                    CategoryOK = true;
                                    break;
                                }
                            }
                        }
                        
                        // "All" accepts every type; otherwise any overlap between the requested
                        // and the row's types is enough.
                        if(searchtype != "")
                        {
                            if(searchtype == "All")
                            {
                                typeOK = true;
                            }
                            else
                            {
                                for (int i = 0; i < splitDataType.Length; i++)
                                {
                                    for (int j = 0; j < typestr.Length; j++)
                                    {
                                        if (typestr[j] == splitDataType[i])
                                        {
                                            typeOK = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Column 4 holds the exchange and must match exactly.
                        if(searchexchange == "")
                        {
                            exchangeOK = true;
                        }
                        else
                        {
                            if(reader[4].ToString() == searchexchange)
                            {
                                exchangeOK = true;
                            }
                        }

                        // The row's columns 0 to 12 are written as text with commas between them,
                        // so a value that itself contains a comma shifts the columns for the
                        // reader.
                        if (searchkeyOK && typeOK && exchangeOK && CategoryOK)
                        {
                            strS = strS.Append(reader[0].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[1].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[2].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[3].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[4].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[5].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[6].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[7].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[8].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[9].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[10].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[11].ToString());
                            strS = strS.Append(',');
                            strS = strS.Append(reader[12].ToString());
                            strS = strS.Append('|');
                        }
                    }                    
                }
                conn.Close();
                ret = strS.ToString();
                // Drops the last '|' so split callers get no empty final entry.
                ret = ret.TrimEnd('|');

                return ret;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Lists distinct categories for a search type from ContractList. Column 2 holds "SYMBOL
        /// SEARCH.&lt;group&gt;.&lt;category&gt;". searchtype maps to a group label: Fund and Bond
        /// to Chinese labels, Options to itself, and anything else to "". Categories come back
        /// '|'-joined in first-seen order, and errors give "".
        /// </summary>
        public static string GetCategory(string searchtype)
        {
            try
            {
                string cstr = "C:\\ProgramData\\TCore\\API\\DataBase\\IceCream_AlgoUAT.db";
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + cstr);
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select * from ContractList", conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                List<string> StringList = new List<string>();
                StringBuilder strS = new StringBuilder();

                string ret = "";
                string temp;
                
                // Only these three search types map to a group; others match only an empty group
                // name.
                if (searchtype == "Fund")
                {
                    temp = "基金";
                }
                else if (searchtype == "Bond")
                {
                    temp = "债劵";
                }
                else if (searchtype == "Options")
                {
                    temp = "Options";
                }
                else
                {
                    temp = "";
                }

                while (reader.Read())
                {
                    bool OK = false;
                    // Column 2 is split on '.'; fewer than three parts throws and returns "" for
                    // the whole call.
                    string[] typesub = reader[2].ToString().Split('.');
                    // e.g. "SYMBOL SEARCH.Options.Index" with searchtype "Options" adds "Index"
                    // once.
                    if (typesub[0] == "SYMBOL SEARCH" && temp == typesub[1])
                    {
                        // A linear scan keeps the list distinct while preserving the order rows
                        // were read.
                        for (int i = 0; i < StringList.Count; i++)
                        {
                            if(StringList[i] == typesub[2].ToString())
                            {
                                OK = true;
                            }
                        }
                        if(OK == false)
                        {
                            StringList.Add(typesub[2].ToString());
                            strS = strS.Append(typesub[2].ToString());
                            strS = strS.Append("|");
                        }                        
                    }
                }
                conn.Close();
                ret = strS.ToString();
                ret = ret.TrimEnd('|');

                return ret;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return "";
        }
        /// <summary>
        /// Reads ContractList into contract type to [types, categories], where both elements are
        /// '|'-joined and parallel. Only rows whose column 2 starts with "SYMBOL SEARCH" count, and
        /// the group label is mapped to Fund, Bond, Index, Stock, Futures or Options. e.g. two rows
        /// for "X" with groups Stock and Futures give ["Stock|Futures",
        /// "&lt;cat1&gt;|&lt;cat2&gt;"]. Errors return whatever was collected so far.
        /// </summary>
        public static Dictionary<string, string[]> GetTypeDictionary()
        {
            Dictionary<string, string[]> typegroup = new Dictionary<string, string[]>(); ;
            try
            {
                string cstr = "C:\\ProgramData\\TCore\\API\\DataBase\\IceCream_AlgoUAT.db";
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + cstr);
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select * from ContractList", conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                StringBuilder strS = new StringBuilder();

                while (reader.Read())
                {
                    string Type = "";
                    // Column 1 is the contract type that SymbolSearch matches against its own
                    // column 0.
                    string[] Match = reader[1].ToString().Split('.');
                    string[] Category = reader[2].ToString().Split('.');
                    // Rows outside the SYMBOL SEARCH group are ignored.
                    if(Category[0] == "SYMBOL SEARCH")
                    {
                        if (Category[1] == "基金")
                        {
                            Type = "Fund";
                        }
                        else if (Category[1] == "债劵")
                        {
                            Type = "Bond";
                        }
                        else if (Category[1] == "指数")
                        {
                            Type = "Index";
                        }
                        else if (Category[1] == "Stock")
                        {
                            Type = "Stock";
                        }
                        else if (Category[1] == "Futures")
                        {
                            Type = "Futures";
                        }
                        else if (Category[1] == "Options")
                        {
                            Type = "Options";
                        }

                        Type = Type.TrimEnd('|');

                        // A repeated contract type appends to both lists, keeping types and
                        // categories index-aligned.
                        if (typegroup.ContainsKey(reader[1].ToString()) == true)
                        {
                            string[] str = typegroup[reader[1].ToString()];
                            str[0] = str[0] + "|" + Type;
                            str[1] = str[1] + "|" + Category[2];

                            typegroup[reader[1].ToString()] = str;
                        }
                        else
                        {
                            // An unmapped group label stores an empty type, which no search type
                            // other than "All" matches.
                            string[] str = { Type, Category[2] };
                            typegroup.Add(reader[1].ToString(), str);
                        }
                    }
                }
                conn.Close();

            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return typegroup;
        }
        /// <summary>
        /// Lists distinct exchanges, from column 4, for SymbolSearch rows of a given type, joined
        /// by '|' in first-seen order. "All" takes every row whose type is in ContractList.
        /// Otherwise a row counts only if every entry in its type list equals searchtype. Errors
        /// give "".
        /// </summary>
        public static string GetExchangeList(string searchtype)
        {
            try
            {
                string cstr = "C:\\ProgramData\\TCore\\API\\DataBase\\IceCream_AlgoUAT.db";
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + cstr);
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select * from SymbolSearch", conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                List<string> StringList = new List<string>();
                string ret = "";
                
                Dictionary<string, string[]> matchType = GetTypeDictionary();

                while (reader.Read())
                {
                    bool OK = false;
                    bool searchOK = true;

                    string Type = reader[0].ToString();
                    if(matchType.ContainsKey(Type) == true)
                    {
                        string[] typesAndCategories = matchType[Type];
                        string[] typestr = typesAndCategories[0].Split('|');
                        // One entry in the type list that differs from searchtype is enough to
                        // exclude the row.
                        foreach (var item in typestr)
                        {
                            if (item != searchtype && searchtype != "All")
                            {
                                searchOK = false;
                            }
                        }

                        // Duplicates are removed by a linear scan, so the output keeps first-seen
                        // order.
                        if(searchOK == true)
                        {
                            for (int i = 0; i < StringList.Count; i++)
                            {
                                if (StringList[i] == reader[4].ToString())
                                {
                                    OK = true;
                                }
                            }
                            if (OK == false)
                            {
                                StringList.Add(reader[4].ToString());
                                ret = ret + reader[4].ToString() + "|";
                            }                            
                        }                        
                    }
                }
                ret = ret.TrimEnd('|');

                conn.Close();

                return ret;

            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Picks a display mid price on the symbol's tick grid. The center is (bid + ask) / 2; if
        /// it lies on a tick it is returned. Otherwise the two ticks around it are compared, and
        /// the one nearer the last trade wins, ties going to the lower. If the estimated ticks land
        /// outside the center, the bid or the ask is compared with the nearest tick instead. e.g.
        /// bid 10.00, ask 10.05, tick 0.01, last 10.03: center 10.025, the ticks 10.02 and 10.03
        /// bracket it, and 10.03 is nearer, so "10.03". Non-numeric quotes or a zero tick give "-".
        /// </summary>
        public static string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
        {
            string strValue = "-";
            try
            {
                decimal TPrice = 0;
                // An unparsable trading price counts as 0, so the nearness comparisons then favour
                // lower prices.
                decimal.TryParse(TradingPrice, out TPrice);

                // Missing or "-" quotes give "-" before any instrument lookup.
                if (string.IsNullOrEmpty(Bid) || Bid == "-" || !decimal.TryParse(Bid, out decimal PriceBid))
                {
                    return "-";
                }
                if (string.IsNullOrEmpty(Ask) || Ask == "-" || !decimal.TryParse(Ask, out decimal PriceAsk))
                {
                    return "-";
                }

                // e.g. 10.00 and 10.05 give 10.025, which is off a 0.01 grid.
                decimal center = (PriceBid + PriceAsk) / 2;

                decimal TickSize = 0;
                InstrumentInfo info = GetInstrumentInfo(Symbol);
                // The step up from the bid gives the tick count to the mid. The loop below walks
                // with band-aware steps.
                string tempTickSize = GetPriceTickSize2(Symbol, PriceBid)[1].ToString();
                if (decimal.TryParse(tempTickSize, out TickSize))
                {
                    decimal.TryParse(tempTickSize, out TickSize);
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "[CalcMidPrice] TickSize error!! symbol=" + Symbol + " TickSize=" + info.TickSize);
                }

                // A price outside every band has tick 0, which would make the division below fail,
                // so it is answered with "-" here.
                if (TickSize <= 0)
                {
                    return "-";
                }

                // The ticks between bid and center, estimated with the bid's tick. e.g. 1002 -
                // 1000 gives 2 for the example above. A band edge between bid and center makes the
                // estimate approximate, which the comparisons below absorb.
                int NowSeries = (int)(center / TickSize);
                int BidSeries = (int)(PriceBid / TickSize);
                decimal cPrice = 0;
                decimal cPrice2 = 0;
                // cPrice is this many band-aware steps above the bid, and cPrice2 one step more.
                int PriceSeries = NowSeries - BidSeries;
                int count = 0;
                do
                {
                    count++;
                    // Stepping through GetPriceByTick uses the right tick on each side of a band
                    // edge.
                    cPrice = Util.GetPriceByTick(Symbol, PriceBid, PriceSeries);
                    cPrice2 = Util.GetPriceByTick(Symbol, PriceBid, PriceSeries + 1);
                    if (cPrice == center)
                    {
                        strValue = center.ToString();
                        break;
                    }
                    else if (cPrice2 == center)
                    {
                        strValue = center.ToString();
                        break;
                    }
                    else if (cPrice > center)//TickSize = 0.0002 cPrice = 158.2292
                    {
                        // The estimate overshot the center, so the bid and cPrice compete; a tie
                        // keeps the bid.
                        decimal distance = Math.Abs(PriceBid - TPrice);
                        decimal cdistance = Math.Abs(cPrice - TPrice);
                        if (distance > cdistance)
                        {
                            strValue = cPrice.ToString();
                            break;
                        }
                        else if (distance < cdistance)
                        {
                            strValue = PriceBid.ToString();
                            break;
                        }
                        else
                        {
                            strValue = PriceBid.ToString();
                            break;
                        }

                    }
                    else if (cPrice2 < center)
                    {
                        // The estimate fell short, so cPrice2 and the ask compete; a tie keeps the
                        // ask.
                        decimal distance = Math.Abs(PriceAsk - TPrice);
                        decimal cdistance = Math.Abs(cPrice2 - TPrice);
                        if (distance > cdistance)
                        {
                            strValue = cPrice2.ToString();
                            break;
                        }
                        else if (distance < cdistance)
                        {
                            strValue = PriceAsk.ToString();
                            break;
                        }
                        else
                        {
                            strValue = PriceAsk.ToString();
                            break;
                        }
                    }
                    else if (cPrice < center && cPrice2 > center)
                    {
                        // Normal case: the two ticks bracket the center, and a tie keeps the lower
                        // one.
                        decimal distance1 = Math.Abs(cPrice - TPrice);
                        decimal distance2 = Math.Abs(cPrice2 - TPrice);
                        if (distance1 > distance2)
                        {
                            strValue = cPrice2.ToString();
                            break;
                        }
                        else if (distance1 < distance2)
                        {
                            strValue = cPrice.ToString();
                            break;
                        }
                        else
                        {
                            strValue = cPrice.ToString();
                            break;
                        }
                    }
                    PriceSeries++;
                }
                while (cPrice <= PriceAsk && count < 10);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return strValue;
        }

        /// <summary>
        /// Scaled-integer version of the mid-price pick, with the same choice rules. long.MinValue
        /// in any input gives long.MinValue. Integer division truncates the center, e.g. 1001 and
        /// 1004 give 1002. A zero tick makes the division by ticksize throw, and the catch returns
        /// that plain center. Ties go to the bid, the ask or the lower tick, as in the string
        /// version.
        /// </summary>
        public static long CalcMidPrice(string Symbol, long Bid, long Ask, long TradingPrice)
        {
            // long.MinValue marks a missing quote; it is passed on unchanged.
            if (Bid == long.MinValue || Ask == long.MinValue || TradingPrice == long.MinValue)
            {
                return long.MinValue;
            }
            long center = 0;
            try
            {
                // The sum of two large scaled prices could exceed the long range; inputs are taken
                // to be within it.
                center = (Bid + Ask) / 2;//中心價

                decimal TickSize = 0;
                string tempTickSize = GetPriceTickSize2(Symbol, (decimal)Bid / Defines.PRICE_FACTOR)[1].ToString();
                if (decimal.TryParse(tempTickSize, out TickSize))
                {
                    decimal.TryParse(tempTickSize, out TickSize);
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, null, "TickSize error!! symbol=" + Symbol);
                }

                long ticksize = 0;
                // The band tick at the bid, converted to scaled units.
                ticksize = (long)(TickSize * Defines.PRICE_FACTOR);

                // Same estimate as the string version, in scaled integers.
                int NowSeries = (int)(center / ticksize);//檔數 sp 第幾檔
                int BidSeries = (int)(Bid / ticksize);


                long cPrice = 0;

                long cPrice2 = 0;

                int PriceSeries = NowSeries - BidSeries;//對應價格序列


                int count = 0;
                do
                {
                    count++;
                    decimal tempPrice1 = (decimal)Bid / Defines.PRICE_FACTOR;//價格
                    // Steps are taken in decimal and scaled back, truncating toward zero.
                    decimal tempValue1 = Util.GetPriceByTick(Symbol, tempPrice1, PriceSeries);
                    decimal tempValue2 = Util.GetPriceByTick(Symbol, tempPrice1, PriceSeries + 1);
                    cPrice = (long)(tempValue1 * Defines.PRICE_FACTOR);
                    cPrice2 = (long)(tempValue2 * Defines.PRICE_FACTOR);

                    if (cPrice == center)
                    {
                        return center;
                    }
                    else if (cPrice2 == center)
                    {
                        return center;
                    }
                    else if (cPrice > center)//TickSize = 0.0002 cPrice = 158.2292
                    {
                        // The estimate overshot the center: the bid and cPrice compete by distance
                        // to the last trade, and the bid wins a tie.
                        long distance = Math.Abs(Bid - TradingPrice);
                        long cdistance = Math.Abs(cPrice - TradingPrice);
                        if (distance > cdistance)
                        {
                            return cPrice;
                        }
                        else
                        {
                            return Bid;
                        }
                    }
                    else if (cPrice2 < center)
                    {
                        long distance = Math.Abs(Ask - TradingPrice);
                        long cdistance = Math.Abs(cPrice2 - TradingPrice);
                        if (distance > cdistance)
                        {
                            return cPrice2;
                        }
                        else
                        {
                            return Ask;
                        }
                    }
                    else if (cPrice < center && cPrice2 > center)
                    {
                        long distance1 = Math.Abs(cPrice - TradingPrice);
                        long distance2 = Math.Abs(cPrice2 - TradingPrice);
                        if (distance1 > distance2)
                        {
                            return cPrice2;
                        }
                        else
                        {
                            return cPrice;
                        }
                    }
                    PriceSeries++;
                }
                while (cPrice <= Ask && count < 10);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            // Reached after an error, or if the loop ends without a choice; the unsnapped center
            // is returned.
            return center;
        }

        /// <summary>
        /// Loads bond trading units and repurchase flags once from bonds.txt. It reads again
        /// whenever any of the three tables is still empty, so a missing file means every call
        /// repeats the registry and file checks. The folder is found from a registry value naming
        /// an exe path, under the system name with "_SIM" added for SIM sessions. The file is a
        /// JSON object keyed by bond prefix.
        /// </summary>
        public static void GetBondsInfo()
        {
            try
            {
                // Filling the tables marks them loaded; later edits to bonds.txt are not picked
                // up.
                if (dict_bond_IsBondRepurchase.Count == 0 || dict_bond_long_trading_unit.Count == 0 || dict_bond_short_trading_unit.Count == 0)
                {
                    string systemName = (string)Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    // SIM sessions read a separate registry entry; a name that already ends in
                    // "_SIM" is not suffixed twice.
                    if ((string)Func.GetAppGlobalPermanentData("SessionType", "", false) == "SIM" && !systemName.EndsWith("_SIM"))
                    {
                        systemName += "_SIM";
                    }
                    // Registry.GetValue returns null when the key is absent, which moves the
                    // search to the 32-bit view below.
                    object regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + systemName, "TCore", "");
                    string tcorePath = "";
                    if (regValue != null)
                    {
                        tcorePath = regValue.ToString();
                    }
                    else
                    {
                        // The 32-bit view is checked only when the native view had no key.
                        regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + systemName, "TCore", "");
                        if (regValue != null)
                        {
                            tcorePath = regValue.ToString();
                        }
                    }

                    if (tcorePath != "" && File.Exists(tcorePath))
                    {
                        FileInfo fileInfo = new FileInfo(tcorePath);
                        // bonds.txt sits in a ComShared folder beside the configured exe.
                        string bondsFile = fileInfo.DirectoryName + "\\ComShared\\bonds.txt";
                        if (File.Exists(bondsFile))
                        {
                            string content = "";
                            using (StreamReader sr = new StreamReader(bondsFile))
                            {
                                content = sr.ReadToEnd();
                                sr.Close();
                            }
                            // Not a JSON object makes bonds null and throws in the loop; the error
                            // is logged and the tables stay as they were.
                            JObject bonds = JsonConvert.DeserializeObject(content) as JObject;
                            foreach (string key in bonds.Properties().Select(p => p.Name).ToList())
                            {
                                JObject bond = bonds[key] as JObject;
                                string longUnit = "";
                                if (bond["LongTradingUnit"] != null)
                                {
                                    longUnit = bond["LongTradingUnit"].ToString();
                                }
                                string shortUnit = "";
                                if (bond["ShortTradingUnit"] != null)
                                {
                                    shortUnit = bond["ShortTradingUnit"].ToString();
                                }
                                // A missing flag counts as "0", so every listed bond has a type.
                                string isBondRepurchase = "0";
                                if (bond["IsBondRepurchase"] != null)
                                {
                                    isBondRepurchase = bond["IsBondRepurchase"].ToString();
                                }
                                int longValue = 0;
                                // Missing or non-numeric units store 0.
                                int.TryParse(longUnit, out longValue);
                                int shortValue = 0;
                                int.TryParse(shortUnit, out shortValue);
                                dict_bond_long_trading_unit[key] = longValue;
                                dict_bond_short_trading_unit[key] = shortValue;
                                dict_bond_IsBondRepurchase[key] = isBondRepurchase;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Long trading unit: the instrument's BUnit first, and when that is missing or not
        /// positive, the bonds table under the symbol's prefix. e.g. "TC.S.SSE.204001" looks up
        /// "TC.S.SSE.204". 0 means unknown.
        /// </summary>
        public static int GetBondsLongTradingUnit(string symbol)
        {
            int result = 0;
            try
            {
                InstrumentInfo info = GetInstrumentInfo(symbol);
                string bUnit = info.BUnit;
                // The default struct's null BUnit passes this test, and TryParse on null fails,
                // leaving 0.
                if (bUnit != "")
                {
                    int.TryParse(bUnit, out result);
                }
                // 0, negative and unparsable units all take the bonds table.
                if (result <= 0)
                {
                    GetBondsInfo();
                    string[] symbolArray = symbol.Split('.');
                    if (symbolArray.Length >= 4)
                    {
                        // Codes shorter than three characters throw here and give 0; GetBondsType
                        // handles them.
                        string key = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3].Substring(0, 3);
                        if (dict_bond_long_trading_unit.ContainsKey(key))
                        {
                            result = dict_bond_long_trading_unit[key];
                        }
                    }
                }
                // Trace output only, not the system log.
                Trace.WriteLine("[GetBondsLongTradingUnit] " + symbol + " -> " + result);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Short trading unit, resolved like the long unit but from SUnit and the short-unit table;
        /// 0 means unknown.
        /// </summary>
        public static int GetBondsShortTradingUnit(string symbol)
        {
            int result = 0;
            try
            {
                string sUnit = GetInstrumentInfo(symbol).SUnit;
                if (sUnit != "")
                {
                    int.TryParse(sUnit, out result);
                }
                if (result <= 0)
                {
                    GetBondsInfo();
                    string[] symbolArray = symbol.Split('.');
                    if (symbolArray.Length >= 4)
                    {
                        string key = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3].Substring(0, 3);
                        if (dict_bond_short_trading_unit.ContainsKey(key))
                        {
                            result = dict_bond_short_trading_unit[key];
                        }
                    }
                }
                Trace.WriteLine("[GetBondsShortTradingUnit] " + symbol + " -> " + result);
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Returns the bond's repurchase flag from bonds.txt, "0" or "1" per the file, or "" when
        /// the symbol's prefix is not listed. The setting lookups use "" to mean a stock.
        /// </summary>
        public static string GetBondsType(string symbol)
        {
            string result = "";
            try
            {
                GetBondsInfo();
                string[] symbolArray = symbol.Split('.');
                if (symbolArray.Length >= 4)
                {
                    string key = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + ".";
                    // Codes of three or more characters use their first three, e.g. "204001" gives
                    // "204"; shorter codes use the whole code.
                    if (symbolArray[3].Length >= 3)
                    {
                        key += symbolArray[3].Substring(0, 3);
                    }
                    else
                    {
                        key += symbolArray[3];
                    }
                    if (dict_bond_IsBondRepurchase.ContainsKey(key))
                    {
                        result = dict_bond_IsBondRepurchase[key];
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Label for a spread type number. An exchange-specific resource is tried first, then the
        /// generic one, then built-in codes: 1 "PS", 3 "Straddle", 4 "Strangle", 5 "Conversion", 6
        /// "PRT", 8 "DS". Types 2 and 7 depend on CZCE or DCE in the symbol, and anything unmatched
        /// becomes the number as text.
        /// </summary>
        public static string ConvertSpreadType(string symbol, int spreadType)
        {
            string ret = "";
            try
            {
                string[] symbolArray = symbol.Split('.');
                if (symbolArray.Length >= 3)
                {
                    string SingleExchangeProduct = symbolArray[2];
                    // e.g. type 2 on "TC.F.EXA..." reads "TCoreAPI.SpreadType.k2.EXA".
                    ret = (string)Func.GetResource("TCoreAPI.SpreadType.k" + spreadType + "." + SingleExchangeProduct, "");
                }
                if (ret == "")
                {
                    ret = (string)Func.GetResource("TCoreAPI.SpreadType.k" + spreadType, "");
                }
                // Checked with IsNullOrEmpty because the resource cast may yield null.
                if (string.IsNullOrEmpty(ret))
                {
                    switch (spreadType)
                    {
                        case 1:
                            ret = "PS";
                            break;
                        case 2:
                            // The CZCE test runs first, and because "CZCE" does not contain "DCE"
                            // the two never overlap.
                            if (symbol.Contains("CZCE"))
                            {
                                ret = "SPD";
                            }
                            else if (symbol.Contains("DCE"))
                            {
                                ret = "SP";
                            }
                            else
                            {
                                ret = spreadType.ToString();
                            }
                            break;
                        case 3:
                            ret = "Straddle";
                            break;
                        case 4:
                            ret = "Strangle";
                            break;
                        case 5:
                            ret = "Conversion";
                            break;
                        case 6:
                            ret = "PRT";
                            break;
                        case 7:
                            if (symbol.Contains("CZCE"))
                            {
                                ret = "IPS";
                            }
                            else if (symbol.Contains("DCE"))
                            {
                                ret = "SPC";
                            }
                            else
                            {
                                ret = spreadType.ToString();
                            }
                            break;
                        case 8:
                            ret = "DS";
                            break;
                        default:
                            ret = spreadType.ToString();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Strips trailing zeros: dividing by 1 written with 28 decimal places makes decimal pick
        /// the smallest scale that keeps the value, so 1.500m gives 1.5m and 2.00m gives 2m. Being
        /// an extension on decimal, it is called as value.Normalize().
        /// </summary>
        public static decimal Normalize(this decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }

        /// <summary>
        /// True when the text holds only digits, '.' and '-', in any order; "" and "1-2..3" both
        /// pass, so it checks characters, not number syntax.
        /// </summary>
        public static bool IsTextAllowed_Num(string text)
        {
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Same character check without '-', so negative text fails.
        /// </summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Digits only; "" passes.
        /// </summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Shared starting buffer size for the INI readers. It doubles whenever a result does not
        /// fit, is never shrunk, and is shared by all readers and threads.
        /// </summary>
        public static int capacity = 2048;
        /// <summary>
        /// null stays null so the API receives a null pointer, which switches it to listing section
        /// or key names.
        /// </summary>
        private static byte[] getBytes(string s, string encodingName)
        {
            return s == null ? null : Encoding.GetEncoding(encodingName).GetBytes(s);
        }
        /// <summary>
        /// Reads one value through the byte-array API with the chosen encoding. v is the byte count
        /// copied, so only that span is decoded, and the text is then trimmed. Values longer than
        /// size bytes come back cut short. A missing key yields def.
        /// </summary>
        public static string ReadString(string section,
            string key,
            string def,
            string fileName,
            string encodingName = "utf-8",
            int size = 1024)
        {
            byte[] retVal = new byte[size];
            int v = GetPrivateProfileString(getBytes(section, encodingName),
                getBytes(key, encodingName),
                getBytes(def, encodingName),
                retVal,
                size,
                fileName);
            // e.g. "ab=  x  " read with utf-8 gives "x" after Trim.
            return Encoding.GetEncoding(encodingName).GetString(retVal, 0, v).Trim();
        }

        /// <summary>
        /// Writes one value with the chosen encoding; returns the API's success flag.
        /// </summary>
        public static bool WriteString(string section,
            string key,
            string value,
            string fileName,
            string encodingName = "utf-8")
        {
            return WritePrivateProfileString(getBytes(section, encodingName),
                getBytes(key, encodingName),
                getBytes(value, encodingName),
                fileName);
        }

        /// <summary>
        /// utf-8 read with a 1024-byte buffer; "" when the key is absent.
        /// </summary>
        public static string ReadValue(string section,
            string key,
            string filePath,
            string defaultValue = "")
        {
            return ReadString(section, key, defaultValue, filePath, "utf-8", 1024);
        }

        /// <summary>
        /// Returns all section names, or null when the file has none or reading fails. The names
        /// come back separated by nulls; the method keeps doubling the shared capacity until the
        /// answer fits.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            try
            {
                byte[] buf;
                int read;

                while (true)
                {
                    buf = new byte[capacity];
                    // A null section and key make the API list section names instead of reading
                    // one value.
                    read = GetPrivateProfileString(getBytes(null, "utf-8"),
                            getBytes(null, "utf-8"),
                            getBytes("", "utf-8"),
                            buf, capacity, filePath);
                    // 0 means no sections or no file, and both give null.
                    if (read == 0)
                    {
                        return null;
                    }

                    // A truncated list fills the buffer to capacity minus 2, so any shorter count
                    // is complete.
                    if (read < capacity - 2)
                    {
                        var text = Encoding.GetEncoding("utf-8").GetString(buf, 0, read);
                        // e.g. "A\0B\0" splits into ["A", "B"]; empty pieces from the trailing
                        // nulls are removed.
                        return text.Trim().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    // Grows the shared size, so later reads start larger.
                    capacity *= 2;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists a section's key names the same way ReadSections lists sections; a missing section
        /// gives null.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            try
            {
                byte[] buf;
                int read;

                while (true)
                {
                    buf = new byte[capacity];
                    // A null key with a named section makes the API list that section's keys.
                    read = GetPrivateProfileString(
                            getBytes(section, "utf-8"),
                            getBytes(null, "utf-8"),
                            getBytes("", "utf-8"),
                            buf,
                            capacity,
                            filePath);
                    if (read == 0)
                    {
                        return null;
                    }

                    if (read < capacity - 2)
                    {
                        var text = Encoding.GetEncoding("utf-8").GetString(buf, 0, read);
                        return text.Trim().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    capacity *= 2;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a section's raw "key=value" entries. The buffer holds capacity UTF-16
        /// characters, capacity × 2 bytes, and is freed on each loop pass. No entries gives null.
        /// </summary>
        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            try
            {
                IntPtr ptr;
                int read;

                while (true)
                {
                    // Two bytes per character because the import is Unicode and its size is
                    // counted in characters.
                    ptr = Marshal.AllocCoTaskMem(capacity * 2);
                    read = GetPrivateProfileSection(section, ptr, capacity, filePath);
                    if (read == 0)
                    {
                        Marshal.FreeCoTaskMem(ptr);
                        return null;
                    }

                    if (read < capacity - 2)
                    {
                        // read - 1 drops the final terminator, so the split yields no empty last
                        // entry.
                        var ret = Marshal.PtrToStringAuto(ptr, read - 1);  //Trim End '\0\0'
                        Marshal.FreeCoTaskMem(ptr);
                        return ret.Split('\0');
                    }

                    Marshal.FreeCoTaskMem(ptr);
                    capacity *= 2;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For a '^' spread symbol, fills the two leg symbols and copies the side to both legs.
        /// "TC.F2." and "TC.O2." prefixes become "TC.F." and "TC.O.". e.g.
        /// "TC.F2.EXA.ABC.2406^ABC.2409" gives SymbolA "TC.F.EXA.ABC.2406" and SymbolB
        /// "TC.F.EXA.ABC.2409". Non-spread symbols come back unchanged.
        /// </summary>
        public static TCTradeWrapperAPILib.NOPFutOpt FillSpreadOrderSymbolSide(TCTradeWrapperAPILib.NOPFutOpt futopt)
        {
            try
            {
                // Symbols without '^' keep their legs and sides untouched.
                if (futopt.Symbol.Contains('^'))
                {
                    // Only the first two pieces are used if the symbol has several '^'.
                    string[] symbolarray2 = futopt.Symbol.Replace("TC.F2.", "TC.F.").Replace("TC.O2.", "TC.O.").Split('^');
                    string symbolA = symbolarray2[0];
                    string symbolB = symbolarray2[1];
                    futopt.SymbolA = symbolA;
                    string[] symbolarray22 = symbolarray2[0].Split('.');
                    // Leg B gets leg A's first three parts, "TC.F.EXA.", so the text after '^'
                    // must carry product and month itself.
                    futopt.SymbolB = symbolarray22[0] + "." + symbolarray22[1] + "." + symbolarray22[2] + "." + symbolB; //標準倉開雙邊倉時需要底倉與複合部位
                    // Only sides 1 and 2 are copied to the legs; any other value leaves Side1 and
                    // Side2 as they were.
                    if (futopt.Side == 1 || futopt.Side == 2)
                    {
                        futopt.Side1 = futopt.Side;
                        futopt.Side2 = futopt.Side;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return futopt;
        }
        /// <summary>
        /// Splits a '^' spread symbol into leg symbols when both refs are still empty. Mixed
        /// "TC.FO." spreads become one option leg and one future leg, and other spreads keep type
        /// and exchange for both legs. A '^' at position 0, already filled refs or any error leave
        /// the refs as they are, though an error may leave _SymbolA partly set.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                // Filled refs are kept, so a caller can pass known legs through untouched.
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] symbolArray = _Symbol.Split('^');
                    // A mixed future and option spread; which side is the option depends on ".C."
                    // or ".P." in the first piece.
                    if (symbolArray[0].StartsWith("TC.FO."))//期貨跟選擇權
                    {
                        // A call or put marker in the first piece makes it the option leg and the
                        // second piece the future, as the inline examples show.
                        if (symbolArray[0].Contains(".C.") || symbolArray[0].Contains(".P."))//期貨在左
                        {
                            _SymbolA = symbolArray[0].Replace("TC.FO", "TC.O"); //TC.O.SHFE.cu2207.C.72000
                            string[] symbolarray2 = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + symbolarray2[2] + "." + symbolArray[1]; //TC.F.SHFE.cu.220721
                        }
                        else//選擇權在左
                        {
                            _SymbolA = symbolArray[0].Replace("TC.FO", "TC.F"); //TC.F.SHFE.cu2207
                            string[] symbolarray2 = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + symbolarray2[2] + "." + symbolArray[1]; //TC.O.SHFE.cu.P.72000.220804
                        }
                    }
                    else
                    {
                        // Same-type spreads: "TC.F2" and "TC.O2" become "TC.F" and "TC.O", and leg
                        // B reuses leg A's first three parts.
                        _SymbolA = symbolArray[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] symbolarray2 = _SymbolA.Split('.');
                        _SymbolB = symbolarray2[0] + "." + symbolarray2[1] + "." + symbolarray2[2] + "." + symbolArray[1]; //標準倉開雙邊倉時需要底倉與複合部位                 
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Decrypts base64 RSA ciphertext with the embedded private key and decodes the bytes as
        /// UTF-8. false selects PKCS#1 v1.5 padding, not OAEP. Invalid base64, a wrong key or a bad
        /// key string all give "".
        /// </summary>
        public static string RSADecrypt(string content)
        {
            try
            {
                string privateKey = "RSA_PRIVATE_KEY_XML_PLACEHOLDER";
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(privateKey);
                byte[] Context = Convert.FromBase64String(content);
                byte[] DecryptByte = rsa.Decrypt(Context, false);
                string DecryptText = Encoding.UTF8.GetString(DecryptByte);
                return DecryptText;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Encrypts UTF-8 text with the embedded public key, using PKCS#1 v1.5 padding, and returns
        /// base64 that RSADecrypt can read. Input too long for one RSA block throws and gives "".
        /// </summary>
        public static string RSAEncrypt(string content)
        {
            try
            {
                string publicKey = "<RSAKeyValue><Modulus>5m9m14XH3oqLJ8bNGw9e4rGpXpcktv9MSkHSVFVMjHbfv+SJ5v0ubqQxa5YjLN4vc49z7SVju8s0X4gZ6AzZTn06jzWOgyPRV54Q4I0DCYadWW4Ze3e+BOtwgVU1Og3qHKn8vygoj40J6U85Z/PTJu3hN1m75Zr195ju7g9v4Hk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(publicKey);
                byte[] byteText = Encoding.UTF8.GetBytes(content);
                byte[] EncryptByte = rsa.Encrypt(Encoding.UTF8.GetBytes(content), false);
                Array.Clear(byteText, 0, byteText.Length);
                return Convert.ToBase64String(EncryptByte);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Plain dictionary keyed by "date,symbol"; only 0 and 1 answers are stored.
        /// </summary>
        static Dictionary<string, int> dict_isHoliday = new Dictionary<string, int>();

        /// <summary>
        /// Holiday flag for a date and symbol, as returned by the API. -1 comes back for empty
        /// arguments, no connection or an error. Only 0 and 1 are cached, so other codes are asked
        /// again.
        /// </summary>
        public static int IsHoliday(string date, string symbol)
        {
            int result = -1;
            try
            {
                if (string.IsNullOrEmpty(date) || string.IsNullOrEmpty(symbol))
                {
                    return result;
                }
                else
                {
                    if (dict_isHoliday.ContainsKey(date + "," + symbol))
                    {
                        return dict_isHoliday[date + "," + symbol];
                    }
                }

                if (QuoteAPI != null)
                {
                    result = QuoteAPI.isHoliday(date, symbol);
                }
                else if (ConnectChecker.QuoteAPI_connected)
                {
                    result = ConnectChecker.QuoteAPI.isHoliday(date, symbol);
                }

                // Other codes are passed on uncached.
                if (result == 0 || result == 1)
                {
                    dict_isHoliday[date + "," + symbol] = result;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Looks up the iceberg setting text for an account and symbol in
        /// IcebergSetting_default.ini, then IcebergSetting.ini, where a non-empty custom value
        /// wins. Each file uses the section "&lt;broker&gt;-&lt;account&gt;" if any section name
        /// contains it, and "ALL" otherwise. Keys are tried from most to least specific: exact
        /// symbol, month wildcard, product wildcard, then FUTURE, OPTION, STOCK, BOND or a repo
        /// prefix by symbol type. Errors leave the default-file result.
        /// </summary>
        public static string GetIcebergSetting(string brokerid, string account, string symbol)
        {
            string ret = "";

            // Empty broker and account give "-", which the checks below treat as no account.
            string brokerid_and_account = brokerid + "-" + account;
            List<string> symbolPartList = symbol.Split('.').ToList();
            // e.g. "TC.F.EXA.ABC.202406" gives "TC.F.EXA.ABC.202406.*"; symbols with fewer than
            // five parts get "".
            string strMonth = symbolPartList.Count < 5 ? "" : symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2] + "." + symbolPartList[3] + "." + symbolPartList[4] + ".*";
            // e.g. "TC.F.EXA.ABC.*"; for a four-part stock "TC.S.EXA.XYZ" it is "TC.S.EXA.XYZ.*",
            // and for shorter symbols it is the symbol itself.
            string strProduct = symbolPartList.Count < 4 ? "" : symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2] + "." + symbolPartList[3] + ".*";
            if (strProduct == "")
            {
                strProduct = symbol;
            }

            try
            {
                // Shipped defaults; their result is kept unless the custom file below yields
                // non-empty text.
                var filename = Prop.AppManagerPath + "IcebergSetting_default.ini";
                if (File.Exists(filename))
                {
                    var sections = ReadSections(filename);
                    if (sections != null)
                    {
                        var keys = new string[] { };
                        // An account is named, so its section is preferred when any section name
                        // contains "<broker>-<account>".
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            // Matching uses Contains, so any section name containing the account
                            // text selects the account branch.
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)))
                            {
                                keys = ReadKeys(brokerid_and_account, filename);
                                if (keys != null)
                                {
                                    // Key tests also use Contains, so a stored key such as
                                    // "TC.F.EXA.ABC.202406.*" matches the symbol
                                    // "TC.F.EXA.ABC.202406".
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        ret = Util.ReadValue(brokerid_and_account, symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        // The month wildcard is tried only when it exists, because
                                        // "" would match every key.
                                        ret = Util.ReadValue(brokerid_and_account, strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        ret = Util.ReadValue(brokerid_and_account, strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            ret = Util.ReadValue(brokerid_and_account, "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            ret = Util.ReadValue(brokerid_and_account, "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        // For stocks, "" from GetBondsType means a plain stock,
                                        // "0" a bond, and "1" a repo read under its "TC.S.SSE.204"
                                        // or "TC.S.SZSE.131" prefix key.
                                        keys = ReadKeys(brokerid_and_account, filename);
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            // Repo symbols use only these two prefix keys; a repo
                                            // elsewhere leaves the result empty.
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No section names the account, so the shared "ALL" section is
                                // used with the same key order.
                                keys = ReadKeys("ALL", filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        ret = Util.ReadValue("ALL", symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        ret = Util.ReadValue("ALL", strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        ret = Util.ReadValue("ALL", strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            ret = Util.ReadValue("ALL", "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            ret = Util.ReadValue("ALL", "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                ret = Util.ReadValue("ALL", "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                ret = Util.ReadValue("ALL", "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                ret = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                ret = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No account given: only "ALL" is consulted.
                            keys = ReadKeys("ALL", filename);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    ret = Util.ReadValue("ALL", symbol, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                {
                                    ret = Util.ReadValue("ALL", strMonth, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    ret = Util.ReadValue("ALL", strProduct, filename, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        ret = Util.ReadValue("ALL", "FUTURE", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        ret = Util.ReadValue("ALL", "OPTION", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    var bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            ret = Util.ReadValue("ALL", "STOCK", filename, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            ret = Util.ReadValue("ALL", "BOND", filename, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            ret = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            ret = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI", e.Message + Environment.NewLine + e.StackTrace);
            }

            // Second pass over the custom file, with the same section and key rules.
            try
            {
                var iceberg = "";
                // Values here override the defaults when non-empty.
                var filename = Prop.AppManagerPath + "IcebergSetting.ini";
                if (File.Exists(filename))
                {
                    var sections = ReadSections(filename);
                    if (sections != null)
                    {
                        var keys = new string[] { };
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)))
                            {
                                keys = ReadKeys(brokerid_and_account, filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        iceberg = Util.ReadValue(brokerid_and_account, symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        iceberg = Util.ReadValue(brokerid_and_account, strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        iceberg = Util.ReadValue(brokerid_and_account, strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberg = Util.ReadValue(brokerid_and_account, "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberg = Util.ReadValue(brokerid_and_account, "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        keys = ReadKeys(brokerid_and_account, filename);
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberg = Util.ReadValue(brokerid_and_account, "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                iceberg = Util.ReadValue(brokerid_and_account, "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberg = Util.ReadValue(brokerid_and_account, "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberg = Util.ReadValue(brokerid_and_account, "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                keys = ReadKeys("ALL", filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        iceberg = Util.ReadValue("ALL", symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        iceberg = Util.ReadValue("ALL", strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        iceberg = Util.ReadValue("ALL", strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberg = Util.ReadValue("ALL", "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberg = Util.ReadValue("ALL", "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberg = Util.ReadValue("ALL", "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                iceberg = Util.ReadValue("ALL", "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberg = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberg = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            keys = ReadKeys("ALL", filename);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    iceberg = Util.ReadValue("ALL", symbol, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                {
                                    iceberg = Util.ReadValue("ALL", strMonth, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    iceberg = Util.ReadValue("ALL", strProduct, filename, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        iceberg = Util.ReadValue("ALL", "FUTURE", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        iceberg = Util.ReadValue("ALL", "OPTION", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    var bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            iceberg = Util.ReadValue("ALL", "STOCK", filename, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            iceberg = Util.ReadValue("ALL", "BOND", filename, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            iceberg = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            iceberg = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // An empty custom result keeps the default-file value.
                if (!string.IsNullOrEmpty(iceberg))
                {
                    return iceberg;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI", e.Message + Environment.NewLine + e.StackTrace);
            }

            // Default-file result, or "" when neither file matched.
            return ret;
        }

        /// <summary>
        /// Returns the sliced-order setting text for an account and symbol, with the same section
        /// choice, key order, wildcard keys and stock, bond and repo fallbacks as
        /// GetIcebergSetting. It reads SlicedSetting_default.ini first and lets a non-empty value
        /// from SlicedSetting.ini win. Errors in either pass are logged, and the best value found
        /// so far is returned.
        /// </summary>
        public static string GetSlicedSetting(string brokerid, string account, string symbol)
        {
            string ret = "";

            string brokerid_and_account = brokerid + "-" + account;
            List<string> symbolPartList = symbol.Split('.').ToList();
            string strMonth = symbolPartList.Count < 5 ? "" : symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2] + "." + symbolPartList[3] + "." + symbolPartList[4] + ".*";
            string strProduct = symbolPartList.Count < 4 ? "" : symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2] + "." + symbolPartList[3] + ".*";
            if (strProduct == "")
            {
                strProduct = symbol;
            }

            // Default-file pass; its result stands unless the custom pass finds text.
            try
            {
                var filename = Prop.AppManagerPath + "SlicedSetting_default.ini";
                if (File.Exists(filename))
                {
                    var sections = ReadSections(filename);
                    if (sections != null)
                    {
                        var keys = new string[] { };
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)))
                            {
                                keys = ReadKeys(brokerid_and_account, filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        ret = Util.ReadValue(brokerid_and_account, symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        ret = Util.ReadValue(brokerid_and_account, strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        ret = Util.ReadValue(brokerid_and_account, strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            ret = Util.ReadValue(brokerid_and_account, "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            ret = Util.ReadValue(brokerid_and_account, "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        keys = ReadKeys(brokerid_and_account, filename);
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                ret = Util.ReadValue(brokerid_and_account, "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                keys = ReadKeys("ALL", filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        ret = Util.ReadValue("ALL", symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        ret = Util.ReadValue("ALL", strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        ret = Util.ReadValue("ALL", strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            ret = Util.ReadValue("ALL", "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            ret = Util.ReadValue("ALL", "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                ret = Util.ReadValue("ALL", "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                ret = Util.ReadValue("ALL", "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                ret = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                ret = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            keys = ReadKeys("ALL", filename);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    ret = Util.ReadValue("ALL", symbol, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                {
                                    ret = Util.ReadValue("ALL", strMonth, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    ret = Util.ReadValue("ALL", strProduct, filename, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        ret = Util.ReadValue("ALL", "FUTURE", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        ret = Util.ReadValue("ALL", "OPTION", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    var bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            ret = Util.ReadValue("ALL", "STOCK", filename, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            ret = Util.ReadValue("ALL", "BOND", filename, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            ret = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            ret = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI", e.Message + Environment.NewLine + e.StackTrace);
            }

            // Custom-file pass, with the same lookup rules.
            try
            {
                var custom = "";
                var filename = Prop.AppManagerPath + "SlicedSetting.ini";
                if (File.Exists(filename))
                {
                    var sections = ReadSections(filename);
                    if (sections != null)
                    {
                        var keys = new string[] { };
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)))
                            {
                                keys = ReadKeys(brokerid_and_account, filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        custom = Util.ReadValue(brokerid_and_account, symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        custom = Util.ReadValue(brokerid_and_account, strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        custom = Util.ReadValue(brokerid_and_account, strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            custom = Util.ReadValue(brokerid_and_account, "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            custom = Util.ReadValue(brokerid_and_account, "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        keys = ReadKeys(brokerid_and_account, filename);
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                custom = Util.ReadValue(brokerid_and_account, "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                custom = Util.ReadValue(brokerid_and_account, "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                custom = Util.ReadValue(brokerid_and_account, "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                custom = Util.ReadValue(brokerid_and_account, "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                keys = ReadKeys("ALL", filename);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)))
                                    {
                                        custom = Util.ReadValue("ALL", symbol, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                    {
                                        custom = Util.ReadValue("ALL", strMonth, filename, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)))
                                    {
                                        custom = Util.ReadValue("ALL", strProduct, filename, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")))
                                        {
                                            custom = Util.ReadValue("ALL", "FUTURE", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")))
                                        {
                                            custom = Util.ReadValue("ALL", "OPTION", filename, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        var bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")))
                                            {
                                                custom = Util.ReadValue("ALL", "STOCK", filename, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")))
                                            {
                                                custom = Util.ReadValue("ALL", "BOND", filename, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                custom = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                custom = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            keys = ReadKeys("ALL", filename);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    custom = Util.ReadValue("ALL", symbol, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strMonth)) && !string.IsNullOrEmpty(strMonth))
                                {
                                    custom = Util.ReadValue("ALL", strMonth, filename, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    custom = Util.ReadValue("ALL", strProduct, filename, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        custom = Util.ReadValue("ALL", "FUTURE", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        custom = Util.ReadValue("ALL", "OPTION", filename, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    var bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            custom = Util.ReadValue("ALL", "STOCK", filename, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            custom = Util.ReadValue("ALL", "BOND", filename, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            custom = Util.ReadValue("ALL", "TC.S.SSE.204", filename, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            custom = Util.ReadValue("ALL", "TC.S.SZSE.131", filename, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Only non-empty custom text replaces the default.
                if (!string.IsNullOrEmpty(custom))
                {
                    return custom;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "TCoreAPI", e.Message + Environment.NewLine + e.StackTrace);
            }

            // Default result, or "" when nothing matched.
            return ret;
        }

        /// <summary>
        /// Compares two price strings for tick display. Color is 0 when either is missing, -1 when
        /// unchanged or not both positive, 1 when up and 2 when down. PriceChange is the tail of
        /// NewPrice from the first differing character when both strings have the same length, and
        /// the whole NewPrice when lengths differ. e.g. "101.25" to "101.35" gives "35" and color
        /// 1. Any error resets both to ""/0.
        /// </summary>
        public static void GetPriceChangeStringAndColor(string OldPrice, string NewPrice, ref string PriceChange, ref int Color)
        {
            try
            {
                // "-" or empty on either side clears both outputs, so callers can tell this case
                // by color 0.
                if (string.IsNullOrEmpty(NewPrice) || NewPrice == "-" || string.IsNullOrEmpty(OldPrice) || OldPrice == "-")
                {
                    PriceChange = "";
                    Color = 0;
                    return;
                }

                decimal newValue = 0;
                decimal oldValue = 0;
                decimal.TryParse(OldPrice, out oldValue);
                decimal.TryParse(NewPrice, out newValue);

                // Set before the comparison, so equal or non-positive prices report -1.
                Color = -1;
                // Zero or unparsable prices skip the change text, leaving PriceChange as the
                // caller passed it.
                if (newValue > 0 && oldValue > 0)
                {
                    decimal d = newValue - oldValue;
                    if (d > 0)
                    {
                        Color = 1;
                    }
                    else if (d < 0)
                    {
                        Color = 2;
                    }

                    // Unchanged prices leave PriceChange as the caller passed it.
                    if (d != 0)
                    {
                        int newLen = NewPrice.Length;
                        int oldLen = OldPrice.Length;
                        int index = -1;
                        // Equal lengths allow a per-character comparison, e.g. "99.95" to "99.90"
                        // differs at index 4 and gives "0".
                        if (newLen == oldLen)
                        {
                            char[] newOri = NewPrice.ToArray();
                            char[] oldOri = OldPrice.ToArray();
                            for (int i = 0; i < newLen; i++)
                            {
                                if (newOri[i] != oldOri[i])
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Different lengths, e.g. "99.95" to "100.05", highlight the whole new
                            // price.
                            index = 0;
                        }

                        if (index >= 0)
                        {
                            PriceChange = NewPrice.Substring(index);
                        }
                    }
                }
                // A stale incoming value that is not a suffix of NewPrice is cleared, so the
                // output is always empty or a tail of NewPrice.
                if(PriceChange != "")
                {
                    if(NewPrice.EndsWith(PriceChange) == false)
                    {
                        PriceChange = "";
                    }
                }
            }
            catch (Exception)
            {
                PriceChange = "";
                Color = 0;
            }
        }

        /// <summary>
        /// Centers win on the screen whose working area spans the cursor's X position. Only X is
        /// tested, so for screens stacked vertically the first listed screen in that span is used.
        /// Top is clamped at 0 but Left is not. Errors are swallowed and leave the window where it
        /// was.
        /// </summary>
        public static void ShowWindowInCurrentScreen(Window win)
        {
            try
            {
                // Cursor position in screen pixels from Windows Forms.
                int curX = System.Windows.Forms.Cursor.Position.X; //当前鼠标的绝对位置

                int screenCount = System.Windows.Forms.Screen.AllScreens.Length; //获取显示器列表

                for (int i = 0; i < screenCount; i++)
                {
                    System.Drawing.Rectangle rect = System.Windows.Forms.Screen.AllScreens[i].WorkingArea; //获取显示器工作区域坐标
                    // Both edges are inclusive, so a cursor on a shared edge selects the screen
                    // listed first.
                    if (rect.Left <= curX && curX <= rect.Right) //鼠标在当前屏幕中
                    {
                        // Uses ActualWidth and ActualHeight, which are 0 before the window is laid
                        // out, placing its top-left at the center.
                        double left = rect.Left + (rect.Right - rect.Left) / 2 - win.ActualWidth / 2;
                        double top = rect.Top + (rect.Bottom - rect.Top) / 2 - win.ActualHeight / 2;
                        // Keeps the title bar reachable when the window is taller than the area.
                        if (top < 0)
                        {
                            top = 0;
                        }

                        win.Left = left;
                        win.Top = top;
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, "TCoreAPI", "[ShowWindowInCurrentScreen] Left=" + win.Left);
                        Func.SystemLogger(I4Framework.Define.LogStatus.Info, "TCoreAPI", "[ShowWindowInCurrentScreen] Top=" + win.Top);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the trade preferences for a symbol from TradePreference_default.ini, overlaid by
        /// TradePreference.ini. The section is the symbol's first four parts if the default file
        /// has it, else its first three, else FUTURE, OPTION or STOCK by prefix. Custom values
        /// apply only when that same section exists in the default file, and missing
        /// THEORY_PL_PRICE_TYPE and POSITION_EFFECT default to "0" and "1". Any error returns what
        /// was filled so far.
        /// </summary>
        public static TradePreferenceInfo GetTradePreferenceSetting(string symbol)
        {
            TradePreferenceInfo ret = new TradePreferenceInfo();
            try
            {
                // e.g. "TC.F.EXA.ABC.202406" tries "TC.F.EXA.ABC", then "TC.F.EXA", then "FUTURE".
                string key = "";
                string[] symbolPartList = symbol.Split('.');
                // Four or more parts allow the product-level section; symbols with fewer than
                // three parts throw and return an empty struct.
                if (symbolPartList.Length > 3)
                {
                    key = symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2] + "." + symbolPartList[3];
                    var filename = Prop.AppManagerPath + "TradePreference_default.ini";
                    if (File.Exists(filename))
                    {
                        var sections = ReadSections(filename);
                        // Only the default file decides whether the product section exists; a
                        // section present only in the custom file is not considered.
                        if (sections == null || !sections.Contains(key))
                        {
                            key = symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2];
                        }
                    }
                }
                else
                {
                    // Short symbols go straight to the exchange-level section.
                    key = symbolPartList[0] + "." + symbolPartList[1] + "." + symbolPartList[2];
                }

                var filename_default = Prop.AppManagerPath + "TradePreference_default.ini";

                // Both files are read in full, every section and key, on each call; nothing is
                // cached.
                Dictionary<string, string> dict_value = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> dict_value_default = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(filename_default))
                {
                    var sections = ReadSections(filename_default);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            var keys = ReadKeys(section, filename_default);
                            if (keys != null)
                            {
                                dict_value = new Dictionary<string, string>();
                                foreach (string key1 in keys.ToList())
                                {
                                    dict_value[key1] = ReadValue(section, key1, filename_default, "");
                                }
                                dict_value_default[section] = dict_value;
                            }
                        }
                    }
                }

                var filename_custom = Prop.AppManagerPath + "TradePreference.ini";

                // Custom sections are loaded the same way but read only for the key already chosen
                // from the default file.
                Dictionary<string, Dictionary<string, string>> dict_value_custom = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(filename_custom))
                {
                    var sections = ReadSections(filename_custom);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            var keys = ReadKeys(section, filename_custom);
                            if (keys != null)
                            {
                                dict_value = new Dictionary<string, string>();
                                foreach (string key1 in keys.ToList())
                                {
                                    dict_value[key1] = ReadValue(section, key1, filename_custom, "");
                                }
                                dict_value_custom[section] = dict_value;
                            }
                        }
                    }
                }

                dict_value = new Dictionary<string, string>();
                // The "TC.F" prefix also covers "TC.F2" and "TC.FO" symbols, and "TC.O" covers
                // "TC.O2".
                if (dict_value_default.ContainsKey(key) == false)
                {
                    if (symbol.StartsWith("TC.F"))
                    {
                        key = "FUTURE";
                    }
                    else if (symbol.StartsWith("TC.O"))
                    {
                        key = "OPTION";
                    }
                    else if (symbol.StartsWith("TC.S."))
                    {
                        key = "STOCK";
                    }
                }

                // Without a default section for the key, even a matching custom section is ignored
                // and the struct stays empty.
                if (dict_value_default.ContainsKey(key))
                {
                    dict_value = dict_value_default[key];
                    // These two are filled in before copying, so they always have a value once a
                    // section applies.
                    if (dict_value.ContainsKey("THEORY_PL_PRICE_TYPE") == false)
                    {
                        dict_value["THEORY_PL_PRICE_TYPE"] = "0";
                    }
                    if (dict_value.ContainsKey("POSITION_EFFECT") == false)
                    {
                        dict_value["POSITION_EFFECT"] = "1";
                    }
                    foreach (string key1 in dict_value.Keys)
                    {
                        switch (key1)
                        {
                            case "PL_PRICE_TYPE":
                                ret.PL_PRICE_TYPE = dict_value[key1];
                                break;
                            case "STRATEGY_PRICE":
                                ret.STRATEGY_PRICE = dict_value[key1];
                                break;
                            case "PRICE":
                                ret.PRICE = dict_value[key1];
                                break;
                            case "ORDER_QTY":
                                // A non-integer quantity is skipped, keeping the previous value;
                                // for the default pass that is 0.
                                int temp1;
                                if (!int.TryParse(dict_value[key1], out temp1))
                                {
                                    break;
                                }
                                ret.ORDER_QTY = temp1;
                                break;
                            case "CHANGE_QTY":
                                int temp2;
                                if (!int.TryParse(dict_value[key1], out temp2))
                                {
                                    break;
                                }
                                ret.CHANGE_QTY = temp2;
                                break;
                            case "FLAT_PRICE":
                                ret.FLAT_PRICE = dict_value[key1];
                                break;
                            case "FLAT_TICK":
                                ret.FLAT_TICK = dict_value[key1];
                                break;
                            case "FLAT_TICK_ENABLE":
                                ret.FLAT_TICK_ENABLE = dict_value[key1];
                                break;
                            case "REVERSE_PRICE":
                                ret.REVERSE_PRICE = dict_value[key1];
                                break;
                            case "REVERSE_TICK":
                                ret.REVERSE_TICK = dict_value[key1];
                                break;
                            case "REVERSE_TICK_ENABLE":
                                ret.REVERSE_TICK_ENABLE = dict_value[key1];
                                break;
                            case "THEORY_PL_PRICE_TYPE":
                                ret.THEORY_PL_PRICE_TYPE = dict_value[key1];
                                break;
                            case "POSITION_EFFECT":
                                ret.POSITION_EFFECT = dict_value[key1];
                                break;
                        }
                    }

                    // Custom keys override one by one, and keys absent from the custom section
                    // keep their default values, apart from the two filled defaults, which reset
                    // to "0" and "1" if missing.
                    if (dict_value_custom.ContainsKey(key))
                    {
                        dict_value = dict_value_custom[key];
                        if (dict_value.ContainsKey("THEORY_PL_PRICE_TYPE") == false)
                        {
                            dict_value["THEORY_PL_PRICE_TYPE"] = "0";
                        }
                        if (dict_value.ContainsKey("POSITION_EFFECT") == false)
                        {
                            dict_value["POSITION_EFFECT"] = "1";
                        }
                        foreach (string key1 in dict_value.Keys)
                        {
                            switch (key1)
                            {
                                case "PL_PRICE_TYPE":
                                    ret.PL_PRICE_TYPE = dict_value[key1];
                                    break;
                                case "STRATEGY_PRICE":
                                    ret.STRATEGY_PRICE = dict_value[key1];
                                    break;
                                case "PRICE":
                                    ret.PRICE = dict_value[key1];
                                    break;
                                case "ORDER_QTY":
                                    int temp1;
                                    if (!int.TryParse(dict_value[key1], out temp1))
                                    {
                                        break;
                                    }
                                    ret.ORDER_QTY = temp1;
                                    break;
                                case "CHANGE_QTY":
                                    int temp2;
                                    if (!int.TryParse(dict_value[key1], out temp2))
                                    {
                                        break;
                                    }
                                    ret.CHANGE_QTY = temp2;
                                    break;
                                case "FLAT_PRICE":
                                    ret.FLAT_PRICE = dict_value[key1];
                                    break;
                                case "FLAT_TICK":
                                    ret.FLAT_TICK = dict_value[key1];
                                    break;
                                case "FLAT_TICK_ENABLE":
                                    ret.FLAT_TICK_ENABLE = dict_value[key1];
                                    break;
                                case "REVERSE_PRICE":
                                    ret.REVERSE_PRICE = dict_value[key1];
                                    break;
                                case "REVERSE_TICK":
                                    ret.REVERSE_TICK = dict_value[key1];
                                    break;
                                case "REVERSE_TICK_ENABLE":
                                    ret.REVERSE_TICK_ENABLE = dict_value[key1];
                                    break;
                                case "THEORY_PL_PRICE_TYPE":
                                    ret.THEORY_PL_PRICE_TYPE = dict_value[key1];
                                    break;
                                case "POSITION_EFFECT":
                                    ret.POSITION_EFFECT = dict_value[key1];
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Always returns 1.
        /// </summary>
        public static double GetScreenScale()
        {
            double scale = 1;
            return scale;
        }

        /// <summary>
        /// "1" switches masking on; MaskID sets it itself when VersionType is "TW".
        /// </summary>
        static string strMaskID = "";

        /// <summary>
        /// Only "TW" has an effect, turning masking on for every later call.
        /// </summary>
        static string VersionType = "";

        /// <summary>
        /// Masks an id for display once masking is on; otherwise it returns the id unchanged.
        /// Spaces, both ASCII and full-width, are removed first. The id is then treated as an
        /// international phone number with a "+86", "+852", "+65" or "+886" prefix, a ten-digit
        /// number starting "09", an email-like id or other text. Each kind keeps different head and
        /// tail characters and fills the rest with '●'. An empty id after trimming gives "", and an
        /// error returns the original id.
        /// </summary>
        public static string MaskID(string id)
        {
            if (VersionType == "TW")
            {
                strMaskID = "1";
            }

            // The masking switch is read before any trimming, so without it even padded ids come
            // back untouched.
            if (strMaskID != "1")
            {
                return id;
            }
            string maskid = id;
            // The masked result is built from this trimmed copy, so masked ids never contain
            // spaces.
            string tempid = id.Trim().Replace(" ", "").Replace("　", "");//半形空白 全形空白

            if (string.IsNullOrEmpty(tempid))
            {
                return string.Empty;
            }

            try
            {
                bool isMask_eMail = false;
                bool isMask_ChinaTel = false;
                bool isMask_ChinaMobile = false;
                bool isMask_Other = false;

                // International prefixes are tested before length, so any such id counts as a
                // phone number.
                if (tempid.StartsWith("+86") || tempid.StartsWith("+852") || tempid.StartsWith("+65") || tempid.StartsWith("+886"))//手機號帶國際區號
                {
                    isMask_ChinaTel = true;
                }
                else if (tempid.StartsWith("09") && tempid.Length == 10 && decimal.TryParse(tempid, out _))
                {
                    // e.g. "0911112222" gives "09●●●●2222", keeping 2 head and 4 tail digits.
                    isMask_ChinaMobile = true;
                }
                else if (tempid.Length == 7 && decimal.TryParse(tempid, out _))
                {
                    // Seven-digit numbers fall to the final branch and are masked by MaskHeadTail
                    // or the dash rule.
                    isMask_Other = false;
                }
                else
                {
                    // Any ASCII letter or digit counts as email-like unless the id has a '-'; ids
                    // made only of other characters fall to the final branch.
                    bool m = false;
                    foreach (char test1 in tempid)
                    {
                        if (letter_upper.Contains(test1) || letter_lower.Contains(test1) || letter_num.Contains(test1))
                        {
                            m = true;
                            break;
                        }
                    }

                    if (m)
                    {
                        isMask_eMail = true;
                        // Ids with '-' use the dash rule in the final branch instead.
                        if (tempid.Contains("-"))
                        {
                            isMask_eMail = false;
                        }
                    }
                }


                // Phone numbers need "prefix-number"; without a '-' they use MaskHeadTail.
                if (isMask_ChinaTel)
                {
                    string[] tempstr = tempid.Split('-');
                    if (tempstr.Length > 1)
                    {
                        string tempstr2 = tempstr[1];

                        // Fewer than 8 digits keep the first 3; 8 to 10 keep 3, hide 5 and show
                        // the rest; 11 or more keep 3 at each end, e.g. "+886-912345678" gives
                        // "+886-912●●●●●8".
                        if (tempstr2.Length >= 3)
                        {
                            if (tempstr2.Length < 8)
                                maskid = tempstr[0] + "-" + tempstr2.Substring(0, 3) + new string('●', tempstr2.Length - 3);
                            else if (tempstr2.Length < 11)
                                maskid = tempstr[0] + "-" + tempstr2.Substring(0, 3) + new string('●', 5) + tempstr2.Substring(8);
                            else
                                maskid = tempstr[0] + "-" + tempstr2.Substring(0, 3) + new string('●', tempstr2.Length - 6) + tempstr2.Substring(tempstr2.Length - 3);
                        }
                    }
                    else
                    {
                        maskid = MaskHeadTail(tempid);
                    }
                }
                else if (isMask_ChinaMobile)
                {
                    // Length is fixed at 10 here, so the mask always has 4 dots.
                    maskid = tempid.Substring(0, 2) + new string('●', 4) + tempid.Substring(tempid.Length - 4);
                }
                else if (isMask_eMail)
                {
                    // e.g. "abcdefgh@x" gives "abcdef●●●●"; ids of 3 to 6 characters keep 2, and
                    // ids of 1 or 2 stay visible.
                    if (tempid.Length > 6)
                        maskid = tempid.Substring(0, 6) + new string('●', tempid.Length - 6);
                    else if (tempid.Length > 2)
                        maskid = tempid.Substring(0, 2) + new string('●', tempid.Length - 2);
                    else
                        maskid = tempid;
                }
                else
                {
                    // Dash rule: the first piece stays, the second keeps 2 head characters and,
                    // when it has 4 or more, 1 tail character, and later pieces stay as they are.
                    string[] tempstr = tempid.Split('-');
                    if (tempstr.Length > 1)
                    {
                        string tempstr1 = tempstr[0];
                        string tempstr2 = tempstr[1];
                        string maskstr1 = "";
                        // e.g. "AB-123456" gives "AB-12●●●6".
                        if (tempstr2.Length >= 4)
                        {
                            maskstr1 = tempstr2.Substring(0, 2) + new string('●', tempstr2.Length - 3) + tempstr2.Substring(tempstr2.Length - 1);
                        }
                        else if (tempstr2.Length >= 2)
                        {
                            maskstr1 = tempstr2.Substring(0, 2) + new string('●', tempstr2.Length - 2);
                        }
                        else
                        {
                            maskstr1 = new string('●', tempstr2.Length);
                        }
                        maskid = tempstr1 + "-" + maskstr1;
                        // Pieces after the second are appended unmasked.
                        for (int i = 2; i < tempstr.Length; i++)
                        {
                            maskid = maskid + "-" + tempstr[i];
                        }
                    }
                    else
                    {
                        maskid = MaskHeadTail(tempid);
                    }
                }
            }
            catch
            {

            }

            // The masked value, or the original id when masking failed.
            return maskid;
        }

        /// <summary>
        /// Keeps the first and last characters and masks the middle, e.g. "甲乙丙" gives "甲●丙". One
        /// character becomes "●", two become first + "●", and null or empty gives "".
        /// </summary>
        private static string MaskHeadTail(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            int length = input.Length;
            switch (length)
            {
                case 1:
                    return "●";
                case 2:
                    return input[0] + "●";
                default:
                    char head = input[0];
                    char tail = input[input.Length - 1];
                    int middleCharCount = input.Length - 2;
                    string maskContent = new string('●', middleCharCount);
                    return head + maskContent + tail;
            }
        }

        /// <summary>
        /// Decides whether a "TC.F" or "TC.S" symbol is an index. The name containing the word for
        /// index in simplified or traditional script counts. Futures also count when they have no
        /// month part or their month is "000000" or "008888". Stocks also count when the symbol
        /// contains "SSE.000" or "SZSE.399". Any other type, or an error, gives false.
        /// </summary>
        public static bool IsIndexProduct(string Symbol)
        {
            bool ret = false;
            try
            {
                if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.S"))
                {
                    string showName = Util.GetSymbolName(Symbol);
                    if (string.IsNullOrEmpty(showName) == false)
                    {
                        // A name match sets the result, and the checks below can only add a match,
                        // never undo it.
                        if (showName.Contains("指数") || showName.Contains("指數"))
                        {
                            ret = true;
                        }
                    }
                    // The "TC.F" prefix also covers "TC.F2" and "TC.FO" symbols.
                    if (Symbol.StartsWith("TC.F"))
                    {
                        string[] symbolArray = Symbol.Split('.');
                        if (symbolArray.Length > 4)
                        {
                            // These two month codes are treated as index contracts.
                            if (symbolArray[4] == "000000" || symbolArray[4] == "008888")
                            {
                                ret = true;
                            }
                        }
                        else
                        {
                            // A future with fewer than five parts has no month and counts as an
                            // index.
                            ret = true;
                        }
                    }
                    else if (Symbol.StartsWith("TC.S"))
                    {
                        // Substring tests, so the prefix may appear anywhere in the symbol.
                        if (Symbol.Contains("SSE.000") || Symbol.Contains("SZSE.399"))
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
    }
}
