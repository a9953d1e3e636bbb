// Stand-in for the trading core's client libraries, the part the chart library (018_TechLine) calls, not the
// core itself: history bars built from each instrument of TradingCore.Core (its quote, sessions, tick size
// and expiry), option greeks computed from the quotes, topics, subscription level, the chart's data-type
// constants, and the member service's permission queries (which grant nothing).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>
    /// A history reply: ItemCount bars, read in pages by GetItemData(start, end) as CRLF-ended lines of 29
    /// '|' fields: date|time|volume|open|high|low|close|OI|IV|0|0|delta|gamma|vega|theta|rho|0|VIX|callOI|
    /// callVol|putOI|putVol|0|0|0|0|0|forward|forward (prices and greeks scaled by 10^10, IV in percent).
    /// </summary>
    public partial class TechanicalAnalysis
    {
        private readonly List<string> lines;

        public TechanicalAnalysis(string symbol, int dataType, int startTime, int endTime, List<string> lines)
        {
            Symbol = symbol;
            DataType = dataType;
            StartTime = startTime;
            EndTime = endTime;
            this.lines = lines;
        }

        public string Symbol { get; private set; }
        public int DataType { get; private set; }
        public int StartTime { get; private set; }
        public int EndTime { get; private set; }
        public int ItemCount { get { return lines.Count; } }

        public string GetItemData(int start, int end)
        {
            StringBuilder text = new StringBuilder();
            for (int i = Math.Max(0, start); i <= end && i < lines.Count; i++)
                text.Append(lines[i]).Append("\r\n");
            return text.ToString();
        }
    }

    public partial class TechanicalAnalysisItem { }

    /// <summary>Greeks of an option (or, for an underlying, its options' volatility index and put/call sums).</summary>
    public partial class qdOptionGreeks
    {
        public string Symbol { get; set; }
        public int TradingDay { get; set; }
        public int TradingHours { get; set; }
        public long ImpVol { get; set; }
        public long VIX { get; set; }
        public long Delta { get; set; }
        public long Gamma { get; set; }
        public long Vega { get; set; }
        public long Theta { get; set; }
        public long Rho { get; set; }
        public Dictionary<string, long> Values = new Dictionary<string, long>();

        /// <summary>CallOI, CallVol, PutOI, PutVol, VIX1 (at-the-money forward), VIX2 (delivery forward); 0 when absent.</summary>
        public long GetGreeksValue(string key)
        {
            long value;
            return Values.TryGetValue(key, out value) ? value : 0;
        }
    }

    public partial class TCQuoteAPIEx
    {
        private int subscriptionLevel;
        private readonly HashSet<string> greeksSubscribed = new HashSet<string>();
        private bool greeksHooked;

        /// <summary>Sets the level; the core then reports the connection again and the symbol master as ready.</summary>
        public void SetSubscriptionLevel(int level)
        {
            subscriptionLevel = level;
            Raise(() =>
            {
                if (OnCommandMsg != null) OnCommandMsg(2, 1, "");
                if (OnSymbolLookupUpdate != null) OnSymbolLookupUpdate();
            });
        }

        /// <summary>1 when options of the data file name the symbol as their underlying, else 0.</summary>
        public int isUnderlying(string symbol)
        {
            return History.OptionsOf(symbol).Count > 0 ? 1 : 0;
        }

        /// <summary>Commands to the core: 31 toggles its debug log (this core keeps none: 0); others are unknown (-1).</summary>
        public int DoSomething(int command, int lParam, string strParam, ref object pvParam)
        {
            return command == 31 ? 0 : -1;
        }

        /// <summary>
        /// Answers a history (data types 4 and 5) or greeks (6) subscription; "-1" for an unknown symbol, whose
        /// history request is still answered, with no bars.
        /// </summary>
        private string SubChartData(int DataType, DataParameters param)
        {
            bool known = Core.Find(param.Symbol) != null;
            if (DataType == 6)
            {
                if (!known)
                    return "-1";
                lock (greeksSubscribed)
                {
                    greeksSubscribed.Add(param.Symbol);
                    if (!greeksHooked)
                    {
                        greeksHooked = true;
                        Core.QuoteChanged += changed =>
                        {
                            string[] wanted;
                            lock (greeksSubscribed)
                                wanted = greeksSubscribed.Where(s => s == changed || History.UnderlyingOf(s) == changed).ToArray();
                            foreach (string s in wanted)
                                SendGreeks(s);
                        };
                    }
                }
                string symbol = param.Symbol;
                Raise(() => SendGreeks(symbol));
                return "0";
            }
            int securityType = param.Symbol.StartsWith("TC.S.") ? 1 : param.Symbol.StartsWith("TC.O.") ? 3 : 2;
            int start = param.StartTime, end = param.EndTime;
            string sym = param.Symbol;
            Raise(() =>
            {
                TechanicalAnalysis reply = new TechanicalAnalysis(sym, DataType, start, end, History.Bars(sym, DataType == 4, start, end));
                if (OnQuoteData != null) OnQuoteData(securityType, DataType, reply);
            });
            return known ? "0" : "-1";
        }

        private void UnsubChartData(int DataType, DataParameters param)
        {
            if (DataType == 6)
                lock (greeksSubscribed)
                    greeksSubscribed.Remove(param.Symbol);
        }

        private void SendGreeks(string symbol)
        {
            qdOptionGreeks greeks = History.Greeks(symbol);
            if (greeks != null && OnQuoteData != null)
                OnQuoteData(symbol.StartsWith("TC.O.") ? 3 : 2, 6, greeks);
            SendCustomGreeks(symbol);
        }
    }

    /// <summary>
    /// Builds bars from the data file: each trading day (a weekday that is no holiday) gets a close walked
    /// back from the reference price (yesterday's close) by a seeded step, an open, high and low around it,
    /// and minute bars bridging its open to its close within the instrument's sessions (field "3",
    /// "HH:mm~HH:mm;..."). Today's bar is the quote itself; its minute bars run to the current minute and
    /// end at the last price. An option's bars are its Black-76 price from its underlying's bars, at the
    /// volatility implied by its quote (varied by day). Everything is a function of the data, so the same
    /// request gives the same bars.
    /// </summary>
    internal static class History
    {
        private class Day { public int Date; public decimal Open, High, Low, Close; }

        /// <summary>A noise value in [-1, 1] from the symbol, a date and a salt.</summary>
        private static double Noise(string symbol, int date, int salt)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in symbol) h = (h ^ c) * 16777619;
                h = (h ^ (uint)date) * 16777619;
                h = (h ^ (uint)salt) * 16777619;
                h ^= h >> 15; h *= 2246822519; h ^= h >> 13;
                return (h % 20001) / 10000.0 - 1;
            }
        }

        private static bool IsTradingDay(DateTime day)
        {
            if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                return false;
            lock (Core.Sync)
                return !Core.Holidays.Contains(day.ToString("yyyyMMdd"));
        }

        private static int ToDate(DateTime day) { return day.Year * 10000 + day.Month * 100 + day.Day; }

        private static DateTime FromDate(int date)
        {
            return new DateTime(date / 10000, date / 100 % 100, date % 100);
        }

        /// <summary>The tick at a price: field "2" is one size, or a ladder "from:tick;from:tick...".</summary>
        private static decimal Tick(InstrumentData data, decimal price)
        {
            string spec;
            decimal tick = 0.01m;
            if (!data.Info.TryGetValue("2", out spec))
                return tick;
            foreach (string step in spec.Split(';'))
            {
                string[] pair = step.Split(':');
                decimal from, size;
                if (pair.Length == 1 && decimal.TryParse(pair[0], NumberStyles.Any, CultureInfo.InvariantCulture, out size))
                    return size;
                if (pair.Length == 2 && decimal.TryParse(pair[0], NumberStyles.Any, CultureInfo.InvariantCulture, out from)
                    && decimal.TryParse(pair[1], NumberStyles.Any, CultureInfo.InvariantCulture, out size) && price >= from)
                    tick = size;
            }
            return tick;
        }

        private static decimal Round(InstrumentData data, decimal price)
        {
            decimal tick = Tick(data, Math.Abs(price));
            return Math.Max(tick, Math.Round(price / tick) * tick);
        }

        /// <summary>Minutes (HHmm) of a calendar day in the sessions; a bar is stamped with its closing minute.</summary>
        private static List<int> Minutes(InstrumentData data)
        {
            string spec;
            List<int> minutes = new List<int>();
            bool[] open = new bool[1440];
            if (!data.Info.TryGetValue("3", out spec) || spec.Trim() == "")
                spec = "00:00~00:00";
            foreach (string session in spec.Split(';'))
            {
                string[] ends = session.Split('~');
                if (ends.Length != 2)
                    continue;
                int from = int.Parse(ends[0].Substring(0, 2)) * 60 + int.Parse(ends[0].Substring(3));
                int to = int.Parse(ends[1].Substring(0, 2)) * 60 + int.Parse(ends[1].Substring(3));
                int count = from == to ? 1440 : (to - from + 1440) % 1440;
                for (int m = 1; m <= count; m++)
                    open[(from + m) % 1440] = true;
            }
            for (int m = 0; m < 1440; m++)
                if (open[m])
                    minutes.Add(m / 60 * 100 + m % 60);
            return minutes;
        }

        internal static string UnderlyingOf(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            string underlying;
            return data != null && data.Info.TryGetValue("Underlying", out underlying) && Core.Find(underlying) != null ? underlying : null;
        }

        internal static List<InstrumentData> OptionsOf(string symbol)
        {
            lock (Core.Sync)
                return Core.Instruments.Values.Where(i => i.Symbol.StartsWith("TC.O.") && UnderlyingOf(i.Symbol) == symbol).ToList();
        }

        /// <summary>Daily bars from the first trading day on or after `from` to today (today's from the quote).</summary>
        private static List<Day> Days(InstrumentData data, int from)
        {
            QuoteValues q = data.Quote;
            decimal last, reference, open, high, low;
            lock (Core.Sync)
            {
                last = q.Last ?? q.Reference ?? q.Bid ?? q.Ask ?? 100m;
                reference = q.Reference ?? last;
                open = q.Open ?? reference;
                high = Math.Max(q.High ?? last, Math.Max(open, last));
                low = Math.Min(q.Low ?? last, Math.Min(open, last));
            }
            List<Day> days = new List<Day>();
            DateTime today = DateTime.Now.Date;
            if (IsTradingDay(today))
                days.Add(new Day { Date = ToDate(today), Open = open, High = high, Low = low, Close = last });
            decimal close = reference;
            DateTime floor = FromDate(Math.Max(from, 19700101));
            for (DateTime day = today.AddDays(-1); day >= floor; day = day.AddDays(-1))
            {
                if (!IsTradingDay(day))
                    continue;
                int date = ToDate(day);
                decimal prev = Round(data, close / (decimal)(1 + 0.012 * Noise(data.Symbol, date, 1)));
                decimal dayOpen = Round(data, prev * (decimal)(1 + 0.003 * Noise(data.Symbol, date, 2)));
                decimal range = close * (decimal)(0.004 * (1 + Noise(data.Symbol, date, 3)));
                days.Add(new Day
                {
                    Date = date, Open = dayOpen, Close = close,
                    High = Round(data, Math.Max(dayOpen, close) + range),
                    Low = Round(data, Math.Max(Tick(data, close), Math.Min(dayOpen, close) - range))
                });
                close = prev;
            }
            days.Reverse();
            return days;
        }

        /// <summary>One day's minute bars (time, open, high, low, close, volume) bridging its open to its close.</summary>
        private static List<Tuple<int, decimal, decimal, decimal, decimal, long>> DayMinutes(InstrumentData data, Day day, int untilHHmm)
        {
            List<int> minutes = Minutes(data).Where(m => m <= untilHHmm).ToList();
            var bars = new List<Tuple<int, decimal, decimal, decimal, decimal, long>>();
            int n = minutes.Count;
            if (n == 0)
                return bars;
            long dayVolume;
            lock (Core.Sync)
                dayVolume = Math.Max(data.Quote.TradeVolume, 1000);
            double walk = 0;
            double[] path = new double[n];
            for (int k = 0; k < n; k++)
                path[k] = walk += Noise(data.Symbol, day.Date, 100 + k);
            decimal previous = day.Open;
            for (int k = 0; k < n; k++)
            {
                double bridge = path[k] - (k + 1.0) / n * path[n - 1];
                decimal price = day.Open + (day.Close - day.Open) * (k + 1) / n + (day.High - day.Low) * (decimal)(bridge / Math.Sqrt(n) * 0.5);
                decimal close = k == n - 1 ? day.Close : Round(data, Math.Min(day.High, Math.Max(day.Low, price)));
                decimal tick = Tick(data, close);
                decimal high = Math.Min(day.High, Math.Max(previous, close) + tick * (decimal)Math.Abs(Noise(data.Symbol, day.Date, 5000 + k)) * 2);
                decimal low = Math.Max(day.Low, Math.Min(previous, close) - tick * (decimal)Math.Abs(Noise(data.Symbol, day.Date, 9000 + k)) * 2);
                long volume = 1 + (long)(dayVolume / 600.0 * (1 + Noise(data.Symbol, day.Date, 13000 + k)));
                bars.Add(Tuple.Create(minutes[k], previous, Round(data, high), Round(data, low), close, volume));
                previous = close;
            }
            return bars;
        }

        private static double Cdf(double x)
        {
            double t = 1 / (1 + 0.2316419 * Math.Abs(x));
            double d = 0.3989423 * Math.Exp(-x * x / 2);
            double p = d * t * (0.3193815 + t * (-0.3565638 + t * (1.781478 + t * (-1.821256 + t * 1.330274))));
            return x > 0 ? 1 - p : p;
        }

        /// <summary>Black-76 value and greeks {price, delta, gamma, vega per 1%, theta per day, rho per 1%}.</summary>
        internal static double[] Black(bool call, double forward, double strike, double years, double sigma)
        {
            double sd = sigma * Math.Sqrt(years);
            double d1 = (Math.Log(forward / strike) + sd * sd / 2) / sd, d2 = d1 - sd;
            double pdf = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI);
            double price = call ? forward * Cdf(d1) - strike * Cdf(d2) : strike * Cdf(-d2) - forward * Cdf(-d1);
            return new[] { price, call ? Cdf(d1) : Cdf(d1) - 1, pdf / (forward * sd), forward * pdf * Math.Sqrt(years) / 100,
                -forward * pdf * sigma / (2 * Math.Sqrt(years)) / 365, -years * price / 100 };
        }

        private class Option { public InstrumentData Data; public bool Call; public double Strike, Sigma; public DateTime Expiry; }

        /// <summary>The option's kind, strike, expiry and the volatility its last price implies at the underlying's last price.</summary>
        private static Option Describe(InstrumentData data)
        {
            string[] parts = data.Symbol.Split('.');
            string underlying = UnderlyingOf(data.Symbol);
            double strike;
            DateTime expiry;
            if (parts.Length < 7 || underlying == null || !double.TryParse(string.Join(".", parts.Skip(6)), NumberStyles.Any, CultureInfo.InvariantCulture, out strike)
                || !DateTime.TryParseExact(data.ExpirationDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                return null;
            Option option = new Option { Data = data, Call = parts[5] == "C", Strike = strike, Expiry = expiry.AddHours(13.5) };
            double forward, price;
            lock (Core.Sync)
            {
                InstrumentData u = Core.Find(underlying);
                forward = (double)(u.Quote.Last ?? u.Quote.Reference ?? 0);
                price = (double)(data.Quote.Last ?? data.Quote.Reference ?? 0);
            }
            double years = Years(option, DateTime.Now), lo = 0.001, hi = 5;
            if (forward <= 0 || price <= 0)
                return null;
            for (int i = 0; i < 60; i++)
            {
                double mid = (lo + hi) / 2;
                if (Black(option.Call, forward, strike, years, mid)[0] > price) hi = mid; else lo = mid;
            }
            option.Sigma = (lo + hi) / 2;
            return option;
        }

        private static double Years(Option option, DateTime at)
        {
            return Math.Max((option.Expiry - at).TotalDays, 1.0 / 24) / 365;
        }

        private static double SigmaOn(Option option, int date)
        {
            return option.Sigma * (1 + 0.1 * Noise(option.Data.Symbol, date, 7));
        }

        /// <summary>One bar line; greeks are {IV, delta, gamma, vega, theta, rho, VIX, forward}, counts {callOI, callVol, putOI, putVol}.</summary>
        private static string Line(int date, int time, long volume, decimal open, decimal high, decimal low, decimal close, int oi, double[] greeks, long[] counts)
        {
            long[] g = greeks.Select(v => (long)(v * Core.Scale)).ToArray();
            return string.Join("|", new object[] { date, time, volume, Core.ToLong(open), Core.ToLong(high), Core.ToLong(low), Core.ToLong(close), oi,
                g[0], 0, 0, g[1], g[2], g[3], g[4], g[5], 0, g[6], counts[0], counts[1], counts[2], counts[3], 0, 0, 0, 0, 0, g[7], g[7] });
        }

        /// <summary>
        /// Bar lines of a symbol: day bars (minutes false) for the dates StartTime..EndTime (yyyyMMdd), or minute
        /// bars for those dates (as UTC dates and times); StartTime = EndTime = 2 asks for today's minute bars so
        /// far (the last trading day's on a weekend or holiday), another equal small n for the last n days.
        /// </summary>
        internal static List<string> Bars(string symbol, bool minutes, int startTime, int endTime)
        {
            List<string> lines = new List<string>();
            InstrumentData data = Core.Find(symbol);
            if (data == null)
                return lines;
            int today = ToDate(DateTime.Now);
            DateTime last = DateTime.Now.Date;
            while (!IsTradingDay(last))
                last = last.AddDays(-1);
            if (startTime == 2 && endTime == 2)
                startTime = endTime = ToDate(last);
            else if (startTime == endTime && startTime < 19000101)
            {
                startTime = ToDate(DateTime.Now.AddDays(-startTime));
                endTime = today;
            }
            InstrumentData source = data;
            Option option = data.Symbol.StartsWith("TC.O.") ? Describe(data) : null;
            if (option != null)
                source = Core.Find(UnderlyingOf(symbol));
            List<Option> options = option == null ? OptionsOf(symbol).Select(Describe).Where(o => o != null).ToList() : new List<Option>();
            int oi;
            lock (Core.Sync)
                oi = data.Quote.OpenInterest;
            long callOI, putOI;
            lock (Core.Sync)
            {
                callOI = options.Where(o => o.Call).Sum(o => (long)o.Data.Quote.OpenInterest);
                putOI = options.Where(o => !o.Call).Sum(o => (long)o.Data.Quote.OpenInterest);
            }
            foreach (Day day in Days(source, startTime).Where(d => d.Date <= endTime))
            {
                int until = day.Date == today ? DateTime.Now.Hour * 100 + DateTime.Now.Minute : 2359;
                var bars = minutes ? DayMinutes(source, day, until)
                    : new List<Tuple<int, decimal, decimal, decimal, decimal, long>> { Tuple.Create(0, day.Open, day.High, day.Low, day.Close, 0L) };
                if (!minutes)
                {
                    long dayVolume;
                    lock (Core.Sync)
                        dayVolume = Math.Max(data.Quote.TradeVolume, 1000);
                    bars[0] = Tuple.Create(0, day.Open, day.High, day.Low, day.Close, day.Date == today ? dayVolume : (long)(dayVolume * (1 + 0.5 * Noise(symbol, day.Date, 11))));
                }
                double vix = options.Count == 0 ? 0 : options.Average(o => SigmaOn(o, day.Date)) * 100;
                foreach (var bar in bars)
                {
                    DateTime at = FromDate(day.Date).AddMinutes(bar.Item1 / 100 * 60 + bar.Item1 % 100);
                    // Minute bars go as UTC date and time, as the charts read them (day bars keep their date).
                    DateTime utc = minutes ? DateTime.SpecifyKind(at, DateTimeKind.Local).ToUniversalTime() : at;
                    int date = minutes ? ToDate(utc) : day.Date, time = minutes ? utc.Hour * 10000 + utc.Minute * 100 : 0;
                    if (option == null)
                    {
                        long callVol = options.Where(o => o.Call).Sum(o => (long)(5 + 5 * Noise(o.Data.Symbol, day.Date, bar.Item1)));
                        long putVol = options.Where(o => !o.Call).Sum(o => (long)(5 + 5 * Noise(o.Data.Symbol, day.Date, bar.Item1)));
                        double forward = (double)bar.Item5;
                        lines.Add(Line(date, time, bar.Item6, bar.Item2, bar.Item3, bar.Item4, bar.Item5, oi,
                            new[] { vix, 0, 0, 0, 0, 0, vix, options.Count == 0 ? 0 : forward }, new[] { callOI, callVol, putOI, putVol }));
                        continue;
                    }
                    // The option's bar: its theoretical value along the underlying's bar, at the day's volatility.
                    double sigma = SigmaOn(option, day.Date), years = Years(option, at);
                    double[] o = Black(option.Call, (double)bar.Item2, option.Strike, years, sigma);
                    double[] h = Black(option.Call, (double)(option.Call ? bar.Item3 : bar.Item4), option.Strike, years, sigma);
                    double[] l = Black(option.Call, (double)(option.Call ? bar.Item4 : bar.Item3), option.Strike, years, sigma);
                    double[] c = Black(option.Call, (double)bar.Item5, option.Strike, years, sigma);
                    decimal close = Round(data, (decimal)c[0]), open = Round(data, (decimal)o[0]);
                    lines.Add(Line(date, time, Math.Max(1, bar.Item6 / 20), open, Math.Max(Round(data, (decimal)h[0]), Math.Max(open, close)),
                        Math.Min(Round(data, (decimal)l[0]), Math.Min(open, close)), close, oi,
                        new[] { sigma * 100, c[1], c[2], c[3], c[4], c[5], sigma * 100, (double)bar.Item5 }, new long[4]));
                }
            }
            return lines;
        }

        /// <summary>Greeks now: an option's from its quote and its underlying's; an underlying's volatility index and put/call sums.</summary>
        internal static qdOptionGreeks Greeks(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            if (data == null)
                return null;
            // The time as UTC date and time, as 018's chart reads it (as the quotes and minute bars carry theirs).
            DateTime now = DateTime.Now, utc = now.ToUniversalTime();
            qdOptionGreeks greeks = new qdOptionGreeks { Symbol = symbol, TradingDay = ToDate(utc), TradingHours = utc.Hour * 10000 + utc.Minute * 100 + utc.Second };
            string underlying = symbol.StartsWith("TC.O.") ? UnderlyingOf(symbol) : symbol;
            if (underlying == null)
                return greeks;
            List<Option> options = OptionsOf(underlying).Select(Describe).Where(o => o != null).ToList();
            double forward;
            lock (Core.Sync)
            {
                InstrumentData u = Core.Find(underlying);
                forward = (double)(u.Quote.Last ?? u.Quote.Reference ?? 0);
                greeks.Values["CallOI"] = options.Where(o => o.Call).Sum(o => (long)o.Data.Quote.OpenInterest);
                greeks.Values["PutOI"] = options.Where(o => !o.Call).Sum(o => (long)o.Data.Quote.OpenInterest);
                greeks.Values["CallVol"] = options.Where(o => o.Call).Sum(o => (long)o.Data.Quote.TradeVolume);
                greeks.Values["PutVol"] = options.Where(o => !o.Call).Sum(o => (long)o.Data.Quote.TradeVolume);
            }
            greeks.Values["VIX1"] = greeks.Values["VIX2"] = (long)(forward * Core.Scale);
            greeks.VIX = options.Count == 0 ? 0 : (long)(options.Average(o => o.Sigma) * 100 * Core.Scale);
            Option option = options.FirstOrDefault(o => o.Data.Symbol == symbol);
            if (option == null)
            {
                greeks.ImpVol = greeks.VIX;
                return greeks;
            }
            double[] g = Black(option.Call, forward, option.Strike, Years(option, now), option.Sigma);
            greeks.ImpVol = (long)(option.Sigma * 100 * Core.Scale);
            // Delta in percent, as the greeks' readers (005, 012) divide it by 100 after the scale.
            greeks.Delta = (long)(g[1] * 100 * Core.Scale);
            greeks.Gamma = (long)(g[2] * Core.Scale);
            greeks.Vega = (long)(g[3] * Core.Scale);
            greeks.Theta = (long)(g[4] * Core.Scale);
            greeks.Rho = (long)(g[5] * Core.Scale);
            return greeks;
        }
    }
}

namespace TCCommAPILib
{
    public static class TCConstant
    {
        /// <summary>
        /// Data types of OnQuoteData's second argument (the canonical numbers). The chart hands
        /// TICKBIDASK to its quote handler, which reads it as option greeks (6).
        /// </summary>
        public static class TC_DATATYPE
        {
            public const int DATA_TYPE_QUOTE = 1, DATA_TYPE_TKS = 2, DATA_TYPE_20LV = 3, DATA_TYPE_1MK = 4, DATA_TYPE_1DK = 5,
                DATA_TYPE_TICKBIDASK = 6, DATA_TYPE_2SK = 8;
        }
    }
}

/// <summary>Bar periods of the chart's history requests: minute bars are data type 4.</summary>
public static class TCoreLine
{
    public const int PERIOD_TYPE_MK = 4;
}
