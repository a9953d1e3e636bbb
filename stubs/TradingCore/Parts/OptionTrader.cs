// Part of the trading-core stand-in (not the core itself): the members 012_OptionTrader calls that the shared
// files lack. The option greeks the core sends (data type 6) also carry the figures the option board reads:
// the historical volatilities of the underlying over 4 to 52 weeks (as the 13-week one) and yesterday's
// implied volatility, from the core's day bars. The core tells each quote client that connects its server-time
// difference and that the symbol classifications are ready, as the real core does once its symbol master is
// loaded, and the time difference again each minute.
// The custom greeks (TCQuoteAdvAPILib.QuoteAdvAPI.SetCustomGreeksSetting): once a client of this process has set
// a greeks type ({"GreeksType", "PriceType", "Interval", "ChgIV", "ChgEndDate"}), every greeks (data type 6)
// subscription of the process also gets the greeks of that type, worked out with the setting (the option's
// implied volatility moved by ChgIV points, its expiry by ChgEndDate days) and again every Interval seconds,
// with the greeks list by price
// (GetValueFromIndex 1001..2500): three blocks (at the volatility, + ChgIV, - ChgIV) of 50 underlying prices
// spread evenly over the option month's strikes widened by one strike step on each side; per price, at index
// 1000 + 500 x block + 10 x price + 1 delta (percent), 2 gamma, 3 vega (per point), 4 theta (per day), 6 the
// value now, 8 the underlying price, 9 the value at expiry (Black-76, as the core's greeks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>The greeks as the option board reads them besides (values scaled by 10^10, volatilities in percent).</summary>
    public partial interface OptionGreeks
    {
        string GreeksType { get; }
        long VIX { get; }
        long BIV { get; }
        long SIV { get; }
        long PreImpVol { get; }
        long HV_W4 { get; }
        long HV_W8 { get; }
        long HV_W26 { get; }
        long HV_W52 { get; }
        /// <summary>The greeks list by price of a custom greeks type (long.MinValue where there is none).</summary>
        long GetValueFromIndex(int index);
    }

    /// <summary>The kinds and codes of the core's answers and data, as the option trader names them.</summary>
    public enum ConstnatValues
    {
        /// <summary>The core's answer to a request (as to Connect: OnCommandMsg(2, 1)).</summary>
        TC_CMD_MSGTYPE_RESPONSE = 2,
        TC_DATA_TYPE_QUOTE = 1,
        TC_DATA_TYPE_OPTION_GREEKS = 6,
        TC_SECTYPE_STK = 1,
        TC_SECTYPE_FUT = 2,
        TC_SECTYPE_OPT = 3,
        TC_SIDE_BUY = 1,
        TC_SIDE_SELL = 2
    }

    public enum ErrorCodeValues
    {
        TC_SUCCESS = 1,
        /// <summary>The greeks engine is busy with another client's setting (this core has one engine per client: never).</summary>
        TC_ERRNO_RESP_GREEKSDATA_USERING = -1
    }

    public partial class qdOptionGreeks
    {
        private long? preImpVol;

        /// <summary>The greeks type of the subscription; the core's own greeks have none.</summary>
        public string GreeksType { get; set; }
        /// <summary>A custom greeks type's list by price (index: value scaled by 10^10).</summary>
        internal Dictionary<int, long> CustomValues = new Dictionary<int, long>();

        public long GetValueFromIndex(int index)
        {
            long value;
            return CustomValues.TryGetValue(index, out value) ? value : long.MinValue;
        }
        /// <summary>The core works the implied volatility out from the last price only: no bid or ask volatility.</summary>
        public long BIV { get { return long.MinValue; } }
        public long SIV { get { return long.MinValue; } }
        /// <summary>Historical volatility as HV_W13, over 4, 8, 26 and 52 weeks.</summary>
        public long HV_W4 { get { return HistoricalVolatility(4); } }
        public long HV_W8 { get { return HistoricalVolatility(8); } }
        public long HV_W26 { get { return HistoricalVolatility(26); } }
        public long HV_W52 { get { return HistoricalVolatility(52); } }

        /// <summary>The implied volatility (for an underlying, its options' volatility index) of the last trading day before today.</summary>
        public long PreImpVol
        {
            get
            {
                if (!preImpVol.HasValue)
                {
                    DateTime today = DateTime.Now.Date;
                    string[] yesterday = History.Bars(Symbol, false, int.Parse(today.AddDays(-14).ToString("yyyyMMdd")), int.Parse(today.AddDays(-1).ToString("yyyyMMdd")))
                        .Select(line => line.Split('|')).LastOrDefault();
                    preImpVol = yesterday == null ? long.MinValue : long.Parse(yesterday[8], CultureInfo.InvariantCulture);
                }
                return preImpVol.Value;
            }
        }
    }

    public partial class TCQuoteAPIEx
    {
        /// <summary>Every minute the connected clients hear the time difference again (0: the core keeps this machine's clock).</summary>
        private static readonly Timer serverClock = new Timer(_ =>
        {
            TCQuoteAPIEx[] connected;
            lock (all)
                connected = all.ToArray();
            foreach (TCQuoteAPIEx api in connected)
                Raise(() => { if (api.OnServerTimeDiff != null) api.OnServerTimeDiff(0); });
        }, null, 60000, 60000);

        private static Timer customGreeksClock;
        private static readonly Dictionary<string, DateTime> customGreeksSent = new Dictionary<string, DateTime>();

        /// <summary>After the core's own greeks of a symbol, those of each custom greeks type set in this process.</summary>
        private void SendCustomGreeks(string symbol)
        {
            foreach (KeyValuePair<string, JObject> setting in TCQuoteAdvAPILib.QuoteAdvAPI.CustomSettings())
                SendCustomGreeks(symbol, setting.Key, setting.Value);
        }

        private void SendCustomGreeks(string symbol, string greeksType, JObject setting)
        {
            qdOptionGreeks greeks = CustomGreeks.Of(symbol, greeksType, setting);
            if (greeks != null && OnQuoteData != null)
                OnQuoteData(symbol.StartsWith("TC.O.") ? 3 : 2, 6, greeks);
        }

        /// <summary>The custom greeks engine works each type's greeks out again every Interval seconds of its setting.</summary>
        internal static void StartCustomGreeksClock()
        {
            lock (customGreeksSent)
                if (customGreeksClock == null)
                    customGreeksClock = new Timer(_ => PushCustomGreeks(), null, 1000, 1000);
        }

        private static void PushCustomGreeks()
        {
            foreach (KeyValuePair<string, JObject> setting in TCQuoteAdvAPILib.QuoteAdvAPI.CustomSettings())
            {
                double interval = (double)(setting.Value["Interval"] ?? 0);
                DateTime last;
                lock (customGreeksSent)
                {
                    if (interval <= 0 || customGreeksSent.TryGetValue(setting.Key, out last) && (DateTime.Now - last).TotalSeconds < interval)
                        continue;
                    customGreeksSent[setting.Key] = DateTime.Now;
                }
                TCQuoteAPIEx[] connected;
                lock (all)
                    connected = all.ToArray();
                foreach (TCQuoteAPIEx api in connected)
                {
                    string[] symbols;
                    lock (api.greeksSubscribed)
                        symbols = api.greeksSubscribed.ToArray();
                    foreach (string symbol in symbols)
                        api.SendCustomGreeks(symbol, setting.Key, setting.Value);
                }
            }
        }
    }

    /// <summary>The custom greeks of a symbol: its greeks at the setting's volatility and expiry, and (an option) its greeks list by price.</summary>
    internal static class CustomGreeks
    {
        internal static qdOptionGreeks Of(string symbol, string greeksType, JObject setting)
        {
            qdOptionGreeks greeks = History.Greeks(symbol);
            InstrumentData data = Core.Find(symbol);
            if (greeks == null)
                return null;
            greeks.GreeksType = greeksType;
            string[] parts = symbol.Split('.');
            string underlying = History.UnderlyingOf(symbol);
            decimal strike;
            DateTime expiry;
            if (!symbol.StartsWith("TC.O.") || underlying == null || parts.Length < 7 || greeks.ImpVol <= 0
                || !decimal.TryParse(string.Join(".", parts.Skip(6)), NumberStyles.Any, CultureInfo.InvariantCulture, out strike)
                || !DateTime.TryParseExact(data.ExpirationDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                return greeks;
            bool call = parts[5] == "C";
            double chgIV = (double)(setting["ChgIV"] ?? 0) / 100, sigma = (double)greeks.ImpVol / Core.Scale / 100 + chgIV;
            double years = Math.Max((expiry.AddHours(13.5).AddDays((double)(setting["ChgEndDate"] ?? 0)) - DateTime.Now).TotalDays, 1.0 / 24) / 365;
            double forward;
            lock (Core.Sync)
            {
                QuoteValues q = Core.Find(underlying).Quote;
                forward = (double)(q.Last ?? q.Reference ?? 0);
            }
            if (forward <= 0 || sigma <= 0)
                return greeks;
            double[] g = History.Black(call, forward, (double)strike, years, sigma);
            greeks.ImpVol = (long)(sigma * 100 * Core.Scale);
            greeks.Delta = (long)(g[1] * 100 * Core.Scale);
            greeks.Gamma = (long)(g[2] * Core.Scale);
            greeks.Vega = (long)(g[3] * Core.Scale);
            greeks.Theta = (long)(g[4] * Core.Scale);
            List<decimal> prices = Prices(symbol);
            double[] shocks = { 0, chgIV, -chgIV };
            for (int block = 0; block < shocks.Length; block++)
                for (int k = 0; k < prices.Count; k++)
                {
                    int index = 1000 + 500 * block + 10 * k;
                    double S = (double)prices[k];
                    double[] at = History.Black(call, S, (double)strike, years, Math.Max(0.0001, sigma + shocks[block]));
                    greeks.CustomValues[index + 1] = (long)(at[1] * 100 * Core.Scale);
                    greeks.CustomValues[index + 2] = (long)(at[2] * Core.Scale);
                    greeks.CustomValues[index + 3] = (long)(at[3] * Core.Scale);
                    greeks.CustomValues[index + 4] = (long)(at[4] * Core.Scale);
                    greeks.CustomValues[index + 6] = (long)(at[0] * Core.Scale);
                    greeks.CustomValues[index + 8] = Core.ToLong(prices[k]);
                    greeks.CustomValues[index + 9] = Core.ToLong(Math.Max(0, call ? prices[k] - strike : strike - prices[k]));
                }
            return greeks;
        }

        /// <summary>The list's 50 underlying prices: the option month's strikes widened by one strike step on each side.</summary>
        private static List<decimal> Prices(string symbol)
        {
            string month = string.Join(".", symbol.Split('.').Take(5)) + ".";
            List<decimal> strikes = History.OptionsOf(History.UnderlyingOf(symbol)).Where(o => o.Symbol.StartsWith(month))
                .Select(o => decimal.Parse(string.Join(".", o.Symbol.Split('.').Skip(6)), NumberStyles.Any, CultureInfo.InvariantCulture))
                .Distinct().ToList();
            decimal min = strikes.Min(), max = strikes.Max();
            decimal step = strikes.Count > 1 ? (max - min) / (strikes.Count - 1) : min / 10;
            decimal lo = Math.Max(min - step, min / 2), hi = max + step;
            return Enumerable.Range(0, 50).Select(k => lo + (hi - lo) * k / 49).ToList();
        }
    }
}

namespace TCQuoteAdvAPILib
{
    public partial class QuoteAdvAPI
    {
        private static readonly Dictionary<string, JObject> customSettings = new Dictionary<string, JObject>();
        /// <summary>
        /// Sets (or replaces) a custom greeks type from its JSON setting ({"GreeksType", "PriceType", "Interval",
        /// "ChgIV", "ChgEndDate"}); 0, or -1 for a setting without a type.
        /// </summary>
        public int SetCustomGreeksSetting(string setting)
        {
            JObject json;
            try
            {
                json = JObject.Parse(setting);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return -1;
            }
            string type = (string)json["GreeksType"];
            if (string.IsNullOrEmpty(type))
                return -1;
            lock (customSettings)
                customSettings[type] = json;
            TCQuoteWrapperAPILib.TCQuoteAPIEx.StartCustomGreeksClock();
            return 0;
        }

        internal static List<KeyValuePair<string, JObject>> CustomSettings()
        {
            lock (customSettings)
                return customSettings.ToList();
        }
    }
}

namespace TCTradeWrapperAPILib
{
    public partial class ADIAccount
    {
        /// <summary>The member logged in to the core, whose account this is.</summary>
        public string LoginID { get { return TCMemberLoginAPILib.MemberLoginAPI.LoginID; } }
    }
}
