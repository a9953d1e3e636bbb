// Part of the trading-core stand-in (not the core itself): the members 002_FastOrderBox calls that the
// shared files lack. Day bars (data type 5) are read through TechanicalAnalysis.GetItem. Account, position, margin and report
// objects answer GetItemData from the core's state; the order objects carry the fields the part logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    public partial class TechanicalAnalysis
    {
        /// <summary>Copies the index-th bar's date, high and low into item.</summary>
        public void GetItem(int index, TechanicalAnalysisItem item)
        {
            string[] fields = lines[index].Split('|');
            item.Date = int.Parse(fields[0], CultureInfo.InvariantCulture);
            item.High = long.Parse(fields[4], CultureInfo.InvariantCulture);
            item.Low = long.Parse(fields[5], CultureInfo.InvariantCulture);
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
        /// point value, scaled by 10^10; "" where the core has no last price or for other keys. A combination
        /// position answers its code ("OptCombCode", "SpreadType").
        /// </summary>
        public string GetItemData(string key)
        {
            if (key == "OptCombCode" || key == "SpreadType")
                return OptCombCode ?? "";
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
