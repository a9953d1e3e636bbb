/*
 * Turns account-data replies from the trade API into position rows for the order manager. For an
 * open-position reply, ReadPositions walks every index and keeps only rows whose symbol contains
 * one of three product markers. For each kept row it converts the scaled and marker-valued fields,
 * records per-account-and-symbol figures in shared Common dictionaries and hands the row to the
 * owner; afterwards it drops stored rows for the account that the reply no longer lists. For a
 * closed-position reply, ReadClosedPositions clears the account's closed rows and rebuilds them as
 * an opening row and a closing row per reply entry. Both methods end by sending UI refresh
 * messages and clearing the account from a static loading list. They report completion once that
 * list is empty, or ask for a failure window for the negative counts they recognize.
 */
namespace Order
{
    public partial class ToggleButtons : System.Windows.Controls.UserControl,
                                         System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Per-request state for one account-data reply. ReadPositions handles the open-position reply and
        /// ReadClosedPositions the closed-position reply. Both read rows one index at a time through
        /// TradeAPI.GetAccountData, using dataType, AccMask and itemCount.
        /// </summary>
        private sealed class AccountDataReply
        {
            /// <summary>
            /// Control that owns the reply. It is the sender for every log entry and UI message,
            /// supplies the Dispatcher used for the deferred collection removal, keeps the last
            /// logged position summary per AccMask in dict_q_position_log_string, and receives each
            /// built open-position row.
            /// </summary>
            public ToggleButtons owner;
            /// <summary>
            /// Passed unchanged as the first argument of every GetAccountData call in both methods,
            /// so it decides what kind of row each index refers to.
            /// </summary>
            public int dataType;
            /// <summary>
            /// Account key for the reply. Stored rows are matched to it as BrokerID + "-" +
            /// Account, and it keys both static loading lists and the summary-log dictionary.
            /// ReadClosedPositions does nothing when it is empty.
            /// </summary>
            public string AccMask;
            /// <summary>
            /// Number of rows to read, at indexes 0 to itemCount - 1. A negative value reads no
            /// rows. At the end, -200 (both methods) and -300 (closed positions only) select
            /// failure windows, and any other negative value leaves the loading lists untouched.
            /// </summary>
            public int itemCount;

