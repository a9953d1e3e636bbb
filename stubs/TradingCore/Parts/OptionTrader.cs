// Part of the trading-core stand-in (not the core itself): the members 012_OptionTrader calls that the shared
// files lack. The option greeks the core sends (data type 6) also carry the figures the option board reads:
// the historical volatilities of the underlying over 4 to 52 weeks and yesterday's implied volatility, both
// worked out from the core's day bars. The core tells each quote client that connects its server-time
// difference and that the symbol classifications are ready, as the real core does once its symbol master is
// loaded, and the time difference again each minute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>
    /// Greeks as the option board reads them (the same object the chart reads as qdOptionGreeks). Values are
    /// scaled by 10^10, volatilities in percent; long.MinValue where the core has none: it works out the
    /// implied volatility from the last price only, so there is no bid or ask volatility and no theoretical
    /// value beyond the price itself.
    /// </summary>
    public partial class OptionGreeks : qdOptionGreeks
    {
        private long[] hv;
        private long? preImpVol;

        /// <summary>The greeks type of the subscription; the core's own greeks have none.</summary>
        public string GreeksType { get; set; }
        public long BIV { get { return long.MinValue; } }
        public long SIV { get { return long.MinValue; } }
        public long TheoVal { get { return long.MinValue; } }

        /// <summary>Historical volatility of the underlying's (or the symbol's own) daily closes over 4, 8, 13, 26 and 52 weeks.</summary>
        public long HV_W4 { get { return HV(0); } }
        public long HV_W8 { get { return HV(1); } }
        public long HV_W13 { get { return HV(2); } }
        public long HV_W26 { get { return HV(3); } }
        public long HV_W52 { get { return HV(4); } }

        /// <summary>The implied volatility (for an underlying, its options' volatility index) of the last trading day before today.</summary>
        public long PreImpVol
        {
            get
            {
                if (!preImpVol.HasValue)
                {
                    DateTime today = DateTime.Now.Date;
                    string[] yesterday = History.Bars(Symbol, false, Date(today.AddDays(-14)), Date(today.AddDays(-1)))
                        .Select(line => line.Split('|')).LastOrDefault();
                    preImpVol = yesterday == null ? long.MinValue : long.Parse(yesterday[8], CultureInfo.InvariantCulture);
                }
                return preImpVol.Value;
            }
        }

        private long HV(int index)
        {
            if (hv == null)
                hv = new[] { 4, 8, 13, 26, 52 }.Select(weeks => HistoricalVolatility(History.UnderlyingOf(Symbol) ?? Symbol, weeks)).ToArray();
            return hv[index];
        }

        /// <summary>The annualised standard deviation (252 trading days) of the daily log returns, in percent.</summary>
        internal static long HistoricalVolatility(string symbol, int weeks)
        {
            DateTime today = DateTime.Now.Date;
            List<double> closes = History.Bars(symbol, false, Date(today.AddDays(-7 * weeks)), Date(today))
                .Select(line => (double)long.Parse(line.Split('|')[6], CultureInfo.InvariantCulture) / Core.Scale).Where(c => c > 0).ToList();
            if (closes.Count < 3)
                return long.MinValue;
            double[] returns = closes.Skip(1).Select((c, i) => Math.Log(c / closes[i])).ToArray();
            double mean = returns.Average();
            double variance = returns.Sum(r => (r - mean) * (r - mean)) / (returns.Length - 1);
            return (long)(Math.Sqrt(variance * 252) * 100 * Core.Scale);
        }

        private static int Date(DateTime day)
        {
            return day.Year * 10000 + day.Month * 100 + day.Day;
        }
    }

    public partial class TCQuoteAPIEx
    {
        private static readonly HashSet<TCQuoteAPIEx> told = new HashSet<TCQuoteAPIEx>();
        private static int clockTicks;
        private static readonly Timer serverClock = new Timer(_ => TellClients(), null, 200, 200);

        /// <summary>
        /// Tells each client that has connected since the last tick the time difference (0 seconds: the core
        /// keeps this machine's clock) and that the classifications are ready; every minute the difference again.
        /// </summary>
        private static void TellClients()
        {
            TCQuoteAPIEx[] connected;
            lock (all)
                connected = all.ToArray();
            bool minute = ++clockTicks % 300 == 0;
            foreach (TCQuoteAPIEx api in connected)
            {
                bool first;
                lock (told)
                    first = told.Add(api);
                if (first || minute)
                    Raise(() => { if (api.OnServerTimeDiff != null) api.OnServerTimeDiff(0); });
                if (first)
                    Raise(() => { if (api.OnSymbolClassificationsUpdate != null) api.OnSymbolClassificationsUpdate(); });
            }
            lock (told)
                told.RemoveWhere(api => !connected.Contains(api));
        }
    }
}
