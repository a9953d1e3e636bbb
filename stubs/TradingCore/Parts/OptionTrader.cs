// Part of the trading-core stand-in (not the core itself): the members 012_OptionTrader calls that the shared
// files lack. The option greeks the core sends (data type 6) also carry the figures the option board reads:
// the historical volatilities of the underlying over 4 to 52 weeks (as the 13-week one) and yesterday's
// implied volatility, from the core's day bars. The core tells each quote client that connects its server-time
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
    }

    public partial class qdOptionGreeks
    {
        private long? preImpVol;

        /// <summary>The greeks type of the subscription; the core's own greeks have none.</summary>
        public string GreeksType { get; set; }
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
    }
}
