/*
 * Turns quote callbacks for the single symbol in strSymbol into the ladder's state. Daily-bar data
 * is scanned for the high and low of the latest day before today, after which DoUnSub1DK is called
 * and alerts are rebuilt once. Tick data for stocks, futures and options runs one sequence: pick
 * the last price and volume, rebuild the ten-level book, track session prices, add the tick's
 * traded quantity to per-price totals by side, format the limit strings, then refresh rows, depth,
 * colors and alerts. All results live in fields shared across the partial class.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using QuasaVan;
using TCQuoteWrapperAPILib;

namespace FastOrderBox
{
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// Entry point for every quote the API delivers. DataType selects daily-bar or tick
        /// handling and SymbolType selects the quote class to cast to; a cast that does not match
        /// the object throws and is logged by the outer catch. Any other DataType value passes
        /// through both branches with no effect.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                // Daily bars are scanned to keep the high and low of the most recent day before
                // today. Bars dated today are skipped, so an intraday bar never becomes the
                // prior-day value.
                if (DataType == (int)DATA_TYPE.DATA_TYPE_1DK)
                {
                    // Logged on every daily delivery, before the scan, whether or not the scan
                    // yields prior-day prices.
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DATA_TYPE_1DK] ");
                    TCQuoteWrapperAPILib.TechanicalAnalysis TAPassOne = (TCQuoteWrapperAPILib.TechanicalAnalysis)QuoteData;
                    // A single item object serves every index: GetItem(index, item) fills it
                    // before its fields are read, so each pass sees only the bar at that index.
                    TCQuoteWrapperAPILib.TechanicalAnalysisItem item = new TCQuoteWrapperAPILib.TechanicalAnalysisItem();
                    // With ItemCount 0 the loop does nothing, and yHighPrice, yLowPrice and
                    // yesterdayDate keep whatever values they held before this call.
                    for (int index = 0; index < TAPassOne.ItemCount; index++)
                    {
                        TAPassOne.GetItem(index, item);
                        // Today is truncated to midnight, so the comparison with the parsed bar
                        // date, which also has no time part, is an exact day match.
                        DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        // Dates are expected as yyyyMMdd digits. Shorter values are ignored, and
                        // values that fail to parse are only logged, without aborting the loop.
                        if (item.Date.ToString().Length >= 8)
                        {
                            // The try covers only parsing and the date comparison, so one bad date
                            // skips that bar alone and the remaining bars are still scanned.
                            try
                            {
                                string date = item.Date.ToString();
                                // Digits are read by position: the first four as year, the next
                                // two as month and the next two as day, and any characters past
                                // the eighth are ignored. A month of 13 or a non-digit character
                                // makes int.Parse or the DateTime constructor throw into the catch
                                // below.
                                DateTime itemDate = new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), int.Parse(date.Substring(6, 2)));
                                if (itemDate != now)
                                {
                                    // Bars can come in any order. Only a bar later than the stored
                                    // date replaces the prior-day high and low, so an older bar
                                    // arriving later has no effect.
                                    if (itemDate > yesterdayDate)
                                    {
                                        yesterdayDate = itemDate;
                                        // yHighPrice and yLowPrice keep the bar's raw long price
                                        // units, the same units as the tick prices handled further
                                        // down.
                                        yHighPrice = item.High;
                                        yLowPrice = item.Low;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only the raw date value is logged, not the exception itself, and
                                // the loop goes on with the next bar.
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "date = " + item.Date.ToString());
                            }
                        }
                    }
                    // long.MinValue marks "no value". The daily subscription is dropped only once
                    // both prior-day prices are set, so an empty or today-only result keeps it
                    // open.
                    if (yHighPrice != long.MinValue && yLowPrice != long.MinValue)
                    {
                        // The symbol passed is the one carried by the daily data object, not
                        // strSymbol.
                        DoUnSub1DK(TAPassOne.Symbol);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[quote]DoUnSub1DK");
                        // Alerts are rebuilt once when the prior-day prices first become known.
                        // Later 1DK data does not trigger this again.
                        if (isFirst1DK)
                        {
                            isFirst1DK = false;
                            // isFirst1DK is cleared before UpdateAlert runs, so if UpdateAlert
                            // throws, the flag stays off and the outer catch logs the error; the
                            // rebuild is not retried by later daily data.
                            UpdateAlert();
                        }
                    }
                }
                else if (DataType == (int)DATA_TYPE.DATA_TYPE_1)
                {
                    // Each case casts to its own quote class and drops quotes for other symbols
                    // before changing any field. A SymbolType with no matching case leaves every
                    // field untouched.
                    switch (SymbolType)
                    {
                        case (int)SYMBOL_TYPE.STOCK:
                            {
                                TCQuoteWrapperAPILib.QuoteDataStock quote = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                // Quotes for other symbols share this callback and are dropped
                                // before any state is touched.
                                if (quote.Symbol != strSymbol)
                                {
                                    return;
                                }
                                // tradingPrice, tradeVolume and tradingQuantity are fields, so the
                                // values chosen here stay set after this call returns and are read
                                // by the methods called at the end of the case.
                                tradingPrice = quote.TradingPrice;
                                // Resetting simPrice on each tick keeps a simulated price from an
                                // earlier quote from matching the volume test below.
                                simPrice = 0;
                                // Fallback order for the last price: the real trade, then the
                                // simulated price, then yesterday's close, each used only when the
                                // earlier one is long.MinValue.
                                if (tradingPrice == long.MinValue)
                                {
                                    simPrice = quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_PRICE);
                                    tradingPrice = simPrice;
                                }
                                if (tradingPrice == long.MinValue)
                                {
                                    tradingPrice = quote.YClosedPrice;
                                }
                                // The volume is read from the simulated index whenever the price
                                // came from the simulation. simPrice is reset to 0 first, so a
                                // real trade at price 0 would also take this branch.
                                if (tradingPrice == simPrice)
                                {
                                    tradeVolume = (int)quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_TRADE_VOLUME);
                                }
                                else
                                {
                                    tradeVolume = (int)quote.TradeVolume;
                                }
                                // tradingQuantity is taken from TradeQuantity in every case, even
                                // when the price came from the simulated or closing value.
                                tradingQuantity = quote.TradeQuantity;
                                // AskPrice and BidPrice keep all ten levels, including
                                // long.MinValue gaps. The volume dictionaries below hold only the
                                // present levels.
                                AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                                // Index 0 is level one and index 9 the tenth level, following the
                                // quote's own level numbering for both sides.
                                BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };
                                // The depth dictionaries are rebuilt from scratch on every quote,
                                // so levels missing from this snapshot never linger. Equal prices
                                // at two levels keep the later level's volume.
                                AskPriceVolume.Clear();
                                BidPriceVolume.Clear();
                                AskPriceCount.Clear();
                                BidPriceCount.Clear();
                                // Example: Ask 101 with volume 5 and Ask1 102 with volume 8 give
                                // the map {101: 5, 102: 8}. A level whose price is long.MinValue
                                // adds no key, so any volume reported for it is dropped.
                                if (quote.Ask != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask] = quote.AskVolume;
                                }
                                if (quote.Ask1 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                                }
                                if (quote.Ask2 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                                }
                                if (quote.Ask3 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                                }
                                if (quote.Ask4 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                                }
                                if (quote.Ask5 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                                }
                                if (quote.Ask6 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                                }
                                if (quote.Ask7 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                                }
                                if (quote.Ask8 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                                }
                                if (quote.Ask9 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                                }
                                // Bid levels fill BidPriceVolume the same way, keyed by the raw
                                // long price rather than a display string.
                                if (quote.Bid != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid] = quote.BidVolume;
                                }
                                if (quote.Bid1 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                                }
                                if (quote.Bid2 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                                }
                                if (quote.Bid3 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                                }
                                if (quote.Bid4 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                                }
                                if (quote.Bid5 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                                }
                                if (quote.Bid6 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                                }
                                if (quote.Bid7 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                                }
                                if (quote.Bid8 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                                }
                                if (quote.Bid9 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                                }
                                // The depth bar scale needs both sides. With either side empty the
                                // scale is 0 rather than taking Max of an empty list, which would
                                // throw.
                                if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
                                {
                                    // The scale is the largest single level volume on either side
                                    // times max_multiplier, truncated to int.
                                    m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
                                }
                                else
                                {
                                    // A scale of zero here means at least one side of this tick's
                                    // book had no price at all.
                                    m_MarketMax = 0;
                                }

                                // Set when any session price or the last trade side quantity
                                // changes. It decides whether alerts are recalculated at the end,
                                // so unchanged ticks skip that work.
                                bool bPricePriceChange = false;
                                // Each comparison runs against the value kept from the previous
                                // tick, so a tick whose session prices differ from the stored ones
                                // marks a change, while a repeat of the same four prices marks
                                // none.
                                if (highPrice != quote.HighPrice)
                                {
                                    highPrice = quote.HighPrice;
                                    bPricePriceChange = true;
                                }
                                if (lowPrice != quote.LowPrice)
                                {
                                    lowPrice = quote.LowPrice;
                                    bPricePriceChange = true;
                                }
                                if (openingPrice != quote.OpeningPrice)
                                {
                                    openingPrice = quote.OpeningPrice;
                                    bPricePriceChange = true;
                                }
                                if (yClosedPrice != quote.YClosedPrice)
                                {
                                    yClosedPrice = quote.YClosedPrice;
                                    bPricePriceChange = true;
                                }
                                // For stocks the best prices come straight from level one of the
                                // book, with no separate best-price field to try first.
                                bestAsk = quote.Ask;
                                bestBid = quote.Bid;
                                // The center line is the integer mean of the best ask and bid. If
                                // either side is long.MinValue the result is meaningless, because
                                // the value is not checked.
                                centerLinePrice = (bestAsk + bestBid) / 2;
                                // Both start at 0 on each tick. At most one becomes this tick's
                                // traded quantity, and further down it is replaced by the running
                                // total at the traded price.
                                int bid_volume = 0;
                                int ask_volume = 0;
                                // Trade sides are counted only when the cumulative volume grows,
                                // so a repeated snapshot with the same TradeVolume never adds its
                                // TradeQuantity twice. m_tradeVolume only moves upward here.
                                if (m_tradeVolume < quote.TradeVolume)
                                {
                                    // Example: with 100 stored, a quote with TradeVolume 105,
                                    // TradeQuantity 5 and the buy flag sets bid_volume to 5 and
                                    // stores 105; a following quote that still reports 105 skips
                                    // this block entirely.
                                    m_tradeVolume = quote.TradeVolume;
                                    // m_flagOfBuySell keeps the flag of the last counted trade;
                                    // quotes that bring no new trade leave it as it was.
                                    m_flagOfBuySell = quote.FlagOfBuySell;
                                    if (quote.FlagOfBuySell == (int)ORDER_BUYSELL_FLAG.BUY)
                                    {
                                        // The amount counted is this quote's TradeQuantity, not
                                        // the growth in cumulative volume, so a jump from 100 to
                                        // 110 with TradeQuantity 4 adds 4.
                                        bid_volume = quote.TradeQuantity;
                                    }
                                    else if (quote.FlagOfBuySell == (int)ORDER_BUYSELL_FLAG.SELL)
                                    {
                                        ask_volume = quote.TradeQuantity;
                                    }
                                    // Both side quantities are replaced on every counted trade.
                                    // After a buy of 5 followed by a sell of 3, m_bidQuantity goes
                                    // from 5 to 0 and m_askQuantity from 0 to 3, and each change
                                    // sets bPricePriceChange.
                                    if (m_bidQuantity != bid_volume)
                                    {
                                        m_bidQuantity = bid_volume;
                                        bPricePriceChange = true;
                                    }
                                    if (m_askQuantity != ask_volume)
                                    {
                                        m_askQuantity = ask_volume;
                                        bPricePriceChange = true;
                                    }
                                    // Stored per symbol only when a new trade is counted, so this
                                    // map keeps each symbol's last counted side.
                                    dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
                                }
                                // One timestamp is taken per tick and serves whichever side
                                // receives the trade.
                                DateTime now = DateTime.Now;
                                // The per-price totals are keyed by this display string, so two
                                // long prices that format to the same text share one total.
                                string str_tradingPrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                // The previous per-price trade totals are copied into the _old
                                // dictionaries before this tick's trade is added, so code reading
                                // both can tell which price changed on this tick.
                                dictBidCurrentTrades_old.Clear();
                                // The copy takes every stored price, including prices not traded
                                // on this tick, so the _old maps mirror the full table as it stood
                                // before this trade.
                                foreach (string price in dictBidCurrentTrades.Keys)
                                {
                                    dictBidCurrentTrades_old[price] = dictBidCurrentTrades[price];
                                }

                                dictAskCurrentTrades_old.Clear();
                                foreach (string price in dictAskCurrentTrades.Keys)
                                {
                                    dictAskCurrentTrades_old[price] = dictAskCurrentTrades[price];
                                }
                                // Only one of bid_volume and ask_volume can be above zero per
                                // tick, since the flag picks one side. With an unknown flag both
                                // stay zero and nothing is added.
                                if (bid_volume > 0)
                                {
                                    // This map is keyed by the raw long price, unlike the totals
                                    // keyed by display text, and holds the latest buy-side trade
                                    // time for each price.
                                    dict_price_time_bid[tradingPrice] = now;
                                    // bid_price holds the display price of the last buy-side trade
                                    // and is the empty string until the first one.
                                    if (bid_price == "")
                                    {
                                        bid_price = str_tradingPrice;
                                    }
                                    else if (bid_price != str_tradingPrice)
                                    {
                                        // Moving to a different price restarts that price's total
                                        // at zero, even if earlier trades there were stored.
                                        // Example: buys of 5 at A, then 3 at B, then 2 at A leave
                                        // A at 2 and B at 3, not A at 7.
                                        dictBidCurrentTrades[str_tradingPrice] = 0;
                                        bid_price = str_tradingPrice;
                                    }
                                    // The key always exists after the reset branch or an earlier
                                    // trade at this price, so the stored quantity is added to this
                                    // tick's quantity. On the very first trade the key may be
                                    // missing and the quantity is stored as is.
                                    if (dictBidCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictBidCurrentTrades[str_tradingPrice];
                                        bid_volume += quantity;
                                    }
                                    // After this write the table holds the running total at this
                                    // price, and bid_volume holds the same number for the scale
                                    // check below.
                                    dictBidCurrentTrades[str_tradingPrice] = bid_volume;
                                    // m_currentTradesMax only grows here and is never reduced in
                                    // this method, so the bar scale stays at the largest
                                    // accumulated trade seen.
                                    if (m_currentTradesMax < bid_volume * max_multiplier)
                                    {
                                        // Example: with max_multiplier 2 and an accumulated 10,
                                        // the stored maximum becomes 20 unless it is already 20 or
                                        // more.
                                        m_currentTradesMax = (int)(bid_volume * max_multiplier);
                                    }
                                }
                                if (ask_volume > 0)
                                {
                                    // The ask side mirrors the bid side with ask_price,
                                    // dictAskCurrentTrades and dict_price_time_ask, and it raises
                                    // the same m_currentTradesMax, so one scale covers both sides.
                                    dict_price_time_ask[tradingPrice] = now;
                                    if (ask_price == "")
                                    {
                                        ask_price = str_tradingPrice;
                                    }
                                    else if (ask_price != str_tradingPrice)
                                    {
                                        dictAskCurrentTrades[str_tradingPrice] = 0;
                                        ask_price = str_tradingPrice;
                                    }
                                    if (dictAskCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictAskCurrentTrades[str_tradingPrice];
                                        ask_volume += quantity;
                                    }
                                    dictAskCurrentTrades[str_tradingPrice] = ask_volume;
                                    if (m_currentTradesMax < ask_volume * max_multiplier)
                                    {
                                        m_currentTradesMax = (int)(ask_volume * max_multiplier);
                                    }
                                }
                                // The three display strings are rebuilt on every tick, whether or
                                // not the underlying values changed.
                                strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
                                strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);
                                // A limit supplied with the quote is shown as is; only
                                // long.MinValue sends the code to the tick-size derivation.
                                if (quote.LowerLimitPrice != long.MinValue)
                                {
                                    strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
                                }
                                else
                                {
                                    // In the stock case the instrument info is looked up
                                    // separately for each missing limit.
                                    QuasaVan.Util.InstrumentInfo instrumentInfo = QuasaVan.Util.GetInstrumentInfo(strSymbol);
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        // TickSize is parsed as text and scaled by 10^10 to match
                                        // the long price units, e.g. "0.01" gives 100000000. If
                                        // parsing fails the lower limit string keeps its previous
                                        // value.
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        // With no exchange limit, the lower limit is computed from
                                        // today's low with a step count of lowPrice / 10 /
                                        // tick_size. For example, lowPrice 1000000000000 and
                                        // tick_size 100000000 give 1000 steps.
                                        strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(strSymbol, lowPrice, (int)(lowPrice / 10 / tick_size)));
                                    }
                                }
                                if (quote.UpperLimitPrice != long.MinValue)
                                {
                                    strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
                                }
                                else
                                {
                                    QuasaVan.Util.InstrumentInfo instrumentInfo = QuasaVan.Util.GetInstrumentInfo(strSymbol);
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        // Same derivation as the lower limit, using today's high
                                        // and GetUpPrice. If TickSize does not parse, the upper
                                        // limit string keeps its previous value.
                                        strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(strSymbol, highPrice, (int)(highPrice / 10 / tick_size)));
                                    }
                                }
                                // The ladder center is fixed from the first usable trade price and
                                // is not moved by later quotes here.
                                if (nCenterPrice == long.MinValue)
                                {
                                    // If tradingPrice is still long.MinValue after all three
                                    // fallbacks, the center stays unset and the next quote for the
                                    // symbol tries again.
                                    nCenterPrice = tradingPrice;
                                }
                                // Any quote for this symbol clears bSetScoll once it has been set.
                                if (bSetScoll)
                                {
                                    bSetScoll = false;
                                }
                                // For stocks the price list is built by these calls only on the
                                // first quote, because this branch clears the flag.
                                if (isFirstQuote)
                                {
                                    isFirstQuote = false;
                                    // isFirstSetPrice selects the first build: the rows around
                                    // nCenterPrice followed by their quantities, or
                                    // UpdateListTradePrice alone.
                                    if (isFirstSetPrice)
                                    {
                                        UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                        UpdateListQty();
                                    }
                                    else
                                    {
                                        UpdateListTradePrice();
                                    }
                                }
                                // Every row gets the same scale, so trade bars are comparable
                                // across prices. The stored maximum is multiplied by
                                // max_multiplier once more here.
                                if (m_currentTradesMax >= 0)
                                {
                                    // Example: a stored maximum of 20 with max_multiplier 2 gives
                                    // every row in Listdata a CurrentTradesMax of 40.
                                    foreach (var data in Listdata)
                                    {
                                        data.CurrentTradesMax = (int)(m_currentTradesMax * max_multiplier);
                                    }
                                }
                                // Depth is pushed to the rows before colors are refreshed, so
                                // coloring reads this tick's book.
                                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                                UpdateListColor(false);
                                // Alerts run last, after all prices and display strings for this
                                // tick are set.
                                if (bPricePriceChange) { UpdateAlert(); }
                                break;
                            }
                        case (int)SYMBOL_TYPE.FUTURE:
                            {
                                // Cast to QuoteDataFuture; from here the steps match the stock
                                // case except for the best-price fallback and the rebuild when
                                // compressLevel is above zero.
                                TCQuoteWrapperAPILib.QuoteDataFuture quote = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                                if (quote.Symbol != strSymbol)
                                {
                                    return;
                                }
                                tradingPrice = quote.TradingPrice;
                                simPrice = 0;
                                if (tradingPrice == long.MinValue)
                                {
                                    simPrice = quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_PRICE);
                                    tradingPrice = simPrice;
                                }
                                if (tradingPrice == long.MinValue)
                                {
                                    tradingPrice = quote.YClosedPrice;
                                }
                                // Trace: TradingPrice long.MinValue with a simulated price P gives
                                // tradingPrice P and the simulated volume. If the simulated price
                                // is also long.MinValue, tradingPrice becomes YClosedPrice, which
                                // then differs from simPrice, so TradeVolume is used. If all three
                                // are long.MinValue, the simulated volume is read.
                                if (tradingPrice == simPrice)
                                {
                                    tradeVolume = (int)quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_TRADE_VOLUME);
                                }
                                else
                                {
                                    tradeVolume = (int)quote.TradeVolume;
                                }
                                tradingQuantity = quote.TradeQuantity;

                                AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                                BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };
                                AskPriceVolume.Clear();
                                BidPriceVolume.Clear();
                                AskPriceCount.Clear();
                                BidPriceCount.Clear();
                                // The futures book is rebuilt from the same ten ask and ten bid
                                // levels, each skipped when its price is long.MinValue.
                                if (quote.Ask != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask] = quote.AskVolume;
                                }
                                if (quote.Ask1 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                                }
                                if (quote.Ask2 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                                }
                                if (quote.Ask3 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                                }
                                if (quote.Ask4 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                                }
                                if (quote.Ask5 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                                }
                                if (quote.Ask6 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                                }
                                if (quote.Ask7 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                                }
                                if (quote.Ask8 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                                }
                                if (quote.Ask9 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                                }
                                if (quote.Bid != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid] = quote.BidVolume;
                                }
                                if (quote.Bid1 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                                }
                                if (quote.Bid2 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                                }
                                if (quote.Bid3 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                                }
                                if (quote.Bid4 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                                }
                                if (quote.Bid5 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                                }
                                if (quote.Bid6 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                                }
                                if (quote.Bid7 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                                }
                                if (quote.Bid8 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                                }
                                if (quote.Bid9 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                                }
                                // Example: a largest bid level of 40 and a largest ask level of 25
                                // with max_multiplier 2 give m_MarketMax 80.
                                if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
                                {
                                    m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
                                }
                                else
                                {
                                    m_MarketMax = 0;
                                }

                                bool bPricePriceChange = false;
                                if (highPrice != quote.HighPrice)
                                {
                                    highPrice = quote.HighPrice;
                                    bPricePriceChange = true;
                                }
                                if (lowPrice != quote.LowPrice)
                                {
                                    lowPrice = quote.LowPrice;
                                    bPricePriceChange = true;
                                }
                                if (openingPrice != quote.OpeningPrice)
                                {
                                    openingPrice = quote.OpeningPrice;
                                    bPricePriceChange = true;
                                }
                                if (yClosedPrice != quote.YClosedPrice)
                                {
                                    yClosedPrice = quote.YClosedPrice;
                                    bPricePriceChange = true;
                                }
                                // Futures prefer the BestBid and BestAsk fields and fall back to
                                // level one of the book only when those are long.MinValue.
                                bestBid = quote.BestBid;
                                bestAsk = quote.BestAsk;
                                // Each side falls back on its own, so a quote can pair the BestBid
                                // field with the level-one Ask.
                                if (bestBid == long.MinValue)
                                {
                                    bestBid = quote.Bid;
                                }
                                if (bestAsk == long.MinValue)
                                {
                                    bestAsk = quote.Ask;
                                }
                                // Integer division truncates: a best bid of 99 and best ask of 101
                                // give 100, while 99 and 100 give 99.
                                centerLinePrice = (bestAsk + bestBid) / 2;
                                int bid_volume = 0;
                                int ask_volume = 0;
                                // A quote whose TradeVolume is at or below the stored cumulative
                                // value counts no trade, leaving the side quantities and the
                                // per-price totals unchanged.
                                if (m_tradeVolume < quote.TradeVolume)
                                {
                                    m_tradeVolume = quote.TradeVolume;
                                    m_flagOfBuySell = quote.FlagOfBuySell;
                                    if (quote.FlagOfBuySell == (int)ORDER_BUYSELL_FLAG.BUY)
                                    {
                                        // A flag other than buy or sell leaves both quantities at
                                        // zero, which still replaces nonzero side quantities from
                                        // the previous trade and marks a change.
                                        bid_volume = quote.TradeQuantity;
                                    }
                                    else if (quote.FlagOfBuySell == (int)ORDER_BUYSELL_FLAG.SELL)
                                    {
                                        ask_volume = quote.TradeQuantity;
                                    }
                                    if (m_bidQuantity != bid_volume)
                                    {
                                        m_bidQuantity = bid_volume;
                                        bPricePriceChange = true;
                                    }
                                    if (m_askQuantity != ask_volume)
                                    {
                                        m_askQuantity = ask_volume;
                                        bPricePriceChange = true;
                                    }
                                    dict_symbol_flagOfBuySell[quote.Symbol] = quote.FlagOfBuySell;
                                }
                                DateTime now = DateTime.Now;
                                string str_tradingPrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                // The copy runs on every tick, counted trade or not, so when no
                                // trade is added the _old totals equal the current ones.
                                dictBidCurrentTrades_old.Clear();
                                foreach (string price in dictBidCurrentTrades.Keys)
                                {
                                    dictBidCurrentTrades_old[price] = dictBidCurrentTrades[price];
                                }

                                dictAskCurrentTrades_old.Clear();
                                foreach (string price in dictAskCurrentTrades.Keys)
                                {
                                    dictAskCurrentTrades_old[price] = dictAskCurrentTrades[price];
                                }
                                if (bid_volume > 0)
                                {
                                    dict_price_time_bid[tradingPrice] = now;
                                    if (bid_price == "")
                                    {
                                        bid_price = str_tradingPrice;
                                    }
                                    else if (bid_price != str_tradingPrice)
                                    {
                                        dictBidCurrentTrades[str_tradingPrice] = 0;
                                        bid_price = str_tradingPrice;
                                    }
                                    if (dictBidCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictBidCurrentTrades[str_tradingPrice];
                                        bid_volume += quantity;
                                    }
                                    dictBidCurrentTrades[str_tradingPrice] = bid_volume;
                                    if (m_currentTradesMax < bid_volume * max_multiplier)
                                    {
                                        m_currentTradesMax = (int)(bid_volume * max_multiplier);
                                    }
                                }
                                // Example: sells of 4 at A and then 6 at A, starting with no total
                                // at A, leave A at 10, because ask_price stays A and the stored 4
                                // is added to the 6.
                                if (ask_volume > 0)
                                {
                                    dict_price_time_ask[tradingPrice] = now;
                                    if (ask_price == "")
                                    {
                                        ask_price = str_tradingPrice;
                                    }
                                    else if (ask_price != str_tradingPrice)
                                    {
                                        dictAskCurrentTrades[str_tradingPrice] = 0;
                                        ask_price = str_tradingPrice;
                                    }
                                    if (dictAskCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictAskCurrentTrades[str_tradingPrice];
                                        ask_volume += quantity;
                                    }
                                    dictAskCurrentTrades[str_tradingPrice] = ask_volume;
                                    if (m_currentTradesMax < ask_volume * max_multiplier)
                                    {
                                        m_currentTradesMax = (int)(ask_volume * max_multiplier);
                                    }
                                }
                                strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
                                strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);
                                // Instrument info is fetched once here and shared by both limit
                                // fallbacks.
                                QuasaVan.Util.InstrumentInfo instrumentInfo = QuasaVan.Util.GetInstrumentInfo(strSymbol);
                                if (quote.LowerLimitPrice != long.MinValue)
                                {
                                    strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
                                }
                                else
                                {
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        // Example: lowPrice 500000000000 with tick_size 10000000
                                        // gives 500000000000 / 10 / 10000000 = 5000 steps passed
                                        // to GetDownPrice. The division is done in long and then
                                        // cast to int.
                                        strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(strSymbol, lowPrice, (int)(lowPrice / 10 / tick_size)));
                                    }
                                }
                                if (quote.UpperLimitPrice != long.MinValue)
                                {
                                    strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
                                }
                                else
                                {
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        // Example: highPrice 1200000000000 with tick_size
                                        // 100000000 gives 1200 steps passed to GetUpPrice.
                                        strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(strSymbol, highPrice, (int)(highPrice / 10 / tick_size)));
                                    }
                                }

                                if (nCenterPrice == long.MinValue)
                                {
                                    nCenterPrice = tradingPrice;
                                }
                                if (bSetScoll)
                                {
                                    bSetScoll = false;
                                }

                                // With compression on, the price list is rebuilt on every quote
                                // around the fixed center. Otherwise it is built only on the first
                                // quote.
                                if (compressLevel > 0)
                                {
                                    // On this path isFirstQuote stays set, and UpdateListQty and
                                    // UpdateListTradePrice are not called; each rebuild starts
                                    // from the same nCenterPrice.
                                    UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                }
                                else if (isFirstQuote)
                                {
                                    // The flag is cleared before building, so the first-quote
                                    // setup runs once even if a build call throws and the error is
                                    // logged.
                                    isFirstQuote = false;
                                    if (isFirstSetPrice)
                                    {
                                        UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                        UpdateListQty();
                                    }
                                    else
                                    {
                                        UpdateListTradePrice();
                                    }
                                }

                                // The push is skipped only while m_currentTradesMax is negative.
                                if (m_currentTradesMax >= 0)
                                {
                                    foreach (var data in Listdata)
                                    {
                                        data.CurrentTradesMax = (int)(m_currentTradesMax * max_multiplier);
                                    }
                                }
                                // UpdateBidAskList receives the maps rebuilt on this tick, which
                                // hold only the levels present, keyed by raw long price.
                                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                                UpdateListColor(false);
                                if (bPricePriceChange) { UpdateAlert(); }
                            }
                            // The break sits after the block closes, unlike in the other two
                            // cases; control leaves the switch the same way.
                            break;
                        case (int)SYMBOL_TYPE.OPTION:
                            {
                                // Options follow the futures steps, adding a symbol log before the
                                // filter, a CompareQuoteData call, the trade side read from a
                                // simulated index, and a one-time write of the limit price box.
                                TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                                // Every option symbol received is logged once, including symbols
                                // for other instruments, because this check comes before the
                                // symbol filter.
                                if (!dic_quoteupdate.ContainsKey(quote.Symbol))
                                {
                                    // dic_quoteupdate is used as a set, with the symbol as both
                                    // key and value, and it gains one entry for each distinct
                                    // option symbol seen.
                                    dic_quoteupdate[quote.Symbol] = quote.Symbol;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteData] quote.Symbol=" + quote.Symbol);
                                }
                                if (quote.Symbol != strSymbol)
                                {
                                    return;
                                }
                                // CompareQuoteData runs before any field is overwritten, so it
                                // sees this quote against the values kept from the previous tick.
                                CompareQuoteData(quote);
                                // From here the price fallback, book rebuild, session prices and
                                // best-price fallback repeat the futures steps.
                                tradingPrice = quote.TradingPrice;
                                simPrice = 0;
                                if (tradingPrice == long.MinValue)
                                {
                                    simPrice = quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_PRICE);
                                    tradingPrice = simPrice;
                                }
                                if (tradingPrice == long.MinValue)
                                {
                                    tradingPrice = quote.YClosedPrice;
                                }
                                if (tradingPrice == simPrice)
                                {
                                    tradeVolume = (int)quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_TRADE_VOLUME);
                                }
                                else
                                {
                                    tradeVolume = (int)quote.TradeVolume;
                                }
                                tradingQuantity = quote.TradeQuantity;
                                AskPrice = new long[] { quote.Ask, quote.Ask1, quote.Ask2, quote.Ask3, quote.Ask4, quote.Ask5, quote.Ask6, quote.Ask7, quote.Ask8, quote.Ask9 };
                                BidPrice = new long[] { quote.Bid, quote.Bid1, quote.Bid2, quote.Bid3, quote.Bid4, quote.Bid5, quote.Bid6, quote.Bid7, quote.Bid8, quote.Bid9 };
                                AskPriceVolume.Clear();
                                BidPriceVolume.Clear();
                                AskPriceCount.Clear();
                                BidPriceCount.Clear();
                                if (quote.Ask != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask] = quote.AskVolume;
                                }
                                if (quote.Ask1 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask1] = quote.AskVolume1;
                                }
                                if (quote.Ask2 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask2] = quote.AskVolume2;
                                }
                                if (quote.Ask3 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask3] = quote.AskVolume3;
                                }
                                if (quote.Ask4 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask4] = quote.AskVolume4;
                                }
                                if (quote.Ask5 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask5] = quote.AskVolume5;
                                }
                                if (quote.Ask6 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask6] = quote.AskVolume6;
                                }
                                if (quote.Ask7 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask7] = quote.AskVolume7;
                                }
                                if (quote.Ask8 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask8] = quote.AskVolume8;
                                }
                                if (quote.Ask9 != long.MinValue)
                                {
                                    AskPriceVolume[quote.Ask9] = quote.AskVolume9;
                                }
                                if (quote.Bid != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid] = quote.BidVolume;
                                }
                                if (quote.Bid1 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid1] = quote.BidVolume1;
                                }
                                if (quote.Bid2 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid2] = quote.BidVolume2;
                                }
                                if (quote.Bid3 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid3] = quote.BidVolume3;
                                }
                                if (quote.Bid4 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid4] = quote.BidVolume4;
                                }
                                if (quote.Bid5 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid5] = quote.BidVolume5;
                                }
                                if (quote.Bid6 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid6] = quote.BidVolume6;
                                }
                                if (quote.Bid7 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid7] = quote.BidVolume7;
                                }
                                if (quote.Bid8 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid8] = quote.BidVolume8;
                                }
                                if (quote.Bid9 != long.MinValue)
                                {
                                    BidPriceVolume[quote.Bid9] = quote.BidVolume9;
                                }
                                if (BidPriceVolume.Values.ToList().Count > 0 && AskPriceVolume.Values.ToList().Count > 0)
                                {
                                    m_MarketMax = (int)(Math.Max(BidPriceVolume.Values.ToList().Max(), AskPriceVolume.Values.ToList().Max()) * max_multiplier);
                                }
                                else
                                {
                                    m_MarketMax = 0;
                                }

                                bool bPricePriceChange = false;
                                if (highPrice != quote.HighPrice)
                                {
                                    highPrice = quote.HighPrice;
                                    bPricePriceChange = true;
                                }
                                if (lowPrice != quote.LowPrice)
                                {
                                    lowPrice = quote.LowPrice;
                                    bPricePriceChange = true;
                                }
                                if (openingPrice != quote.OpeningPrice)
                                {
                                    openingPrice = quote.OpeningPrice;
                                    bPricePriceChange = true;
                                }
                                if (yClosedPrice != quote.YClosedPrice)
                                {
                                    yClosedPrice = quote.YClosedPrice;
                                    bPricePriceChange = true;
                                }
                                bestBid = quote.BestBid;
                                bestAsk = quote.BestAsk;
                                if (bestBid == long.MinValue)
                                {
                                    bestBid = quote.Bid;
                                }
                                if (bestAsk == long.MinValue)
                                {
                                    bestAsk = quote.Ask;
                                }
                                centerLinePrice = (bestAsk + bestBid) / 2;
                                int bid_volume = 0;
                                int ask_volume = 0;
                                if (m_tradeVolume < quote.TradeVolume)
                                {
                                    m_tradeVolume = quote.TradeVolume;
                                    // For options the buy/sell side is read from the
                                    // simulated-data index, not from a FlagOfBuySell field. The
                                    // same value is stored for the symbol below, so both sides
                                    // stay consistent.
                                    m_flagOfBuySell = (int)quote.GetValueFromIndex((int)SIMULATE_DATA_INDEX.SIMULATE_BID_ASK_FLAG);
                                    if (m_flagOfBuySell == (int)ORDER_BUYSELL_FLAG.BUY)
                                    {
                                        bid_volume = quote.TradeQuantity;
                                    }
                                    else if (m_flagOfBuySell == (int)ORDER_BUYSELL_FLAG.SELL)
                                    {
                                        ask_volume = quote.TradeQuantity;
                                    }
                                    if (m_bidQuantity != bid_volume)
                                    {
                                        m_bidQuantity = bid_volume;
                                        bPricePriceChange = true;
                                    }
                                    if (m_askQuantity != ask_volume)
                                    {
                                        m_askQuantity = ask_volume;
                                        bPricePriceChange = true;
                                    }
                                    dict_symbol_flagOfBuySell[quote.Symbol] = m_flagOfBuySell;
                                }
                                DateTime now = DateTime.Now;
                                string str_tradingPrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                dictBidCurrentTrades_old.Clear();
                                foreach (string price in dictBidCurrentTrades.Keys)
                                {
                                    dictBidCurrentTrades_old[price] = dictBidCurrentTrades[price];
                                }

                                dictAskCurrentTrades_old.Clear();
                                foreach (string price in dictAskCurrentTrades.Keys)
                                {
                                    dictAskCurrentTrades_old[price] = dictAskCurrentTrades[price];
                                }
                                if (bid_volume > 0)
                                {
                                    dict_price_time_bid[tradingPrice] = now;
                                    if (bid_price == "")
                                    {
                                        bid_price = str_tradingPrice;
                                    }
                                    else if (bid_price != str_tradingPrice)
                                    {
                                        dictBidCurrentTrades[str_tradingPrice] = 0;
                                        bid_price = str_tradingPrice;
                                    }
                                    if (dictBidCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictBidCurrentTrades[str_tradingPrice];
                                        bid_volume += quantity;
                                    }
                                    dictBidCurrentTrades[str_tradingPrice] = bid_volume;
                                    if (m_currentTradesMax < bid_volume * max_multiplier)
                                    {
                                        m_currentTradesMax = (int)(bid_volume * max_multiplier);
                                    }
                                }
                                if (ask_volume > 0)
                                {
                                    dict_price_time_ask[tradingPrice] = now;
                                    if (ask_price == "")
                                    {
                                        ask_price = str_tradingPrice;
                                    }
                                    else if (ask_price != str_tradingPrice)
                                    {
                                        dictAskCurrentTrades[str_tradingPrice] = 0;
                                        ask_price = str_tradingPrice;
                                    }
                                    if (dictAskCurrentTrades.ContainsKey(str_tradingPrice))
                                    {
                                        int quantity = dictAskCurrentTrades[str_tradingPrice];
                                        ask_volume += quantity;
                                    }
                                    dictAskCurrentTrades[str_tradingPrice] = ask_volume;
                                    if (m_currentTradesMax < ask_volume * max_multiplier)
                                    {
                                        m_currentTradesMax = (int)(ask_volume * max_multiplier);
                                    }
                                }


                                strTradePrice = Util.ConvertToDisplay2(quote.Symbol, tradingPrice);
                                strHighPrice = Util.ConvertToDisplay2(quote.Symbol, highPrice);
                                strLowPrice = Util.ConvertToDisplay2(quote.Symbol, lowPrice);
                                // These are formatted from quote.Bid, quote.Ask and
                                // quote.TradingPrice as received, not from bestBid, bestAsk or the
                                // fallback tradingPrice, so CalcMidPrice gets the unadjusted
                                // level-one and trade prices.
                                var str_bidPrice = Util.ConvertToDisplay2(quote.Symbol, quote.Bid);
                                var str_askPrice = Util.ConvertToDisplay2(quote.Symbol, quote.Ask);
                                var str_tradingPricePrice = Util.ConvertToDisplay2(quote.Symbol, quote.TradingPrice);
                                // The limit price box is set on the UI thread, and only once per
                                // SetFirstPrice cycle. The display strings are built before the
                                // call so the delegate does not read the quote fields later.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                                {
                                    // SetFirstPrice is checked inside the queued delegate, so
                                    // several quotes queued before the first one runs still write
                                    // the box only once.
                                    if (!SetFirstPrice)
                                    {
                                        // When the delegate runs it reads quote.Symbol from the
                                        // captured quote object together with the three strings
                                        // built above.
                                        tbk_limitprice.Text = Util.CalcMidPrice(quote.Symbol, str_bidPrice, str_askPrice,
                                                 str_tradingPricePrice);
                                        // After this, quotes do not write the box again until
                                        // SetFirstPrice is set back to false.
                                        SetFirstPrice = true;
                                    }
                                });

                                if (quote.LowerLimitPrice != long.MinValue)
                                {
                                    strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.LowerLimitPrice);
                                }
                                else
                                {
                                    QuasaVan.Util.InstrumentInfo instrumentInfo = QuasaVan.Util.GetInstrumentInfo(strSymbol);
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        // A lowPrice below ten ticks gives zero steps, e.g.
                                        // lowPrice 500000000 with tick_size 100000000 gives
                                        // 500000000 / 10 / 100000000 = 0.
                                        strLowerLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetDownPrice(strSymbol, lowPrice, (int)(lowPrice / 10 / tick_size)));
                                    }
                                }
                                if (quote.UpperLimitPrice != long.MinValue)
                                {
                                    strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, quote.UpperLimitPrice);
                                }
                                else
                                {
                                    QuasaVan.Util.InstrumentInfo instrumentInfo = QuasaVan.Util.GetInstrumentInfo(strSymbol);
                                    decimal mindecimal;
                                    if (decimal.TryParse(instrumentInfo.TickSize, out mindecimal))
                                    {
                                        long tick_size = (long)(mindecimal * 10000000000);
                                        strUpperLimitPrice = Util.ConvertToDisplay2(quote.Symbol, GetUpPrice(strSymbol, highPrice, (int)(highPrice / 10 / tick_size)));
                                    }
                                }
                                // As in the other cases, a tradingPrice of long.MinValue leaves
                                // the center unset for the next quote to try.
                                if (nCenterPrice == long.MinValue)
                                {
                                    nCenterPrice = tradingPrice;
                                }
                                if (bSetScoll)
                                {
                                    bSetScoll = false;
                                }

                                if (compressLevel > 0)
                                {
                                    UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                }
                                else if (isFirstQuote)
                                {
                                    // The flag is cleared before the build calls, so the
                                    // first-quote setup runs only once.
                                    isFirstQuote = false;
                                    if (isFirstSetPrice)
                                    {
                                        UpdateListPriceUnit(nCenterPrice, quote.Symbol);
                                        UpdateListQty();
                                    }
                                    else
                                    {
                                        UpdateListTradePrice();
                                    }
                                }
                                // Unlike the stock and futures cases, this case does not push
                                // m_currentTradesMax to the rows, so each row keeps the
                                // CurrentTradesMax it last received.
                                UpdateBidAskList(quote.Symbol, AskPriceVolume, BidPriceVolume);
                                UpdateListColor(false);
                                // Alerts are recalculated after the depth and colors, and only
                                // when a session price or a side quantity changed on this tick.
                                if (bPricePriceChange) { UpdateAlert(); }
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends processing of this quote only. It is logged and the next
                // callback starts afresh, with whatever fields were already updated left as they
                // are.
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