            /// <summary>
            /// Reads every open-position row for one account and brings the shared position list in
            /// line with the reply. The order of steps matters: all rows are read first, so list
            /// holds every symbol still held; only then are stored rows missing from list swept
            /// out. After that the refresh messages go out and the loading state is settled.
            /// </summary>
            internal void ReadPositions()
            {
                // The outer try covers the read loop, the sweep and the refresh messages. An
                // exception there is logged, and the loading-list bookkeeping after the try still
                // runs.
                try
                {
                    string text = "";
                    string text2 = "";
                    // Symbols of every row kept with a nonzero long or short total. The sweep
                    // after the loop uses it to decide which stored rows of this account are still
                    // held.
                    var list = new System.Collections.Generic.List<string>();
                    // Summary string for the trace log. It starts as AccMask and gains one
                    // "|name,long,short,qty" segment per kept row; e.g. a row with SumLongQty 3,
                    // SumShortQty 0 and Quantity 3 adds "|name,3,0,3".
                    var text3 = this.AccMask;
                    // Indexes run from 0 to itemCount - 1, so a zero or negative count reads
                    // nothing. The sweep then finds no symbol in list and treats every stored row
                    // of this account as gone.
                    for (var i = 0; i < this.itemCount; i++)
                    {
                        // Per-row try: an exception while reading or converting one row is logged
                        // by the matching catch, and the loop moves on to the next index.
                        try
                        {
                            // A fresh reply object for each index, filled in by GetAccountData.
                            var adiposition = new TCTradeWrapperAPILib.ADIPosition();
                            // Asks the API to fill adiposition with row i for this data type and
                            // account. A return of 1 is the only value treated as success.
                            var num = ToggleButtons.TradeAPI.GetAccountData(this.dataType, i, this.AccMask, adiposition);

                            // Any other return is logged with its data type, account and index.
                            // The row is then skipped without touching stored data or list.
                            if (num != 1)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                              new string[]
                                                              {
                                                                  "GetAccountData ret=" + num.ToString() + " dataType=" +
                                                                  this.dataType.ToString() + " AccMask=" + this.AccMask +
                                                                  " i=" + i.ToString()
                                                              });
                            }
                            else
                            {
                                // Combination long/short positions and long/short self-close
                                // volumes, parsed from string item data further down. They stay 0
                                // when the row is skipped early, and TryParse also writes 0 when a
                                // value is missing or not an integer.
                                var num2 = 0;
                                var num3 = 0;
                                var num4 = 0;
                                var num5 = 0;
                                text = adiposition.BrokerID;
                                text2 = adiposition.Account;

                                // Rows with an empty symbol, and rows whose symbol contains none
                                // of the three markers, are ignored entirely. Because they are not
                                // added to list, the sweep later removes any stored row of this
                                // account with that symbol, unless another kept row has the same
                                // symbol.
                                if (adiposition.Symbol == "")
                                {
                                }
                                else if (adiposition.Symbol.Contains("TC.F2") || adiposition.Symbol.Contains("TC.O2") ||
                                         adiposition.Symbol.Contains("TC.FO"))
                                {
                                    // A row with neither a long nor a short quantity means the
                                    // position is closed. The matching stored row is zeroed and
                                    // hidden, and continue skips building a new row, so the symbol
                                    // also stays out of list.
                                    if (adiposition.SumLongQty <= 0 && adiposition.SumShortQty <= 0)
                                    {
                                        using
                                            (var enumerator =
                                                 System.Linq.Enumerable.ToList<PositionData>(Common.list_all_position2)
                                                 .GetEnumerator
                                                     ())
                                        {
                                            // Iterates a ToList copy and matches on Account and
                                            // Symbol only; BrokerID is not compared. break stops
                                            // at the first match, so at most one stored row is
                                            // zeroed here.
                                            while (enumerator.MoveNext())
                                            {
                                                var positionData = enumerator.Current;

                                                if (positionData.Account == adiposition.Account &&
                                                    positionData.Symbol == adiposition.Symbol)
                                                {
                                                    // Hides the row and clears its quantities.
                                                    // CalcMarketValue is called after Qty and both sums
                                                    // are set to zero, so it sees the cleared
                                                    // quantities.
                                                    positionData.IsShow = false;
                                                    positionData.Qty = 0;
                                                    positionData.SumLongQty = 0;
                                                    positionData.SumShortQty = 0;
                                                    positionData.CalcMarketValue();
                                                    positionData.TQty = 0;
                                                    positionData.YQty = 0;
                                                    break;
                                                }
                                            }
                                        }

                                        // Skips the rest of this row. Since the symbol was not
                                        // added to list, the zeroed row is also removed by the
                                        // sweep below when its BrokerID + "-" + Account equals
                                        // AccMask.
                                        continue;
                                    }
                                    else
                                    {
                                        // Recording the symbol here is what marks the position as
                                        // still held for the sweep after the loop.
                                        list.Add(adiposition.Symbol);
                                        // Combination and self-close figures arrive as named
                                        // string items rather than typed properties. They are
                                        // parsed into num2 to num5 and are also written unparsed
                                        // into the trace entry below.
                                        var itemData = adiposition.GetItemData("CombLongPosition");
                                        var itemData2 = adiposition.GetItemData("CombShortPosition");
                                        global::System.Int32.TryParse(itemData, out num2);
                                        global::System.Int32.TryParse(itemData2, out num3);
                                        var itemData3 = adiposition.GetItemData("LongSelfCloseVolume");
                                        var itemData4 = adiposition.GetItemData("ShortSelfCloseVolume");
                                        global::System.Int32.TryParse(itemData3, out num4);
                                        global::System.Int32.TryParse(itemData4, out num5);
                                        // Writes one trace entry with the reply fields as
                                        // returned, before any marker conversion or scaling, so
                                        // the log shows the raw API values.
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                                      new string[]
                                                                      {
                                                                          string
                                                                              .Format(
                                                                                      "Query Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14},OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18},CombLongPosiiton={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25},SpreadType={26},OptCombCode={27}",
                                                                                      new object[]
                                                                                      {
                                                                                          adiposition.Account,
                                                                                          adiposition.Symbol,
                                                                                          adiposition
                                                                                              .Quantity,
                                                                                          adiposition
                                                                                              .SumLongQty,
                                                                                          adiposition
                                                                                              .SumShortQty,
                                                                                          adiposition
                                                                                              .TodayLongQty,
                                                                                          adiposition
                                                                                              .TodayShortQty,
                                                                                          adiposition.YdLongQty,
                                                                                          adiposition.YdShortQty,
                                                                                          adiposition
                                                                                              .LongFrozen,
                                                                                          adiposition
                                                                                              .ShortFrozen,
                                                                                          adiposition.Side,
                                                                                          adiposition.AvgPrice,
                                                                                          adiposition
                                                                                              .UsedMargin,
                                                                                          adiposition.OpenPrice,
                                                                                          adiposition.OpenCost,
                                                                                          adiposition
                                                                                              .CombPosition,
                                                                                          adiposition
                                                                                              .LongAvailable,
                                                                                          adiposition
                                                                                              .ShortAvailable,
                                                                                          itemData, itemData2,
                                                                                          adiposition
                                                                                              .LongAvgPrice,
                                                                                          adiposition
                                                                                              .ShortAvgPrice,
                                                                                          adiposition
                                                                                              .Lock_ExecFrozen,
                                                                                          itemData3,
                                                                                          itemData4,
                                                                                          adiposition
                                                                                              .GetItemData("SpreadType"),
                                                                                          adiposition
                                                                                              .GetItemData("OptCombCode")
                                                                                      })
                                                                      });
                                        // Appends this row's display name and its long, short and
                                        // net quantities to the summary string that is logged
                                        // after the loop.
                                        text3 = text3 + "|" + QuasaVan.Util.GetProductShowName2(adiposition.Symbol) + "," +
                                                adiposition.SumLongQty.ToString() + "," +
                                                adiposition.SumShortQty.ToString() + "," +
                                                adiposition.Quantity.ToString();
                                    }

                                    // From here the code runs only for rows that took the nonzero
                                    // branch above, because the zero-quantity case has already
                                    // left through continue.
                                    var setPRIADJ =
                                        QuasaVan.Util.GetInstrumentInfo(adiposition.Symbol).SetPRIADJ;
                                    // The display name starts empty, so the check below always
                                    // sets it from GetProductShowName for the symbol.
                                    var text4 = "";

                                    if (text4 == "")
                                    {
                                        text4 = QuasaVan.Util.GetProductShowName(adiposition.Symbol);
                                    }

                                    var text5 = "";

                                    try
                                    {
                                        // TransactTime holds hours, minutes and seconds as decimal
                                        // digits HHMMSS. For example 93015 gives 93015 / 10000 %
                                        // 100 = 9, 93015 / 100 % 100 = 30 and 93015 % 100 = 15,
                                        // formatted as "09:30:15". A failure leaves the time
                                        // empty.
                                        text5 =
                                            global::System.String.Format("{0:00}:{1:00}:{2:00}",
                                                                          adiposition.TransactTime / 10000 % 100,
                                                                          adiposition.TransactTime / 100 % 100,
                                                                          adiposition.TransactTime % 100);
                                    }
                                    catch (global::System.Exception ex)
                                    {
                                        text5 = "";
                                    }

                                    // The expiration date comes from the instrument lookup by
                                    // symbol, not from the reply.
                                    var expirationDate =
                                        QuasaVan.Util.GetExpirationDate(adiposition.Symbol);
                                    var itemData6 = adiposition.GetItemData("SpreadType");

                                    // An empty SpreadType is stored as "0", so the row always
                                    // carries a non-empty spread type.
                                    if (itemData6 == "")
                                    {
                                        itemData6 = "0";
                                    }

                                    var num6 = 0m;
                                    var num7 = 0m;
                                    // Both values are long.MinValue as a decimal, the same "no
                                    // value" marker the scaled money fields below use when the
                                    // reply has no value.
                                    num6 = -9223372036854775808m;
                                    num7 = -9223372036854775808m;
                                    var itemData7 = adiposition.GetItemData("OptCombID");
                                    var itemData8 = adiposition.GetItemData("OptCombCode");

                                    // When OptCombCode is empty, the GroupCode item is used in its
                                    // place.
                                    if (itemData8 == "")
                                    {
                                        itemData8 = adiposition.GetItemData("GroupCode");
                                    }

                                    // OptCombEnableAmount becomes num8, or 0 if it is missing or
                                    // not an integer.
                                    var itemData9 = adiposition.GetItemData("OptCombEnableAmount");
                                    var num8 = 0;
                                    global::System.Int32.TryParse(itemData9, out num8);
                                    var itemData10 = adiposition.GetItemData("HedgeFlag");
                                    var itemData11 = adiposition.GetItemData("HedgeFlag2");
                                    // Logs the option-combination and hedge items. OptCombCode is
                                    // read again here, so the log shows the reply value before the
                                    // GroupCode fallback.
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                                  new string[]
                                                                  {
                                                                      "Symbol=" + adiposition.Symbol + " OptCombID=" +
                                                                      adiposition.GetItemData("OptCombID") +
                                                                      " OptCombCode=" +
                                                                      adiposition.GetItemData("OptCombCode") +
                                                                      " OptCombEnableAmount=" +
                                                                      adiposition.GetItemData("OptCombEnableAmount") +
                                                                      " HedgeFlag=" + itemData10 + " HedgeFlag2=" +
                                                                      itemData11
                                                                  });
                                    // Builds the stored row. Long money fields equal to
                                    // long.MinValue stay the marker as a decimal; other values are
                                    // divided by 10^10, e.g. UsedMargin 12345000000000 becomes
                                    // 1234.5. Price fields at long.MinValue become an empty
                                    // string, otherwise ConvertToDisplay formats them for the
                                    // symbol. Int counts at int.MinValue become 0.
                                    // LongFrozenAmount, ShortFrozenAmount and OpenPrice are not
                                    // scaled and turn the marker into 0. Net today quantity is
                                    // long minus short, e.g. TodayLongQty 5 and TodayShortQty 2
                                    // give 3; yesterday's is derived the same way.
                                    var positionData2 = new PositionData(adiposition.Account, text4,
                                                                         adiposition.Side.ToString(),
                                                                         adiposition.Quantity,
                                                                         adiposition.TodayLongQty -
                                                                         adiposition.TodayShortQty,
                                                                         adiposition.YdLongQty - adiposition.YdShortQty,
                                                                         adiposition.SumLongQty,
                                                                         adiposition.SumShortQty, adiposition.AvgPrice,
                                                                         adiposition.LongAvgPrice,
                                                                         adiposition.ShortAvgPrice, num6, num7,
                                                                         adiposition.BrokerID,
                                                                         adiposition.Symbol, adiposition.SymbolA,
                                                                         adiposition.SymbolB,
                                                                         adiposition.CurrencyToSystem,
                                                                         adiposition.AccountName,
                                                                         (adiposition.UsedMargin ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.UsedMargin /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.FrozenMargin ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.FrozenMargin /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.Commission ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.Commission /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.StrikePrice ==
                                                                          -9223372036854775808L)
                                                                             ? ""
                                                                             : QuasaVan.Util.ConvertToDisplay(
                                                                                                              adiposition
                                                                                                                  .Symbol,
                                                                                                              adiposition
                                                                                                                  .StrikePrice),
                                                                         adiposition.CallPut,
                                                                         (adiposition.SettlementPrice ==
                                                                          -9223372036854775808L)
                                                                             ? ""
                                                                             : QuasaVan.Util.ConvertToDisplay(
                                                                                                              adiposition
                                                                                                                  .Symbol,
                                                                                                              adiposition
                                                                                                                  .SettlementPrice),
                                                                         (adiposition.PrevSettlementPrice ==
                                                                          -9223372036854775808L)
                                                                             ? ""
                                                                             : QuasaVan.Util.ConvertToDisplay(
                                                                                                              adiposition
                                                                                                                  .Symbol,
                                                                                                              adiposition
                                                                                                                  .PrevSettlementPrice),
                                                                         "", "", "", 0, true, 0,
                                                                         (adiposition.LongFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.LongFrozen,
                                                                         (adiposition.ShortFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.ShortFrozen,
                                                                         (decimal)((adiposition.LongFrozenAmount <=
                                                                                    -9223372036854775808L)
                                                                                       ? 0L
                                                                                       : adiposition.LongFrozenAmount),
                                                                         (decimal)((adiposition.ShortFrozenAmount <=
                                                                                    -9223372036854775808L)
                                                                                       ? 0L
                                                                                       : adiposition.ShortFrozenAmount),
                                                                         (adiposition.OpenVolume <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.OpenVolume,
                                                                         (adiposition.CloseVolume <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.CloseVolume,
                                                                         (adiposition.PositionCost ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.PositionCost /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.OpenCost ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.OpenCost /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.OpenAmount ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.OpenAmount /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.CloseAmount ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.CloseAmount /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.CloseProfitByDate ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition
                                                                                   .CloseProfitByDate /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.CloseProfitByTrade ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition
                                                                                   .CloseProfitByTrade /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.PreMargin ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.PreMargin /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.FrozenCash ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.FrozenCash /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.CashIn == -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition.CashIn /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.StrikeFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.StrikeFrozen,
                                                                         (adiposition.StrikeFrozenAmount ==
                                                                          -9223372036854775808L)
                                                                             ? (-9223372036854775808m)
                                                                             : ((decimal)adiposition
                                                                                   .StrikeFrozenAmount /
                                                                                (decimal)10000000000L),
                                                                         (adiposition.AbandonFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.AbandonFrozen,
                                                                         (num2 <= -2147483648) ? 0 : num2,
                                                                         (num3 <= -2147483648) ? 0 : num3,
                                                                         (adiposition.CombLongFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.CombLongFrozen,
                                                                         (adiposition.CombShortFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.CombShortFrozen,
                                                                         (adiposition.Covered <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.Covered,
                                                                         (adiposition.TodayLongQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.TodayLongQty,
                                                                         (adiposition.TodayShortQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.TodayShortQty,
                                                                         (adiposition.YdLongQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.YdLongQty,
                                                                         (adiposition.YdShortQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.YdShortQty,
                                                                         (adiposition.WorkingLong <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.WorkingLong,
                                                                         (adiposition.WorkingShort <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.WorkingShort, text5,
                                                                         (adiposition.Lock_ExecFrozen <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.Lock_ExecFrozen,
                                                                         (adiposition.LongAvailable <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.LongAvailable,
                                                                         (adiposition.ShortAvailable <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.ShortAvailable,
                                                                         (adiposition.TdBuyQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.TdBuyQty,
                                                                         (adiposition.TdSellQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.TdSellQty,
                                                                         (adiposition.TdTotalQty <= -2147483648)
                                                                             ? 0
                                                                             : adiposition.TdTotalQty,
                                                                         (adiposition.OpenPrice ==
                                                                          -9223372036854775808L)
                                                                             ? 0L
                                                                             : adiposition.OpenPrice,
                                                                         adiposition.Exchange, expirationDate,
                                                                         itemData6,
                                                                         (num4 <= -2147483648) ? 0 : num4,
                                                                         (num5 <= -2147483648) ? 0 : num5, setPRIADJ,
                                                                         itemData7, itemData8,
                                                                         (num8 <= -2147483648) ? 0 : num8,
                                                                         itemData10, itemData11);

                                    // The row's dataobj refers to the row itself.
                                    positionData2.dataobj = positionData2;

                                    // For symbols starting with "TC.F." or "TC.S.", Delta is the
                                    // number 1 formatted with Common.frac_Delta decimals; e.g.
                                    // frac_Delta 2 builds the format "{0:F2}" and gives "1.00".
                                    if (positionData2.Symbol.StartsWith("TC.F.") ||
                                        positionData2.Symbol.StartsWith("TC.S."))
                                    {
                                        positionData2.Delta = global::System.String.Format(
                                                                                           "{0:F" +
                                                                                           Common.frac_Delta.ToString() +
                                                                                           "}", 1);
                                    }

                                    var value = 0m;
                                    // value is UsedMargin with the marker replaced by 0. The
                                    // dictionary write below happens only when UsedMargin is not
                                    // the marker.
                                    value = (positionData2.UsedMargin == (decimal)(-9223372036854775808L))
                                                ? 0m
                                                : positionData2.UsedMargin;

                                    // The shared per-row figures in Common are keyed by Account
                                    // and Symbol joined with no separator. Each money field is
                                    // written only when it is not the long.MinValue marker, so an
                                    // existing entry keeps its earlier value when the reply lacks
                                    // that field.
                                    if (positionData2.UsedMargin != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_UsedMargin[positionData2.Account + positionData2.Symbol] =
                                            value;
                                    }

                                    if (positionData2.FrozenMargin != (decimal)(-9223372036854775808L))
                                    {
                                        // The value written here is FrozenMargin itself, and only
                                        // when FrozenMargin is real.
                                        Common.m_dict_FrozenMargin[positionData2.Account + positionData2.Symbol] =
                                            positionData2.FrozenMargin;
                                    }

                                    // Commission follows the same rule: a marker value leaves the
                                    // existing dictionary entry as it was.
                                    if (positionData2.Commission != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_Commission[positionData2.Account + positionData2.Symbol] =
                                            positionData2.Commission;
                                    }

                                    // Open and close amounts are written to separate dictionaries,
                                    // each only when the reply supplied a value.
                                    if (positionData2.OpenAmount != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_OpenAmount[positionData2.Account + positionData2.Symbol] =
                                            positionData2.OpenAmount;
                                    }

                                    if (positionData2.CloseAmount != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_CloseAmount[positionData2.Account + positionData2.Symbol] =
                                            positionData2.CloseAmount;
                                    }

                                    // Profit by date and profit by trade also go to separate
                                    // dictionaries, each skipped when the reply has the marker.
                                    if (positionData2.CloseProfitByDate != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_CloseProfitByDate[
                                                                               positionData2.Account +
                                                                               positionData2.Symbol] = positionData2.CloseProfitByDate;
                                    }

                                    if (positionData2.CloseProfitByTrade != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_CloseProfitByTrade[
                                                                                positionData2.Account +
                                                                                positionData2.Symbol] = positionData2.CloseProfitByTrade;
                                    }

                                    // Pre-margin, frozen cash and cash-in follow the same marker
                                    // check before their dictionary writes.
                                    if (positionData2.PreMargin != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_PreMargin[positionData2.Account + positionData2.Symbol] =
                                            positionData2.PreMargin;
                                    }

                                    if (positionData2.FrozenCash != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_FrozenCash[positionData2.Account + positionData2.Symbol] =
                                            positionData2.FrozenCash;
                                    }

                                    if (positionData2.CashIn != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_CashIn[positionData2.Account + positionData2.Symbol] =
                                            positionData2.CashIn;
                                    }

                                    // StrikeFrozen is written with no marker check; the value
                                    // handed to the constructor for it had already been turned
                                    // from int.MinValue into 0.
                                    Common
                                    .m_dict_StrikeFrozen[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.StrikeFrozen;

                                    // StrikeFrozenAmount is a scaled money field, so unlike
                                    // StrikeFrozen it is written only when it is not the marker.
                                    if (positionData2.StrikeFrozenAmount != (decimal)(-9223372036854775808L))
                                    {
                                        Common.m_dict_StrikeFrozenAmount[
                                                                                positionData2.Account +
                                                                                positionData2.Symbol] = positionData2.StrikeFrozenAmount;
                                    }

                                    // The abandon-frozen count and the four combination counts are
                                    // written unconditionally, like StrikeFrozen, converted from
                                    // int to decimal for the shared dictionaries.
                                    Common
                                    .m_dict_AbandonFrozen[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.AbandonFrozen;
                                    Common
                                    .m_dict_CombLongPosition[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.CombLongPosition;
                                    Common
                                    .m_dict_CombShortPosition[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.CombShortPosition;
                                    Common
                                    .m_dict_CombLongFrozen[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.CombLongFrozen;
                                    Common
                                    .m_dict_CombShortFrozen[positionData2.Account + positionData2.Symbol] =
                                        (decimal)positionData2.CombShortFrozen;
                                    // Hands the finished row to the owner's SendMessageToUC4 with
                                    // false. This is the only place a newly read row leaves the
                                    // method.
                                    this.owner.SendMessageToUC4(positionData2, false);
                                }
                            }
                        }
                        catch (global::System.Exception ex2)
                        {
                            // Logs message and stack trace for the failing row only; later indexes
                            // are still read.
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this.owner,
                                                          new string[] { ex2.Message + "\r\n" + ex2.StackTrace });
                        }
                    }

                    // The summary is logged only when it differs from the last one logged for this
                    // AccMask, so identical repeated replies add no trace entry. The new text is
                    // then stored as the last one.
                    if (!this.owner.dict_q_position_log_string.ContainsKey(this.AccMask) ||
                        this.owner.dict_q_position_log_string[this.AccMask] != text3)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                      new string[]
                                                      {
                                                          6.ToString() + "strLog=" + text3
                                                      });
                        this.owner.dict_q_position_log_string[this.AccMask] = text3;
                    }

                    // Sweep: each stored row whose BrokerID + "-" + Account equals AccMask and
                    // whose symbol is not in list is zeroed, hidden and removed. The loop runs
                    // over a ToList copy because Common.list_all_position2 is modified inside it.
                    using (var enumerator2 = System.Linq.Enumerable.ToList(Common.list_all_position2).GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            var positionData3 = enumerator2.Current;

                            if (positionData3.BrokerID + "-" + positionData3.Account == this.AccMask &&
                                !list.Contains(positionData3.Symbol))
                            {
                                positionData3.IsShow = false;
                                positionData3.Qty = 0;
                                positionData3.SumLongQty = 0;
                                positionData3.SumShortQty = 0;
                                positionData3.CalcMarketValue();
                                positionData3.TQty = 0;
                                positionData3.YQty = 0;
                                // Removal from the shared list happens at once. Removal from
                                // Common.positionDatas is queued on the owner's Dispatcher with
                                // BeginInvoke, so it runs later on that dispatcher's thread.
                                // positionData3 is declared inside the loop body, so each queued
                                // lambda removes its own row.
                                Common.list_all_position2.Remove(positionData3);
                                this.owner.Dispatcher.BeginInvoke(new System.Action(() => Common.positionDatas.Remove(positionData3)));
                            }
                        }
                    }

                    // After reading and sweeping, the UI is told to update positions and then to
                    // refresh position data with a null argument.
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, "",
                                                 "OrderManager_UpdatePosition");
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                 "OrderManager_RefreshPositionData2");

                    using (
                        var enumerator3 =
                            Common.dict_groupID_showAcc.Keys.GetEnumerator())
                    {
                        while (enumerator3.MoveNext())
                        {
                            var text6 = enumerator3.Current;

                            // The refresh is then sent again once for each non-empty key of
                            // Common.dict_groupID_showAcc; empty keys get no separate message.
                            if (text6 != "")
                            {
                                I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, text6,
                                                             "OrderManager_RefreshPositionData2");
                            }
                        }
                    }
                }
                catch (global::System.Exception ex)
                {
                    // Logs a failure outside the per-row catch. Execution then continues with the
                    // loading-list bookkeeping below.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception,
                                                  this.owner,
                                                  new string[] { ex.Message + "\r\n" + ex.StackTrace });
                }

                // Loading bookkeeping, run whether or not the try above failed.
                // list_showLoading_position is static and shared by all replies and holds each
                // account still awaited. A non-negative count removes this account, and the
                // completion message goes out only when no account remains; e.g. with two accounts
                // pending, only the second reply sends OrderManager_PositionReloadOK.
                if (this.itemCount >= 0)
                {
                    if (ToggleButtons.list_showLoading_position.Contains(this.AccMask))
                    {
                        ToggleButtons.list_showLoading_position.Remove(this.AccMask);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                      new string[]
                                                      {
                                                          "list_showLoading_position remove acc=" + this.AccMask
                                                      });
                    }

                    if (ToggleButtons.list_showLoading_position.Count == 0)
                    {
                        I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                     "OrderManager_PositionReloadOK");
                        return;
                    }
                }
                else if (this.itemCount == -200 &&
                         ToggleButtons.list_showLoading_position.Contains(this.AccMask))
                {
                    // A count of -200 marks a failed query. The account leaves the loading list
                    // and the query-failure window is requested with argument 5, without the
                    // reload-complete check.
                    ToggleButtons.list_showLoading_position.Remove(this.AccMask);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                  new string[]
                                                  {
                                                      "list_showLoading_position remove acc=" + this.AccMask
                                                  });
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, 5,
                                                 "OrderManager_ShowQueryPositionFailMsgWindow");
                }
            }

            /// <summary>
            /// Rebuilds the closed-position rows of one account. It deletes the view and removes
            /// every stored closed row of the account, then adds two rows per reply entry. Last, it
            /// builds the summary, refreshes and recreates the view, and settles the loading state.
            /// </summary>
            internal void ReadClosedPositions()
            {
                // Everything, including the loading-list bookkeeping, sits inside this one try. An
                // exception outside the per-row catch therefore also skips removing the account
                // from list_showLoading_closedPosition.
                try
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                  new string[]
                                                  {
                                                      ".............ACCOUNT_DATA_TYPE_FUTURE_CLOSED itemCount=" +
                                                      this.itemCount.ToString() + " AccMash=" + this.AccMask
                                                  });

                    // An empty AccMask returns right after the trace entry, before any view, list
                    // or loading-list change.
                    if (this.AccMask == "")
                    {
                        return;
                    }

                    // The view is deleted at Normal priority here and recreated at ContextIdle
                    // priority at the end, after the rows have been replaced.
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                 System.Windows.Threading.DispatcherPriority.Normal,
                                                 "OrderManager_ClosedPositionData_DeleteView");

                    // Removes every closed row of this account, matched as BrokerID + "-" +
                    // Account. The ToList copy lets the loop remove from
                    // Common.closedPositionDatas while iterating.
                    using (
                        var enumerator =
                            System.Linq.Enumerable.ToList<ClosedPositionData>(Common.closedPositionDatas)
                            .GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var closedPositionData = enumerator.Current;

                            if (closedPositionData.BrokerID + "-" + closedPositionData.Account == this.AccMask)
                            {
                                Common.closedPositionDatas.Remove(closedPositionData);
                            }
                        }
                    }

                    // Each index yields two rows, so a reply with n entries adds 2n rows. A zero
                    // or negative count adds none and leaves the account with no closed rows.
                    for (var i = 0; i < this.itemCount; i++)
                    {
                        try
                        {
                            // AccMask was already checked to be non-empty above, so the else
                            // branch is the one that runs.
                            if (this.AccMask == "")
                            {
                            }
                            else
                            {
                                var adifutureClosedPosition = new TCTradeWrapperAPILib.ADIFutureClosedPosition();
                                // The return code is not checked here, unlike ReadPositions. The fields are
                                // read whatever the call returned.
                                var num = ToggleButtons.TradeAPI.GetAccountData(this.dataType, i, this.AccMask,
                                                                                adifutureClosedPosition);
                                var account = adifutureClosedPosition.Account;
                                var accountName = adifutureClosedPosition.AccountName;
                                var brokerID = adifutureClosedPosition.BrokerID;
                                var brokerName = adifutureClosedPosition.BrokerName;
                                // Money fields use the same convention as open positions:
                                // long.MinValue stays the marker, and any other value is divided
                                // by 10^10; e.g. a Fee of 25000000000 becomes 2.5.
                                var closeProfitByDate =
                                    (adifutureClosedPosition.CloseProfitByDate ==
                                     long.MinValue)
                                        ? (-9223372036854775808m)
                                        : ((decimal)adifutureClosedPosition.CloseProfitByDate / (decimal)10000000000L);
                                var closeProfitByTrade =
                                    (adifutureClosedPosition.CloseProfitByTrade ==
                                     long.MinValue)
                                        ? (-9223372036854775808m)
                                        : ((decimal)adifutureClosedPosition.CloseProfitByTrade / (decimal)10000000000L);
                                var num2 = (adifutureClosedPosition.Fee == long.MinValue)
                                               ? (-9223372036854775808m)
                                               : ((decimal)adifutureClosedPosition.Fee / (decimal)10000000000L);
                                var orderID = adifutureClosedPosition.OrderID;
                                var orgOrderID = adifutureClosedPosition.OrgOrderID;
                                var side = adifutureClosedPosition.Side;
                                var symbol = adifutureClosedPosition.Symbol;
                                var num3 = (adifutureClosedPosition.Tax == long.MinValue)
                                               ? (-9223372036854775808m)
                                               : ((decimal)adifutureClosedPosition.Tax / (decimal)10000000000L);
                                var text = adifutureClosedPosition.TradingDay.ToString();
                                // SetPRIADJ comes from the instrument lookup by symbol and is
                                // copied to both rows of the entry.
                                var setPRIADJ = QuasaVan.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                                var exchange = adifutureClosedPosition.Exchange;
                                var text2 = adifutureClosedPosition.CloseQuantity.ToString("N");
                                var closeQuantity = adifutureClosedPosition.CloseQuantity;
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this.owner,
                                                              new string[]
                                                              {
                                                                  "ACCOUNT_DATA_TYPE_FUTURE_CLOSED Account=" +
                                                                  account + " BrokerID=" + brokerID +
                                                                  " Symbol=" + symbol + " OpenPrice=" +
                                                                  adifutureClosedPosition.OpenPrice +
                                                                  " ClosePrice=" +
                                                                  adifutureClosedPosition.ClosePrice
                                                              });
                                // OpenDate is a number in yyyyMMdd digit order. A positive value
                                // with at least eight digits is reshaped into "yyyy/MM/dd"; e.g.
                                // digits 12345678 give "1234/56/78". Zero or negative dates become
                                // empty, and shorter values stay as plain digits.
                                var text3 = adifutureClosedPosition.OpenDate.ToString();

                                if (adifutureClosedPosition.OpenDate > 0)
                                {
                                    try
                                    {
                                        if (text3.Length >= 8)
                                        {
                                            text3 = text3.Substring(0, 4) + "/" + text3.Substring(4, 2) + "/" +
                                                    text3.Substring(6, 2);
                                        }
                                    }
                                    catch (global::System.Exception ex)
                                    {
                                        text3 = "";
                                    }
                                }
                                else
                                {
                                    text3 = "";
                                }

                                // TradingDay is reshaped the same way when it has at least eight
                                // characters, with no sign check; the result becomes the closing
                                // row's TransactDate.
                                if (text.Length >= 8)
                                {
                                    text = text.Substring(0, 4) + "/" + text.Substring(4, 2) + "/" +
                                           text.Substring(6, 2);
                                }

                                var text4 = adifutureClosedPosition.TransactDate.ToString();
                                var text5 = "";

                                try
                                {
                                    if (text4.Length >= 8)
                                    {
                                        text4 = text4.Substring(0, 4) + "/" + text4.Substring(4, 2) + "/" +
                                                text4.Substring(6, 2);
                                    }

                                    text5 = global::System.String.Format("{0:00}:{1:00}:{2:00}",
                                                                         adifutureClosedPosition.TransactTime / 10000 %
                                                                         100,
                                                                         adifutureClosedPosition.TransactTime / 100 %
                                                                         100,
                                                                         adifutureClosedPosition.TransactTime % 100);
                                }
                                catch (global::System.Exception ex2)
                                {
                                    text5 = "";
                                }

                                // Current local time to the millisecond. Both rows from this entry
                                // share it as their Index prefix, with " 0" for the opening row
                                // and " 1" for the closing row.
                                var text6 = global::System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
                                // Closing row: it carries ClosePrice, both profits, fee, tax, the
                                // entry's Side and the trading day. OpenPrice holds the
                                // long.MinValue marker.
                                var closedPositionData2 = new ClosedPositionData();
                                closedPositionData2.Account = account;
                                closedPositionData2.AccountName = accountName;
                                closedPositionData2.BrokerID = brokerID;
                                closedPositionData2.BrokerName = brokerName;
                                closedPositionData2.ClosePrice = adifutureClosedPosition.ClosePrice;
                                closedPositionData2.CloseProfitByDate = closeProfitByDate;
                                closedPositionData2.CloseProfitByTrade = closeProfitByTrade;
                                closedPositionData2.CloseVolume = closeQuantity;
                                closedPositionData2.Fee = num2;
                                closedPositionData2.OpenPrice = -9223372036854775808L;
                                closedPositionData2.OrderID = orderID;
                                closedPositionData2.OrgOrderID = orgOrderID;
                                closedPositionData2.Side = side;
                                closedPositionData2.Symbol = symbol;
                                closedPositionData2.Tax = num3;
                                closedPositionData2.TransactDate = text;
                                closedPositionData2.Index = text6 + " 1";
                                closedPositionData2.SetPRIADJ = setPRIADJ;
                                closedPositionData2.Exchange = exchange;

                                // Side 1 puts the close price in LongAvgPrice and side 2 in
                                // ShortAvgPrice; any other side sets neither.
                                if (side == 1)
                                {
                                    closedPositionData2.LongAvgPrice = adifutureClosedPosition.ClosePrice;
                                    }
                                else if (side == 2)
                                {
                                    closedPositionData2.ShortAvgPrice = adifutureClosedPosition.ClosePrice;
                                }

                                var num4 = 0;

                                // Color code from the raw long value before scaling: 0 for zero, 1
                                // for positive, 2 for negative. The long.MinValue marker is
                                // negative, so a missing profit also gets 2.
                                if (adifutureClosedPosition.CloseProfitByDate == 0L)
                                {
                                    num4 = 0;
                                    }
                                else if (adifutureClosedPosition.CloseProfitByDate > 0L)
                                {
                                    num4 = 1;
                                    }
                                else if (adifutureClosedPosition.CloseProfitByDate < 0L)
                                {
                                    num4 = 2;
                                }

                                closedPositionData2.ColorCloseProfitByDate = num4;
                                var num5 = 0;

                                // Profit by trade is coded the same way from its raw value.
                                if (adifutureClosedPosition.CloseProfitByTrade == 0L)
                                {
                                    num5 = 0;
                                    }
                                else if (adifutureClosedPosition.CloseProfitByTrade > 0L)
                                {
                                    num5 = 1;
                                    }
                                else if (adifutureClosedPosition.CloseProfitByTrade < 0L)
                                {
                                    num5 = 2;
                                }

                                closedPositionData2.ColorCloseProfitByTrade = num5;

                                // Opening row: it carries OpenPrice and the formatted open date,
                                // with ClosePrice, profits, fee and tax set to the marker. Its
                                // Side is the opposite of the entry's: 1 becomes 2, and any other
                                // value becomes 1.
                                var closedPositionData3 = new ClosedPositionData();
                                closedPositionData3.Account = account;
                                closedPositionData3.AccountName = accountName;
                                closedPositionData3.BrokerID = brokerID;
                                closedPositionData3.BrokerName = brokerName;
                                closedPositionData3.ClosePrice = -9223372036854775808L;
                                closedPositionData3.CloseProfitByDate = -9223372036854775808m;
                                closedPositionData3.CloseProfitByTrade = -9223372036854775808m;
                                closedPositionData3.CloseVolume = closeQuantity;
                                closedPositionData3.Fee = -9223372036854775808m;
                                closedPositionData3.OpenPrice = adifutureClosedPosition.OpenPrice;
                                closedPositionData3.OrderID = orderID;
                                closedPositionData3.OrgOrderID = orgOrderID;
                                closedPositionData3.Side = ((side == 1) ? 2 : 1);
                                closedPositionData3.Symbol = symbol;
                                closedPositionData3.Tax = -9223372036854775808m;
                                closedPositionData3.TransactDate = text3;
                                closedPositionData3.Index = text6 + " 0";
                                closedPositionData3.SetPRIADJ = setPRIADJ;
                                closedPositionData3.Exchange = exchange;

                                // The average-price field is chosen from the flipped side, so an
                                // entry with side 1 puts OpenPrice in ShortAvgPrice.
                                if (closedPositionData3.Side == 1)
                                {
                                    closedPositionData3.LongAvgPrice = adifutureClosedPosition.OpenPrice;
                                    }
                                else if (closedPositionData3.Side == 2)
                                {
                                    closedPositionData3.ShortAvgPrice = adifutureClosedPosition.OpenPrice;
                                }

                                // The opening row is added before the closing row, so each pair
                                // stays in that order in Common.closedPositionDatas.
                                Common.closedPositionDatas.Add(closedPositionData3);
                                Common.closedPositionDatas.Add(closedPositionData2);
                            }
                        }
                        catch (global::System.Exception ex3)
                        {
                            // Logs the failing entry only; later indexes are still read, and a
                            // failure after the opening row was added leaves that row without its
                            // closing row only if the throw comes between the two Add calls.
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception,
                                                          this.owner,
                                                          new string[] { ex3.Message + "\r\n" + ex3.StackTrace });
                        }
                    }

                    // The summary is built only after all rows for the account are in place; then
                    // the data refresh and the ContextIdle view rebuild are requested.
                    this.owner.CreateClosedPositionSummary(this.AccMask);
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                 "OrderManager_RefreshClosedPositionData");
                    I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                 System.Windows.Threading.DispatcherPriority.ContextIdle,
                                                 "OrderManager_ClosedPositionData_CreateView");

                    // Same bookkeeping as for open positions, on the separate static
                    // list_showLoading_closedPosition. A non-negative count removes the account,
                    // and the reply that empties the list sends
                    // OrderManager_ClosedPositionReloadOK.
                    if (this.itemCount >= 0)
                    {
                        if (ToggleButtons.list_showLoading_closedPosition.Contains(this.AccMask))
                        {
                            ToggleButtons.list_showLoading_closedPosition.Remove(this.AccMask);
                        }

                        if (ToggleButtons.list_showLoading_closedPosition.Count == 0)
                        {
                            I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, null,
                                                         "OrderManager_ClosedPositionReloadOK");
                        }
                    }
                    else if (this.itemCount == -200)
                    {
                        // A count of -200 removes the account and requests the query-failure
                        // window with argument 12, but only if the account was still awaited.
                        if (ToggleButtons.list_showLoading_closedPosition.Contains(this.AccMask))
                        {
                            ToggleButtons.list_showLoading_closedPosition.Remove(this.AccMask);
                            I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, 12,
                                                         "OrderManager_ShowQueryClosedPositionFailMsgWindow");
                        }
                    }
                    else if (this.itemCount == -300 &&
                             ToggleButtons.list_showLoading_closedPosition.Contains(this.AccMask))
                    {
                        // A count of -300 requests the not-supported window, passing "13,"
                        // followed by AccMask as one string, again only if the account was still
                        // awaited.
                        ToggleButtons.list_showLoading_closedPosition.Remove(this.AccMask);
                        I4Framework.Func.SendMessage(this.owner, I4Framework.Define.MessageType.UI, 13 + "," +
                                                     this.AccMask,
                                                     "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow");
                    }
                }
                catch (global::System.Exception ex)
                {
                    // Logs an exception from anywhere outside the per-row catch. The loading-list
                    // handling above is skipped when the exception came before it.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception,
                                                  this.owner,
                                                  new string[] { ex.Message + "\r\n" + ex.StackTrace });
                }
            }
        }
    }
}
