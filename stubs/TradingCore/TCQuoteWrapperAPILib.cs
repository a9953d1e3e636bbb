// Stand-in for the trading core's quote client library (COM namespace TCQuoteWrapperAPILib), not the library
// itself: the classes and members the parts call, answering from TradingCore.Core. Numbering used throughout:
// security types 1 stock, 2 future, 3 option (9 asks for any); data types 1 real-time quote, 2 match list,
// 3 price list, 4 minute bars, 5 day bars, 6 option greeks, 7 user-defined quote.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    /// <summary>
    /// Imitates the quote client in-process: each TCQuoteAPIEx hooks Core.QuoteChanged in its
    /// constructor and pushes a freshly built QuoteData only for symbols it subscribed with data
    /// type 1, while Connect adds it to a static list that the bus listener walks to hand
    /// subscribed topics to OnSetTopic on a pool thread. Unlike a real client, Connect ignores its
    /// host, service key and connection type and contacts no server. It always returns 1 and
    /// reports a server time difference of 0. GetValueFromIndex gives long.MinValue for every
    /// index, and isHoliday ignores its symbol argument.
    /// </summary>
    public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(int SymbolType, int DataType, object QuoteData);
    public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler(int TimeDiff);
    public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
    public delegate void _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler();
    public delegate void _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler();
    public delegate void _ITCQuoteAPIExEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);

    /// <summary>What a subscription asks for.</summary>
    public partial class DataParameters
    {
        public int SecurityType { get; set; }
        public string Symbol { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public string GreeksType { get; set; }
        public string ExtParam { get; set; }
    }

    public partial class TCQuoteAPIEx
    {
        private readonly HashSet<string> subscribed = new HashSet<string>();
        private readonly HashSet<string> topics = new HashSet<string>();
        private static readonly List<TCQuoteAPIEx> all = new List<TCQuoteAPIEx>();
        /// <summary>The quote clients of this process hear the topics of the core's bus (TopicBus) they subscribed.</summary>
        private static readonly bool onBus = Listen();

        public event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;
        public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _ITCQuoteAPIExEvents_OnServerTimeDiffEventHandler OnServerTimeDiff;
        public event _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;
        public event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;
        public event _ITCQuoteAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
        public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;

        public TCQuoteAPIEx()
        {
            Core.QuoteChanged += symbol =>
            {
                bool wanted;
                lock (subscribed)
                    wanted = subscribed.Contains(symbol);
                if (wanted)
                    SendQuote(symbol);
            };
        }

        /// <summary>
        /// Connects to the core (in this process); raises OnCommandMsg(2, 1) when connected, the time difference to
        /// the core (0) and that the classifications are ready. Returns 1.
        /// </summary>
        public int Connect(string host = ".", string systemName = "", string serviceKey = "", int connectType = 1)
        {
            TopicBus.Start();
            Core.Log("CONNECT", "Quote client connected (" + systemName + ")");
            lock (all)
                if (!all.Contains(this))
                    all.Add(this);
            Raise(() =>
            {
                if (OnCommandMsg != null) OnCommandMsg(2, 1, "");
                if (OnServerTimeDiff != null) OnServerTimeDiff(0);
                if (OnSymbolClassificationsUpdate != null) OnSymbolClassificationsUpdate();
            });
            return 1;
        }

        public void Disconnect()
        {
            lock (all)
                all.Remove(this);
        }

        /// <summary>An attribute of an instrument by its key ("2" tick size, "6" point value, "M" numerator ...), or "".</summary>
        public string GetInstrumentInfo(string key, string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            string value;
            return data != null && data.Info.TryGetValue(key, out value) ? value : "";
        }

        public string GetSymbolName(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            return data == null ? "" : data.Name;
        }

        public string GetExpirationDate(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            return data == null ? "" : data.ExpirationDate;
        }

        /// <summary>
        /// Matching instruments as "symbol,name" rows joined by '|'. A keyword "page||count||text" asks
        /// for one page: the first row is then the total count of matches.
        /// </summary>
        public string SymbolLookup(int LookupType, string Keyword)
        {
            string[] paging = (Keyword ?? "").Split(new[] { "||" }, StringSplitOptions.None);
            if (paging.Length != 3)
                return string.Join("|", Core.Lookup(Keyword ?? ""));
            List<string> rows = Core.Lookup(paging[2]);
            int page, count;
            int.TryParse(paging[0], out page);
            int.TryParse(paging[1], out count);
            return string.Join("|", new[] { rows.Count.ToString() }.Concat(rows.Skip(page * count).Take(count)));
        }

        public string GetCurrencyExchangeRate(string currency)
        {
            string rate;
            lock (Core.Sync)
                return Core.ExchangeRates.TryGetValue(currency, out rate) ? rate : "";
        }

        /// <summary>1 when the date (yyyyMMdd) is a holiday of the data file, else 0.</summary>
        public int isHoliday(string date, string symbol)
        {
            lock (Core.Sync)
                return Core.Holidays.Contains(date) ? 1 : 0;
        }

        /// <summary>Subscribes a symbol's data; real-time quotes (type 1) are sent at once and on each change.</summary>
        public string SubQuote(int DataType, DataParameters param)
        {
            if (param != null && DataType >= 4 && DataType <= 6)
                return SubChartData(DataType, param);
            if (param == null || Core.Find(param.Symbol) == null)
                return "-1";
            if (DataType == 1)
            {
                lock (subscribed)
                    subscribed.Add(param.Symbol);
                string symbol = param.Symbol;
                Raise(() => SendQuote(symbol));
            }
            else if (DataType == 2)
                SubMatchList(param.Symbol);
            return "0";
        }

        public string UnsubQuote(int DataType, DataParameters param)
        {
            if (param != null && DataType == 1)
                lock (subscribed)
                    subscribed.Remove(param.Symbol);
            else if (param != null && DataType == 2)
                UnsubMatchList(param.Symbol);
            if (param != null && DataType == 6)
                UnsubChartData(DataType, param);
            return "0";
        }

        private void SendQuote(string symbol)
        {
            InstrumentData data = Core.Find(symbol);
            _ITCQuoteAPIExEvents_OnQuoteDataEventHandler handler = OnQuoteData;
            if (data == null || handler == null)
                return;
            QuoteData quote = QuoteData.From(data);
            handler(quote.SecurityType, 1, quote);
        }

        public void TopicSub(string topic)
        {
            lock (topics)
                topics.Add(topic);
        }

        /// <summary>Publishes a topic on the core's bus: the clients of every process that hear it get it (OnSetTopic).</summary>
        public int TopicPublish(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            TopicBus.Publish(new TopicBus.Message { Topic = strTopic, LParam = lParam, Param = strParam, Value = pvParam == null ? null : pvParam.ToString() }, this);
            return 0;
        }

        /// <summary>Tells a topic of the bus to the quote clients of this process that subscribed it, on a pool thread (as the member clients hear it).</summary>
        private static bool Listen()
        {
            TopicBus.Arrived += (message, sender) =>
            {
                if (message.Kind != "Topic")
                    return;
                TCQuoteAPIEx[] targets;
                lock (all)
                    targets = all.ToArray();
                foreach (TCQuoteAPIEx api in targets)
                {
                    bool wanted;
                    lock (api.topics)
                        wanted = api.topics.Contains(message.Topic);
                    if (wanted)
                        Raise(() =>
                        {
                            object pv = message.Value;
                            if (api.OnSetTopic != null)
                                api.OnSetTopic(message.Topic, message.LParam, message.Param, ref pv);
                        });
                }
            };
            return true;
        }

        public int TopicPublish(string strTopic, int lParam, string strParam, object pvParam)
        {
            return TopicPublish(strTopic, lParam, strParam, ref pvParam);
        }

        /// <summary>Runs an event on a pool thread, as the core's events arrive.</summary>
        private static void Raise(Action action)
        {
            Core.Post(action);
        }
    }

    /// <summary>A real-time quote; the three kinds share these members.</summary>
    public partial class QuoteData
    {
        public string Symbol { get; set; }
        public string SecurityName { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public int SecurityType { get; set; }
        public string Month { get; set; }
        public string CallPut { get; set; }
        public long StrikePrice { get; set; } = long.MinValue;
        public int EndDate { get; set; }
        public int TradeDate { get; set; }
        public int FilledTime { get; set; }
        public long TradingPrice { get; set; } = long.MinValue;
        public long Change { get; set; } = long.MinValue;
        public long OpeningPrice { get; set; } = long.MinValue;
        public long HighPrice { get; set; } = long.MinValue;
        public long LowPrice { get; set; } = long.MinValue;
        public long ReferencePrice { get; set; } = long.MinValue;
        public long YClosedPrice { get; set; } = long.MinValue;
        public long UpperLimitPrice { get; set; } = long.MinValue;
        public long LowerLimitPrice { get; set; } = long.MinValue;
        public long SettlementPrice { get; set; } = long.MinValue;
        public int TradeQuantity { get; set; }
        public int TradeVolume { get; set; }
        public int YTradeVolume { get; set; }
        public int OpenInterest { get; set; }
        public int YOpenInterest { get; set; }
        public int FlagOfBuySell { get; set; }
        public long Bid { get; set; } = long.MinValue;
        public long Ask { get; set; } = long.MinValue;
        public long BestBid { get { return Bid; } }
        public long BestAsk { get { return Ask; } }
        public int BidVolume { get; set; }
        public int AskVolume { get; set; }
        public int BestBidVolume { get { return BidVolume; } }
        public int BestAskVolume { get { return AskVolume; } }
        public int BidSize { get { return BidVolume; } }
        public int AskSize { get { return AskVolume; } }
        /// <summary>Depth: index 0 is the best level (Bid/Ask), 1..9 the next ones (Bid1..Bid9).</summary>
        public long[] Bids = Enumerable.Repeat(long.MinValue, 10).ToArray(), Asks = Enumerable.Repeat(long.MinValue, 10).ToArray();
        public int[] BidVolumes = new int[10], AskVolumes = new int[10];

        public long Bid1 { get { return Bids[1]; } } public long Bid2 { get { return Bids[2]; } } public long Bid3 { get { return Bids[3]; } }
        public long Bid4 { get { return Bids[4]; } } public long Bid5 { get { return Bids[5]; } } public long Bid6 { get { return Bids[6]; } }
        public long Bid7 { get { return Bids[7]; } } public long Bid8 { get { return Bids[8]; } } public long Bid9 { get { return Bids[9]; } }
        public long Ask1 { get { return Asks[1]; } } public long Ask2 { get { return Asks[2]; } } public long Ask3 { get { return Asks[3]; } }
        public long Ask4 { get { return Asks[4]; } } public long Ask5 { get { return Asks[5]; } } public long Ask6 { get { return Asks[6]; } }
        public long Ask7 { get { return Asks[7]; } } public long Ask8 { get { return Asks[8]; } } public long Ask9 { get { return Asks[9]; } }
        public int BidVolume1 { get { return BidVolumes[1]; } } public int BidVolume2 { get { return BidVolumes[2]; } } public int BidVolume3 { get { return BidVolumes[3]; } }
        public int BidVolume4 { get { return BidVolumes[4]; } } public int BidVolume5 { get { return BidVolumes[5]; } } public int BidVolume6 { get { return BidVolumes[6]; } }
        public int BidVolume7 { get { return BidVolumes[7]; } } public int BidVolume8 { get { return BidVolumes[8]; } } public int BidVolume9 { get { return BidVolumes[9]; } }
        public int AskVolume1 { get { return AskVolumes[1]; } } public int AskVolume2 { get { return AskVolumes[2]; } } public int AskVolume3 { get { return AskVolumes[3]; } }
        public int AskVolume4 { get { return AskVolumes[4]; } } public int AskVolume5 { get { return AskVolumes[5]; } } public int AskVolume6 { get { return AskVolumes[6]; } }
        public int AskVolume7 { get { return AskVolumes[7]; } } public int AskVolume8 { get { return AskVolumes[8]; } } public int AskVolume9 { get { return AskVolumes[9]; } }

        /// <summary>Values by index (SIMULATE_DATA_INDEX); long.MinValue where the core has none.</summary>
        public virtual long GetValueFromIndex(int index)
        {
            return long.MinValue;
        }

        public virtual string GetStringFromIndex(int index)
        {
            return index == 1 ? Symbol : "";
        }

        /// <summary>Builds the quote object of the instrument's kind from the core's snapshot.</summary>
        public static QuoteData From(InstrumentData data)
        {
            string[] parts = data.Symbol.Split('.');
            string kind = parts.Length > 1 ? parts[1] : "";
            QuoteData quote = kind == "S" ? new QuoteDataStock() : kind == "O" ? (QuoteData)new QuoteDataOption() : new QuoteDataFuture();
            QuoteValues q = data.Quote;
            quote.Symbol = data.Symbol;
            quote.SecurityName = data.Name;
            quote.SecurityType = kind == "S" ? 1 : kind == "O" ? 3 : 2;
            quote.Exchange = parts.Length > 2 ? parts[2] : "";
            quote.Security = parts.Length > 3 ? parts[3] : "";
            quote.Month = parts.Length > 4 ? parts[4] : "";
            quote.CallPut = parts.Length > 5 ? parts[5] : "";
            decimal strike;
            if (parts.Length > 6 && decimal.TryParse(string.Join(".", parts.Skip(6)), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out strike))
                quote.StrikePrice = Core.ToLong(strike);
            int endDate;
            if (int.TryParse(data.ExpirationDate, out endDate))
                quote.EndDate = endDate;
            DateTime now = DateTime.UtcNow;
            quote.TradeDate = int.Parse(now.ToString("yyyyMMdd"));
            quote.FilledTime = int.Parse(now.ToString("HHmmss"));
            lock (Core.Sync)
            {
                quote.TradingPrice = Core.ToLong(q.Last);
                quote.OpeningPrice = Core.ToLong(q.Open);
                quote.HighPrice = Core.ToLong(q.High);
                quote.LowPrice = Core.ToLong(q.Low);
                quote.ReferencePrice = Core.ToLong(q.Reference);
                quote.YClosedPrice = Core.ToLong(q.Reference);
                quote.UpperLimitPrice = Core.ToLong(q.UpperLimit);
                quote.LowerLimitPrice = Core.ToLong(q.LowerLimit);
                quote.SettlementPrice = Core.ToLong(q.Settlement);
                quote.Change = q.Last.HasValue && q.Reference.HasValue ? Core.ToLong(q.Last - q.Reference) : long.MinValue;
                quote.TradeQuantity = q.TradeQuantity;
                quote.TradeVolume = q.TradeVolume;
                quote.OpenInterest = q.OpenInterest;
                quote.Bid = Core.ToLong(q.Bid);
                quote.Ask = Core.ToLong(q.Ask);
                quote.BidVolume = q.BidVolume;
                quote.AskVolume = q.AskVolume;
                quote.Bids[0] = quote.Bid;
                quote.Asks[0] = quote.Ask;
                quote.BidVolumes[0] = q.BidVolume;
                quote.AskVolumes[0] = q.AskVolume;
                for (int i = 0; i < 9; i++)
                {
                    if (i < q.Bids.Length) quote.Bids[i + 1] = Core.ToLong(q.Bids[i]);
                    if (i < q.Asks.Length) quote.Asks[i + 1] = Core.ToLong(q.Asks[i]);
                    if (i < q.BidVolumes.Length) quote.BidVolumes[i + 1] = q.BidVolumes[i];
                    if (i < q.AskVolumes.Length) quote.AskVolumes[i + 1] = q.AskVolumes[i];
                }
            }
            return quote;
        }
    }

    public partial class QuoteDataStock : QuoteData { }
    public partial class QuoteDataFuture : QuoteData { }
    public partial class QuoteDataOption : QuoteData { }
    public partial class UsedefQuote : QuoteData { }

    /// <summary>Product kinds of OnQuoteData's first argument.</summary>
    public enum TC_PRODUCTTYPE { PRODUCTTYPE_STOCK = 1, PRODUCTTYPE_FUTURE = 2, PRODUCTTYPE_OPTION = 3 }
    public enum TCQuote_ProductType { PRODUCTTYPE_STOCK = 1, PRODUCTTYPE_FUTURE = 2, PRODUCTTYPE_OPTION = 3 }
    public enum SYMBOL_TYPE { STOCK = 1, FUTURE = 2, OPTION = 3 }

    /// <summary>Data kinds of OnQuoteData's second argument and of SubQuote's first.</summary>
    public enum TCQuoteAPI_DATATYPE { DATATYPE_QUOTE = 1, DATATYPE_EXECUTION = 2 }
    public enum DATA_TYPE { DATA_TYPE_1 = 1, DATA_TYPE_1MK = 4, DATA_TYPE_1DK = 5 }
    public enum TCQuote_DataType { TCDATATYPE_QUOTE = 1, TCDATATYPE_TRADE = 1, TCDATATYPE_OPTIONGREEKS = 6 }
    public enum SubscribeType { COMMON_SYMBOL_QUOTE = 1, COMMON_SYMBOL_CHART = 5 }

    public enum TCQuoteTradingPeriod { TradingPeriod_Session = 1 }
    public enum TCQuoteAPI_ERROR { ERR_NO_ERROR = 0, ERR_FAIL = -1 }
    public enum ORDER_BUYSELL_FLAG { BUY = 1, SELL = 2 }
    public enum E_TC_SIDE { SIDE_BUY = 1, SIDE_SELL = 2 }
    /// <summary>Indexes of QuoteData.GetValueFromIndex for the simulated (pre-open) match.</summary>
    public enum SIMULATE_DATA_INDEX { SIMULATE_PRICE = 101, SIMULATE_TRADE_VOLUME = 102, SIMULATE_BID_ASK_FLAG = 103 }
    /// <summary>Bar periods, numbered as the chart's period types (0 day, 1 week, 2 month, 4 minute; 5 tick, 6 volume bars).</summary>
    public enum _ETimeUnitType { TIT_DAY_K = 0, TIT_WEEK_K = 1, TIT_MONTH_K = 2, TIT_MIN_K = 4, TIT_TICK_K = 5, TIT_VOLUMN_K = 6 }
}
