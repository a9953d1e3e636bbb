// Stand-in for the trading core's client libraries, the part the five-level order box (005_LastFiveOrderBox)
// calls, not the core itself: the option greeks as it reads them (the greeks of the data-type 6 path,
// qdOptionGreeks, with the values it reads besides: theoretical, intrinsic and time value, open interest and
// 13-week historical volatility, from TradingCore.Core and the day bars), and the account-update kind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>The option greeks OnQuoteData hands over with data type 6 (prices and greeks scaled by 10^10).</summary>
    public partial interface OptionGreeks
    {
        string Symbol { get; }
        long ImpVol { get; }
        long Delta { get; }
        long Gamma { get; }
        long Theta { get; }
        long Vega { get; }
        long Rho { get; }
        long TheoVal { get; }
        long IntVal { get; }
        long ExtVal { get; }
        long OI { get; }
        long PreOI { get; }
        long HV_W13 { get; }
    }

    public partial class qdOptionGreeks : OptionGreeks
    {
        /// <summary>The option's open interest now; long.MinValue for an unknown symbol.</summary>
        public long OI
        {
            get
            {
                InstrumentData data = Core.Find(Symbol);
                lock (Core.Sync)
                    return data == null ? long.MinValue : data.Quote.OpenInterest;
            }
        }

        /// <summary>The previous day's open interest: the core keeps none (long.MinValue).</summary>
        public long PreOI { get { return long.MinValue; } }

        /// <summary>
        /// Theoretical value: the greeks' volatility is implied from the option's last (else reference) price at
        /// the underlying's last price, so its Black-76 value is that price.
        /// </summary>
        public long TheoVal { get { return Core.ToLong(OptionPrice()); } }

        /// <summary>Intrinsic value at the underlying's last (else reference) price; 0 out of the money.</summary>
        public long IntVal { get { return Core.ToLong(Intrinsic()); } }

        /// <summary>Time value: theoretical less intrinsic.</summary>
        public long ExtVal { get { return Core.ToLong(OptionPrice() - Intrinsic()); } }

        /// <summary>
        /// Historical volatility over 13 weeks, in percent: the annualised standard deviation of the daily log
        /// returns of the underlying's (an option's) or the symbol's day bars of the last 91 days.
        /// </summary>
        public long HV_W13 { get { return HistoricalVolatility(13); } }

        /// <summary>The same over the given weeks (the day bars of the last 7 x weeks days).</summary>
        private long HistoricalVolatility(int weeks)
        {
            string source = Symbol != null && Symbol.StartsWith("TC.O.") ? History.UnderlyingOf(Symbol) : Symbol;
            if (source == null || Core.Find(source) == null)
                return long.MinValue;
            DateTime now = DateTime.Now;
            List<double> closes = History.Bars(source, false, int.Parse(now.AddDays(-7 * weeks).ToString("yyyyMMdd")), int.Parse(now.ToString("yyyyMMdd")))
                .Select(line => (double)long.Parse(line.Split('|')[6]) / Core.Scale).Where(c => c > 0).ToList();
            List<double> returns = closes.Skip(1).Select((c, i) => Math.Log(c / closes[i])).ToList();
            if (returns.Count < 2)
                return long.MinValue;
            double mean = returns.Average();
            double variance = returns.Sum(r => (r - mean) * (r - mean)) / (returns.Count - 1);
            return (long)(Math.Sqrt(variance * 252) * 100 * Core.Scale);
        }

        /// <summary>The option's last (else reference) price, when it is an option of a known underlying.</summary>
        private decimal? OptionPrice()
        {
            InstrumentData data = Core.Find(Symbol);
            if (data == null || !Symbol.StartsWith("TC.O.") || History.UnderlyingOf(Symbol) == null)
                return null;
            lock (Core.Sync)
                return data.Quote.Last ?? data.Quote.Reference;
        }

        private decimal? Intrinsic()
        {
            string underlying = Symbol != null && Symbol.StartsWith("TC.O.") ? History.UnderlyingOf(Symbol) : null;
            string[] parts = Symbol == null ? new string[0] : Symbol.Split('.');
            decimal strike;
            if (underlying == null || parts.Length < 7
                || !decimal.TryParse(string.Join(".", parts.Skip(6)), NumberStyles.Any, CultureInfo.InvariantCulture, out strike))
                return null;
            decimal? forward;
            lock (Core.Sync)
            {
                QuoteValues q = Core.Find(underlying).Quote;
                forward = q.Last ?? q.Reference;
            }
            if (!forward.HasValue)
                return null;
            return Math.Max(0, parts[5] == "C" ? forward.Value - strike : strike - forward.Value);
        }
    }
}

namespace TCTradeWrapperAPILib
{
    /// <summary>Kinds of OnAccountUpdate / GetAccountData: the account list is modified (data type 1, the accounts).</summary>
    public enum TCTradeAPIAccountUpdateType
    {
        eTC_TRADE_ACCOUNT_IS_MODIFY = 1
    }
}
