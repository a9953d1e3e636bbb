// Part of the trading-core stand-in (not the core itself): the members 002_FastOrderBox calls that the
// shared files lack. Day bars (data type 5, the "1DK" history): the instrument's earlier days from the data
// file's "DayBars" section plus today's bar from its live quote. Account, position, margin and report
// objects answer GetItemData from the core's state; the order objects carry the fields the part logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TradingCore;

namespace TradingCore
{
    /// <summary>One day bar of the data file's "DayBars" section (display prices).</summary>
    public class DayBar
    {
        public int Date;
        public decimal High, Low;
    }

    /// <summary>The day bars of the data file that Core reads ("DayBars": { symbol: [ bars ] }), read again after a reload.</summary>
    public static class DayBars
    {
        private class DataFile
        {
            public Dictionary<string, List<DayBar>> DayBars = new Dictionary<string, List<DayBar>>();
        }

        private static Dictionary<string, List<DayBar>> bars;

        static DayBars()
        {
            Core.Loaded += () => bars = null;
        }

        /// <summary>The earlier days of a symbol, then today's bar from its quote where it has traded.</summary>
        public static List<DayBar> Of(string symbol)
        {
            if (bars == null)
            {
                string file = I4Framework.Func.GetAppGlobalPermanentData("TCoreDataFile", "");
                string path = file != "" ? file : Path.Combine(Path.GetDirectoryName(typeof(Core).Assembly.Location), "TCoreData.json");
                bars = File.Exists(path) ? JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(path)).DayBars : new Dictionary<string, List<DayBar>>();
            }
            List<DayBar> list;
            List<DayBar> result = bars.TryGetValue(symbol, out list) ? list.ToList() : new List<DayBar>();
            InstrumentData data = Core.Find(symbol);
            lock (Core.Sync)
                if (data != null && data.Quote.High.HasValue && data.Quote.Low.HasValue)
                    result.Add(new DayBar { Date = int.Parse(DateTime.Now.ToString("yyyyMMdd")), High = data.Quote.High.Value, Low = data.Quote.Low.Value });
            return result;
        }
    }
}

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx
    {
        /// <summary>Answers a day-bar subscription (data type 5) with the symbol's bars, once.</summary>
        private void SendDayBars(DataParameters param)
        {
            InstrumentData data = Core.Find(param.Symbol);
            _ITCQuoteAPIExEvents_OnQuoteDataEventHandler handler = OnQuoteData;
            if (data == null || handler == null)
                return;
            TechanicalAnalysis bars = new TechanicalAnalysis { Symbol = param.Symbol, Items = DayBars.Of(param.Symbol) };
            ThreadPool.QueueUserWorkItem(_ => handler(QuoteData.From(data).SecurityType, (int)DATA_TYPE.DATA_TYPE_1DK, bars));
        }
    }

    /// <summary>A symbol's bars, as OnQuoteData hands them for data type 5.</summary>
    public partial class TechanicalAnalysis
    {
        internal List<DayBar> Items = new List<DayBar>();
        public string Symbol { get; set; }
        public int ItemCount { get { return Items.Count; } }

        /// <summary>Copies the index-th bar into item.</summary>
        public void GetItem(int index, TechanicalAnalysisItem item)
        {
            DayBar bar = Items[index];
            item.Date = bar.Date;
            item.High = Core.ToLong(bar.High);
            item.Low = Core.ToLong(bar.Low);
        }
    }

    public partial class TechanicalAnalysisItem
    {
        /// <summary>yyyyMMdd.</summary>
        public int Date { get; set; }
        public long High { get; set; }
        public long Low { get; set; }
    }
}

namespace TCTradeWrapperAPILib
{
    public enum E_TC_SIDE { SIDE_BUY = 1, SIDE_SELL = 2 }

    public partial class ADIAccount
    {
        public string OrderExchange { get; set; }
    }

    public partial class ADIPosition
    {
        public int SumLongQty { get { return Side == 1 ? Quantity : 0; } }
        public int SumShortQty { get { return Side == 2 ? Quantity : 0; } }
        public long LongAvgPrice { get { return Side == 1 ? AvgPrice : long.MinValue; } }
        public long ShortAvgPrice { get { return Side == 2 ? AvgPrice : long.MinValue; } }

        /// <summary>
        /// Floating profit by trade ("FloatProfitByTrade", "Long…", "Short…"): (last - average) x quantity x
        /// point value, scaled by 10^10; "" where the core has no last price or for other keys.
        /// </summary>
        public string GetItemData(string key)
        {
            InstrumentData data = Core.Find(Symbol);
            decimal point;
            string pointText;
            if (data == null || !data.Quote.Last.HasValue || !data.Info.TryGetValue("6", out pointText)
                || !decimal.TryParse(pointText, NumberStyles.Number, CultureInfo.InvariantCulture, out point))
                return "";
            decimal profit = (data.Quote.Last.Value - Core.ToDecimal(AvgPrice)) * Quantity * point * (Side == 1 ? 1 : -1);
            if (key == "FloatProfitByTrade" || key == (Side == 1 ? "LongFloatProfitByTrade" : "ShortFloatProfitByTrade"))
                return Core.ToLong(profit).ToString(CultureInfo.InvariantCulture);
            if (key == "LongFloatProfitByTrade" || key == "ShortFloatProfitByTrade")
                return "0";
            return "";
        }
    }

    public partial class ADIMargin
    {
        /// <summary>"TryExcessEquity": the excess equity (scaled by 10^6); "" for other keys.</summary>
        public string GetItemData(string key)
        {
            return key == "TryExcessEquity" ? ExcessEquity.ToString(CultureInfo.InvariantCulture) : "";
        }
    }

    public partial class RPTExecutionReport
    {
        public string Group { get; set; } = "";
        public string TouchCondition { get; set; } = "";

        /// <summary>A report field by its name, as text; "" for a field the core does not keep.</summary>
        public string GetItemData(string key)
        {
            System.Reflection.PropertyInfo property = GetType().GetProperty(key);
            object value = property == null ? null : property.GetValue(this, null);
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public partial class NOPOrder
    {
        public int Interval { get; set; }
        public int LeftoverAction { get; set; }
        public int Threshold { get; set; }
    }
}
