/*
 * Keeps the order box's price ladder (the Listdata rows) in step with incoming quotes. The three
 * CompareQuoteData overloads decide whether a quote differs from the saved snapshot in
 * saveQuoteData, and they refresh that snapshot when it does. UpdateListPriceUnit writes each
 * row's display Price and its scaled PriceLong around a center price, clamping rows to the lower
 * and upper limit prices. It then calls UpdateListTradePrice and UpdateAlert in that order, so the
 * alert pass reads the PriceLong values just written. Prices are carried as longs scaled by 10^10,
 * and long.MinValue marks a blank row or an unset limit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using I4Framework;
using QuasaVan;
using System.Windows.Shell;
using TCQuoteWrapperAPILib;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace FastOrderBox
{
    /// <summary>
    /// FOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// Returns true and overwrites the snapshot when any compared field of the stock quote
        /// differs from saveQuoteData. Returns false and leaves the snapshot alone when every field
        /// matches, so a caller can skip redrawing for repeated quotes.
        /// </summary>
        private bool CompareQuoteData(QuoteDataStock quote)
        {
            // The || chain stops at the first field that differs, so a new Symbol alone is enough
            // to make the quote count as changed.
            if (this.saveQuoteData.Symbol != quote.Symbol ||
                this.saveQuoteData.Change != quote.Change ||
                this.saveQuoteData.HighPrice != quote.HighPrice ||
                this.saveQuoteData.LowPrice != quote.LowPrice ||
                this.saveQuoteData.OpeningPrice != quote.OpeningPrice ||
                this.saveQuoteData.ReferencePrice != quote.ReferencePrice ||
                this.saveQuoteData.TradeVolume != quote.TradeVolume ||
                this.saveQuoteData.Ask != quote.Ask ||
                this.saveQuoteData.Ask1 != quote.Ask1 ||
                this.saveQuoteData.Ask2 != quote.Ask2 ||
                this.saveQuoteData.Ask3 != quote.Ask3 ||
                this.saveQuoteData.Ask4 != quote.Ask4 ||
                this.saveQuoteData.Ask5 != quote.Ask5 ||
                this.saveQuoteData.Ask6 != quote.Ask6 ||
                this.saveQuoteData.Ask7 != quote.Ask7 ||
                this.saveQuoteData.Ask8 != quote.Ask8 ||
                this.saveQuoteData.Ask9 != quote.Ask9 ||
                this.saveQuoteData.Bid != quote.Bid ||
                this.saveQuoteData.Bid1 != quote.Bid1 ||
                this.saveQuoteData.Bid2 != quote.Bid2 ||
                this.saveQuoteData.Bid3 != quote.Bid3 ||
                this.saveQuoteData.Bid4 != quote.Bid4 ||
                this.saveQuoteData.Bid5 != quote.Bid5 ||
                this.saveQuoteData.Bid6 != quote.Bid6 ||
                this.saveQuoteData.Bid7 != quote.Bid7 ||
                this.saveQuoteData.Bid8 != quote.Bid8 ||
                this.saveQuoteData.Bid9 != quote.Bid9 ||
                this.saveQuoteData.AskVolume != quote.AskVolume ||
                this.saveQuoteData.AskVolume1 != quote.AskVolume1 ||
                this.saveQuoteData.AskVolume2 != quote.AskVolume2 ||
                this.saveQuoteData.AskVolume3 != quote.AskVolume3 ||
                this.saveQuoteData.AskVolume4 != quote.AskVolume4 ||
                this.saveQuoteData.AskVolume5 != quote.AskVolume5 ||
                this.saveQuoteData.AskVolume6 != quote.AskVolume6 ||
                this.saveQuoteData.AskVolume7 != quote.AskVolume7 ||
                this.saveQuoteData.AskVolume8 != quote.AskVolume8 ||
                this.saveQuoteData.AskVolume9 != quote.AskVolume9 ||
                this.saveQuoteData.BidVolume != quote.BidVolume ||
                this.saveQuoteData.BidVolume1 != quote.BidVolume1 ||
                this.saveQuoteData.BidVolume2 != quote.BidVolume2 ||
                this.saveQuoteData.BidVolume3 != quote.BidVolume3 ||
                this.saveQuoteData.BidVolume4 != quote.BidVolume4 ||
                this.saveQuoteData.BidVolume5 != quote.BidVolume5 ||
                this.saveQuoteData.BidVolume6 != quote.BidVolume6 ||
                this.saveQuoteData.BidVolume7 != quote.BidVolume7 ||
                this.saveQuoteData.BidVolume8 != quote.BidVolume8 ||
                this.saveQuoteData.BidVolume9 != quote.BidVolume9 ||
                this.saveQuoteData.TradingPrice != quote.TradingPrice ||
                this.saveQuoteData.YClosedPrice != quote.YClosedPrice ||
                this.saveQuoteData.TradeQuantity != quote.TradeQuantity ||
                this.saveQuoteData.FlagOfBuySell != quote.FlagOfBuySell ||
                this.saveQuoteData.LowerLimitPrice != quote.LowerLimitPrice ||
                this.saveQuoteData.UpperLimitPrice != quote.UpperLimitPrice)
            {
                // Every field is copied, not only the changed ones, so the next call compares
                // against this quote in full.
                this.saveQuoteData.Symbol = quote.Symbol;
                this.saveQuoteData.Change = quote.Change;
                this.saveQuoteData.HighPrice = quote.HighPrice;
                this.saveQuoteData.LowPrice = quote.LowPrice;
                this.saveQuoteData.OpeningPrice = quote.OpeningPrice;
                this.saveQuoteData.ReferencePrice = quote.ReferencePrice;
                this.saveQuoteData.TradeVolume = quote.TradeVolume;
                this.saveQuoteData.Ask = quote.Ask;
                this.saveQuoteData.Ask1 = quote.Ask1;
                this.saveQuoteData.Ask2 = quote.Ask2;
                this.saveQuoteData.Ask3 = quote.Ask3;
                this.saveQuoteData.Ask4 = quote.Ask4;
                this.saveQuoteData.Ask5 = quote.Ask5;
                this.saveQuoteData.Ask6 = quote.Ask6;
                this.saveQuoteData.Ask7 = quote.Ask7;
                this.saveQuoteData.Ask8 = quote.Ask8;
                this.saveQuoteData.Ask9 = quote.Ask9;
                this.saveQuoteData.Bid = quote.Bid;
                this.saveQuoteData.Bid1 = quote.Bid1;
                this.saveQuoteData.Bid2 = quote.Bid2;
                this.saveQuoteData.Bid3 = quote.Bid3;
                this.saveQuoteData.Bid4 = quote.Bid4;
                this.saveQuoteData.Bid5 = quote.Bid5;
                this.saveQuoteData.Bid6 = quote.Bid6;
                this.saveQuoteData.Bid7 = quote.Bid7;
                this.saveQuoteData.Bid8 = quote.Bid8;
                this.saveQuoteData.Bid9 = quote.Bid9;
                this.saveQuoteData.AskVolume = quote.AskVolume;
                this.saveQuoteData.AskVolume1 = quote.AskVolume1;
                this.saveQuoteData.AskVolume2 = quote.AskVolume2;
                this.saveQuoteData.AskVolume3 = quote.AskVolume3;
                this.saveQuoteData.AskVolume4 = quote.AskVolume4;
                this.saveQuoteData.AskVolume5 = quote.AskVolume5;
                this.saveQuoteData.AskVolume6 = quote.AskVolume6;
                this.saveQuoteData.AskVolume7 = quote.AskVolume7;
                this.saveQuoteData.AskVolume8 = quote.AskVolume8;
                this.saveQuoteData.AskVolume9 = quote.AskVolume9;
                this.saveQuoteData.BidVolume = quote.BidVolume;
                this.saveQuoteData.BidVolume1 = quote.BidVolume1;
                this.saveQuoteData.BidVolume2 = quote.BidVolume2;
                this.saveQuoteData.BidVolume3 = quote.BidVolume3;
                this.saveQuoteData.BidVolume4 = quote.BidVolume4;
                this.saveQuoteData.BidVolume5 = quote.BidVolume5;
                this.saveQuoteData.BidVolume6 = quote.BidVolume6;
                this.saveQuoteData.BidVolume7 = quote.BidVolume7;
                this.saveQuoteData.BidVolume8 = quote.BidVolume8;
                this.saveQuoteData.BidVolume9 = quote.BidVolume9;
                this.saveQuoteData.TradingPrice = quote.TradingPrice;
                this.saveQuoteData.YClosedPrice = quote.YClosedPrice;
                this.saveQuoteData.TradeQuantity = quote.TradeQuantity;
                this.saveQuoteData.FlagOfBuySell = quote.FlagOfBuySell;
                this.saveQuoteData.LowerLimitPrice = quote.LowerLimitPrice;
                this.saveQuoteData.UpperLimitPrice = quote.UpperLimitPrice;
                // True means the snapshot now holds this quote.
                return true;
            }
            // No field differed, so saveQuoteData is untouched.
            return false;
        }

        /// <summary>
        /// Same comparison and copy as the stock overload, over the same field list, including
        /// FlagOfBuySell.
        /// </summary>
        private bool CompareQuoteData(QuoteDataFuture quote)
        {
            if (this.saveQuoteData.Symbol != quote.Symbol ||
                this.saveQuoteData.Change != quote.Change ||
                this.saveQuoteData.HighPrice != quote.HighPrice ||
                this.saveQuoteData.LowPrice != quote.LowPrice ||
                this.saveQuoteData.OpeningPrice != quote.OpeningPrice ||
                this.saveQuoteData.ReferencePrice != quote.ReferencePrice ||
                this.saveQuoteData.TradeVolume != quote.TradeVolume ||
                this.saveQuoteData.Ask != quote.Ask ||
                this.saveQuoteData.Ask1 != quote.Ask1 ||
                this.saveQuoteData.Ask2 != quote.Ask2 ||
                this.saveQuoteData.Ask3 != quote.Ask3 ||
                this.saveQuoteData.Ask4 != quote.Ask4 ||
                this.saveQuoteData.Ask5 != quote.Ask5 ||
                this.saveQuoteData.Ask6 != quote.Ask6 ||
                this.saveQuoteData.Ask7 != quote.Ask7 ||
                this.saveQuoteData.Ask8 != quote.Ask8 ||
                this.saveQuoteData.Ask9 != quote.Ask9 ||
                this.saveQuoteData.Bid != quote.Bid ||
                this.saveQuoteData.Bid1 != quote.Bid1 ||
                this.saveQuoteData.Bid2 != quote.Bid2 ||
                this.saveQuoteData.Bid3 != quote.Bid3 ||
                this.saveQuoteData.Bid4 != quote.Bid4 ||
                this.saveQuoteData.Bid5 != quote.Bid5 ||
                this.saveQuoteData.Bid6 != quote.Bid6 ||
                this.saveQuoteData.Bid7 != quote.Bid7 ||
                this.saveQuoteData.Bid8 != quote.Bid8 ||
                this.saveQuoteData.Bid9 != quote.Bid9 ||
                this.saveQuoteData.AskVolume != quote.AskVolume ||
                this.saveQuoteData.AskVolume1 != quote.AskVolume1 ||
                this.saveQuoteData.AskVolume2 != quote.AskVolume2 ||
                this.saveQuoteData.AskVolume3 != quote.AskVolume3 ||
                this.saveQuoteData.AskVolume4 != quote.AskVolume4 ||
                this.saveQuoteData.AskVolume5 != quote.AskVolume5 ||
                this.saveQuoteData.AskVolume6 != quote.AskVolume6 ||
                this.saveQuoteData.AskVolume7 != quote.AskVolume7 ||
                this.saveQuoteData.AskVolume8 != quote.AskVolume8 ||
                this.saveQuoteData.AskVolume9 != quote.AskVolume9 ||
                this.saveQuoteData.BidVolume != quote.BidVolume ||
                this.saveQuoteData.BidVolume1 != quote.BidVolume1 ||
                this.saveQuoteData.BidVolume2 != quote.BidVolume2 ||
                this.saveQuoteData.BidVolume3 != quote.BidVolume3 ||
                this.saveQuoteData.BidVolume4 != quote.BidVolume4 ||
                this.saveQuoteData.BidVolume5 != quote.BidVolume5 ||
                this.saveQuoteData.BidVolume6 != quote.BidVolume6 ||
                this.saveQuoteData.BidVolume7 != quote.BidVolume7 ||
                this.saveQuoteData.BidVolume8 != quote.BidVolume8 ||
                this.saveQuoteData.BidVolume9 != quote.BidVolume9 ||
                this.saveQuoteData.TradingPrice != quote.TradingPrice ||
                this.saveQuoteData.YClosedPrice != quote.YClosedPrice ||
                this.saveQuoteData.TradeQuantity != quote.TradeQuantity ||
                this.saveQuoteData.FlagOfBuySell != quote.FlagOfBuySell ||
                this.saveQuoteData.LowerLimitPrice != quote.LowerLimitPrice ||
                this.saveQuoteData.UpperLimitPrice != quote.UpperLimitPrice)
            {
                // The full copy keeps saveQuoteData identical to the last changed future quote.
                this.saveQuoteData.Symbol = quote.Symbol;
                this.saveQuoteData.Change = quote.Change;
                this.saveQuoteData.HighPrice = quote.HighPrice;
                this.saveQuoteData.LowPrice = quote.LowPrice;
                this.saveQuoteData.OpeningPrice = quote.OpeningPrice;
                this.saveQuoteData.ReferencePrice = quote.ReferencePrice;
                this.saveQuoteData.TradeVolume = quote.TradeVolume;
                this.saveQuoteData.Ask = quote.Ask;
                this.saveQuoteData.Ask1 = quote.Ask1;
                this.saveQuoteData.Ask2 = quote.Ask2;
                this.saveQuoteData.Ask3 = quote.Ask3;
                this.saveQuoteData.Ask4 = quote.Ask4;
                this.saveQuoteData.Ask5 = quote.Ask5;
                this.saveQuoteData.Ask6 = quote.Ask6;
                this.saveQuoteData.Ask7 = quote.Ask7;
                this.saveQuoteData.Ask8 = quote.Ask8;
                this.saveQuoteData.Ask9 = quote.Ask9;
                this.saveQuoteData.Bid = quote.Bid;
                this.saveQuoteData.Bid1 = quote.Bid1;
                this.saveQuoteData.Bid2 = quote.Bid2;
                this.saveQuoteData.Bid3 = quote.Bid3;
                this.saveQuoteData.Bid4 = quote.Bid4;
                this.saveQuoteData.Bid5 = quote.Bid5;
                this.saveQuoteData.Bid6 = quote.Bid6;
                this.saveQuoteData.Bid7 = quote.Bid7;
                this.saveQuoteData.Bid8 = quote.Bid8;
                this.saveQuoteData.Bid9 = quote.Bid9;
                this.saveQuoteData.AskVolume = quote.AskVolume;
                this.saveQuoteData.AskVolume1 = quote.AskVolume1;
                this.saveQuoteData.AskVolume2 = quote.AskVolume2;
                this.saveQuoteData.AskVolume3 = quote.AskVolume3;
                this.saveQuoteData.AskVolume4 = quote.AskVolume4;
                this.saveQuoteData.AskVolume5 = quote.AskVolume5;
                this.saveQuoteData.AskVolume6 = quote.AskVolume6;
                this.saveQuoteData.AskVolume7 = quote.AskVolume7;
                this.saveQuoteData.AskVolume8 = quote.AskVolume8;
                this.saveQuoteData.AskVolume9 = quote.AskVolume9;
                this.saveQuoteData.BidVolume = quote.BidVolume;
                this.saveQuoteData.BidVolume1 = quote.BidVolume1;
                this.saveQuoteData.BidVolume2 = quote.BidVolume2;
                this.saveQuoteData.BidVolume3 = quote.BidVolume3;
                this.saveQuoteData.BidVolume4 = quote.BidVolume4;
                this.saveQuoteData.BidVolume5 = quote.BidVolume5;
                this.saveQuoteData.BidVolume6 = quote.BidVolume6;
                this.saveQuoteData.BidVolume7 = quote.BidVolume7;
                this.saveQuoteData.BidVolume8 = quote.BidVolume8;
                this.saveQuoteData.BidVolume9 = quote.BidVolume9;
                this.saveQuoteData.TradingPrice = quote.TradingPrice;
                this.saveQuoteData.YClosedPrice = quote.YClosedPrice;
                this.saveQuoteData.TradeQuantity = quote.TradeQuantity;
                this.saveQuoteData.FlagOfBuySell = quote.FlagOfBuySell;
                this.saveQuoteData.LowerLimitPrice = quote.LowerLimitPrice;
                this.saveQuoteData.UpperLimitPrice = quote.UpperLimitPrice;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the stock and future overloads, this one neither compares nor copies
        /// FlagOfBuySell. An option quote that differs only in that flag returns false, and the
        /// saved flag keeps whatever an earlier quote set.
        /// </summary>
        private bool CompareQuoteData(QuoteDataOption quote)
        {
            if (this.saveQuoteData.Symbol != quote.Symbol ||
                this.saveQuoteData.Change != quote.Change ||
                this.saveQuoteData.HighPrice != quote.HighPrice ||
                this.saveQuoteData.LowPrice != quote.LowPrice ||
                this.saveQuoteData.OpeningPrice != quote.OpeningPrice ||
                this.saveQuoteData.ReferencePrice != quote.ReferencePrice ||
                this.saveQuoteData.TradeVolume != quote.TradeVolume ||
                this.saveQuoteData.Ask != quote.Ask ||
                this.saveQuoteData.Ask1 != quote.Ask1 ||
                this.saveQuoteData.Ask2 != quote.Ask2 ||
                this.saveQuoteData.Ask3 != quote.Ask3 ||
                this.saveQuoteData.Ask4 != quote.Ask4 ||
                this.saveQuoteData.Ask5 != quote.Ask5 ||
                this.saveQuoteData.Ask6 != quote.Ask6 ||
                this.saveQuoteData.Ask7 != quote.Ask7 ||
                this.saveQuoteData.Ask8 != quote.Ask8 ||
                this.saveQuoteData.Ask9 != quote.Ask9 ||
                this.saveQuoteData.Bid != quote.Bid ||
                this.saveQuoteData.Bid1 != quote.Bid1 ||
                this.saveQuoteData.Bid2 != quote.Bid2 ||
                this.saveQuoteData.Bid3 != quote.Bid3 ||
                this.saveQuoteData.Bid4 != quote.Bid4 ||
                this.saveQuoteData.Bid5 != quote.Bid5 ||
                this.saveQuoteData.Bid6 != quote.Bid6 ||
                this.saveQuoteData.Bid7 != quote.Bid7 ||
                this.saveQuoteData.Bid8 != quote.Bid8 ||
                this.saveQuoteData.Bid9 != quote.Bid9 ||
                this.saveQuoteData.AskVolume != quote.AskVolume ||
                this.saveQuoteData.AskVolume1 != quote.AskVolume1 ||
                this.saveQuoteData.AskVolume2 != quote.AskVolume2 ||
                this.saveQuoteData.AskVolume3 != quote.AskVolume3 ||
                this.saveQuoteData.AskVolume4 != quote.AskVolume4 ||
                this.saveQuoteData.AskVolume5 != quote.AskVolume5 ||
                this.saveQuoteData.AskVolume6 != quote.AskVolume6 ||
                this.saveQuoteData.AskVolume7 != quote.AskVolume7 ||
                this.saveQuoteData.AskVolume8 != quote.AskVolume8 ||
                this.saveQuoteData.AskVolume9 != quote.AskVolume9 ||
                this.saveQuoteData.BidVolume != quote.BidVolume ||
                this.saveQuoteData.BidVolume1 != quote.BidVolume1 ||
                this.saveQuoteData.BidVolume2 != quote.BidVolume2 ||
                this.saveQuoteData.BidVolume3 != quote.BidVolume3 ||
                this.saveQuoteData.BidVolume4 != quote.BidVolume4 ||
                this.saveQuoteData.BidVolume5 != quote.BidVolume5 ||
                this.saveQuoteData.BidVolume6 != quote.BidVolume6 ||
                this.saveQuoteData.BidVolume7 != quote.BidVolume7 ||
                this.saveQuoteData.BidVolume8 != quote.BidVolume8 ||
                this.saveQuoteData.BidVolume9 != quote.BidVolume9 ||
                this.saveQuoteData.TradingPrice != quote.TradingPrice ||
                this.saveQuoteData.YClosedPrice != quote.YClosedPrice ||
                this.saveQuoteData.TradeQuantity != quote.TradeQuantity ||
                this.saveQuoteData.LowerLimitPrice != quote.LowerLimitPrice ||
                this.saveQuoteData.UpperLimitPrice != quote.UpperLimitPrice)
            {
                // FlagOfBuySell is absent from this copy as well, matching the comparison above.
                this.saveQuoteData.Symbol = quote.Symbol;
                this.saveQuoteData.Change = quote.Change;
                this.saveQuoteData.HighPrice = quote.HighPrice;
                this.saveQuoteData.LowPrice = quote.LowPrice;
                this.saveQuoteData.OpeningPrice = quote.OpeningPrice;
                this.saveQuoteData.ReferencePrice = quote.ReferencePrice;
                this.saveQuoteData.TradeVolume = quote.TradeVolume;
                this.saveQuoteData.Ask = quote.Ask;
                this.saveQuoteData.Ask1 = quote.Ask1;
                this.saveQuoteData.Ask2 = quote.Ask2;
                this.saveQuoteData.Ask3 = quote.Ask3;
                this.saveQuoteData.Ask4 = quote.Ask4;
                this.saveQuoteData.Ask5 = quote.Ask5;
                this.saveQuoteData.Ask6 = quote.Ask6;
                this.saveQuoteData.Ask7 = quote.Ask7;
                this.saveQuoteData.Ask8 = quote.Ask8;
                this.saveQuoteData.Ask9 = quote.Ask9;
                this.saveQuoteData.Bid = quote.Bid;
                this.saveQuoteData.Bid1 = quote.Bid1;
                this.saveQuoteData.Bid2 = quote.Bid2;
                this.saveQuoteData.Bid3 = quote.Bid3;
                this.saveQuoteData.Bid4 = quote.Bid4;
                this.saveQuoteData.Bid5 = quote.Bid5;
                this.saveQuoteData.Bid6 = quote.Bid6;
                this.saveQuoteData.Bid7 = quote.Bid7;
                this.saveQuoteData.Bid8 = quote.Bid8;
                this.saveQuoteData.Bid9 = quote.Bid9;
                this.saveQuoteData.AskVolume = quote.AskVolume;
                this.saveQuoteData.AskVolume1 = quote.AskVolume1;
                this.saveQuoteData.AskVolume2 = quote.AskVolume2;
                this.saveQuoteData.AskVolume3 = quote.AskVolume3;
                this.saveQuoteData.AskVolume4 = quote.AskVolume4;
                this.saveQuoteData.AskVolume5 = quote.AskVolume5;
                this.saveQuoteData.AskVolume6 = quote.AskVolume6;
                this.saveQuoteData.AskVolume7 = quote.AskVolume7;
                this.saveQuoteData.AskVolume8 = quote.AskVolume8;
                this.saveQuoteData.AskVolume9 = quote.AskVolume9;
                this.saveQuoteData.BidVolume = quote.BidVolume;
                this.saveQuoteData.BidVolume1 = quote.BidVolume1;
                this.saveQuoteData.BidVolume2 = quote.BidVolume2;
                this.saveQuoteData.BidVolume3 = quote.BidVolume3;
                this.saveQuoteData.BidVolume4 = quote.BidVolume4;
                this.saveQuoteData.BidVolume5 = quote.BidVolume5;
                this.saveQuoteData.BidVolume6 = quote.BidVolume6;
                this.saveQuoteData.BidVolume7 = quote.BidVolume7;
                this.saveQuoteData.BidVolume8 = quote.BidVolume8;
                this.saveQuoteData.BidVolume9 = quote.BidVolume9;
                this.saveQuoteData.TradingPrice = quote.TradingPrice;
                this.saveQuoteData.YClosedPrice = quote.YClosedPrice;
                this.saveQuoteData.TradeQuantity = quote.TradeQuantity;
                this.saveQuoteData.LowerLimitPrice = quote.LowerLimitPrice;
                this.saveQuoteData.UpperLimitPrice = quote.UpperLimitPrice;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新欄位列表中所有單位價格.
        /// </summary>
        private void UpdateListPriceUnit(long centerPrice, string symbol)
        {
            // Rebuilds every row's Price and PriceLong from centerPrice, a long scaled by 10^10.
            // There are three cases: below the lower limit, above the upper limit, or in between.
            // Afterwards the trade-price and alert passes run over the new prices.
            try
            {
                // Loop bounds use the actual row count, while the center row comes from
                // nGridDataCount, so the two are expected to agree.
                int nDataCount = Listdata.Count();

                // A sentinel center price changes no rows and leaves isFirstSetPrice as it was.
                if (centerPrice == long.MinValue)
                {
                    return;
                }
                // Cleared only once a usable center price has arrived.
                isFirstSetPrice = false;

                long price = centerPrice;

                // long.MinValue stands for "no limit known". The later range checks test for it
                // before comparing.
                decimal iLowPrice = long.MinValue;
                decimal iUpPrice = long.MinValue;

                string sPrice = "";

                int centerRow;
                long lPrice;

                // A '/' in either limit string sends both limits through Util.ConvertToTrade,
                // which yields the scaled long form. Dividing by 10^10 gives the plain decimal
                // used in the comparisons.
                if (strUpperLimitPrice.IndexOf("/") >= 0 || strLowerLimitPrice.IndexOf("/") >= 0)
                {
                    long ll = Util.ConvertToTrade(this.strSymbol, strUpperLimitPrice);
                    lPrice = Util.ConvertToTrade(this.strSymbol, strLowerLimitPrice);
                    iUpPrice = (decimal)ll / 10000000000;
                    iLowPrice = (decimal)lPrice / 10000000000;
                }
                else
                {
                    // For a plain number such as "12.5", iLowPrice becomes 12.5 and lPrice becomes
                    // 125000000000. A parse failure makes lPrice long.MinValue.
                    lPrice = decimal.TryParse(strLowerLimitPrice, out iLowPrice) ? (long)(iLowPrice * 10000000000) : long.MinValue;
                    if (lPrice == long.MinValue)
                    {
                        // decimal.TryParse leaves 0 in the out value on failure. Resetting it to
                        // the sentinel stops an unreadable limit from acting as a lower bound of
                        // zero.
                        iLowPrice = long.MinValue;
                    }
                    if (decimal.TryParse(strUpperLimitPrice, out iUpPrice))
                    {
                        long l = (long)(iUpPrice * 10000000000);
                    }
                    else
                    {
                        // Same reset for the upper limit, so a failed parse disables the upper
                        // bound instead of making it 0.
                        iUpPrice = long.MinValue;
                    }
                }

                var v = Util.ConvertToDisplay2(this.strSymbol, price, true);

                //取得商品資訊.
                Util.InstrumentInfo pInstrumentInfo = Util.GetInstrumentInfo(symbol);
                // d1 is the number of decimals passed to ConvertToDisplay2. It stays -1 when the
                // instrument's TickSize cannot be parsed.
                int d1 = -1;
                decimal iTickSize = 0;

                // For a TickSize of "0.05" the string is "0.05" and the dot sits at index 1, so d1
                // = 4 - 1 - 1 = 2. A whole tick such as "1" gives d1 = 0.
                if (Decimal.TryParse(pInstrumentInfo.TickSize, out iTickSize))
                {
                    string sTickSize = iTickSize.ToString();
                    if (sTickSize.IndexOf('.') > 0)
                    {
                        d1 = sTickSize.Length - sTickSize.IndexOf('.') - 1;
                    }
                    else
                    {
                        d1 = 0;
                    }
                }

                //中心價目前為陣列中間位置.
                if (nGridDataCount % 2 == 0)
                {
                    // With 20 rows this gives 10 and, after the step below, index 9. With 21 rows
                    // it gives 11 and index 10, the exact middle.
                    centerRow = nGridDataCount / 2;
                }
                else
                {
                    centerRow = (nGridDataCount + 1) / 2;
                }

                // Converts the one-based middle to a zero-based index into Listdata.
                centerRow = centerRow - 1;

                GetBidAskMaxMinPrice();

                // Unscales the center price so it can be compared with the decimal limits.
                decimal currentPrice = ((decimal)price / 10000000000);
                // A center below the lower limit pins the lower limit to the center row. If no
                // lower limit was parsed, iLowPrice is long.MinValue and this test is false.
                if (currentPrice < iLowPrice)
                {
                    // The lower limit string is converted, not the center price, so the center row
                    // shows the limit exactly as it was given.
                    long lLowPrice = Util.ConvertToTrade(this.strSymbol, strLowerLimitPrice);

                    Listdata[centerRow].Price = strLowerLimitPrice;
                    Listdata[centerRow].PriceLong = lLowPrice;

                    // Rows above the center take successive GetUpPrice results. i moves only after
                    // a level passes CheckCompressLevel, so skipped levels leave no empty rows.
                    for (int i = centerRow - 1; i >= 0; )
                    {
                        lLowPrice = GetUpPrice(symbol, lLowPrice, 1);
                        if (!CheckCompressLevel(lLowPrice))
                            continue;
                        sPrice = Util.ConvertToDisplay2(symbol, lLowPrice, true, d1);
                        Listdata[i].Price = sPrice;
                        Listdata[i].PriceLong = lLowPrice;
                        --i;
                    }

                    // Rows under the center are blanked because nothing is shown beneath the lower
                    // limit.
                    for (int i = centerRow + 1; i < nDataCount; ++i)
                    {
                        Listdata[i].Price = "";
                        Listdata[i].PriceLong = long.MinValue;
                    }
                }
                else if (iUpPrice != long.MinValue && currentPrice > iUpPrice)
                {
                    // A center above a known upper limit pins the upper limit to the center row
                    // and mirrors the lower-limit case.
                    long lHighPrice = Util.ConvertToTrade(this.strSymbol, strUpperLimitPrice);

                    Listdata[centerRow].Price = strUpperLimitPrice;
                    Listdata[centerRow].PriceLong = lHighPrice;
                    // Rows above the center are blanked, since no price above the upper limit is
                    // listed.
                    for (int i = centerRow - 1; i >= 0; --i)
                    {
                        Listdata[i].Price = "";
                        Listdata[i].PriceLong = long.MinValue;
                    }

                    // Rows below the center take successive GetDownPrice results, again skipping
                    // levels that fail CheckCompressLevel without advancing i.
                    for (int i = centerRow + 1; i < nDataCount; )
                    {
                        lHighPrice = GetDownPrice(symbol, lHighPrice, 1);
                        if (!CheckCompressLevel(lHighPrice))
                            continue;
                        sPrice = Util.ConvertToDisplay2(symbol, lHighPrice, true, d1);
                        Listdata[i].Price = sPrice;
                        Listdata[i].PriceLong = lHighPrice;
                        ++i;
                    }
                }
                else
                {
                    // centerRow is 0 when nGridDataCount is 1 or 2, so this in-range refill only
                    // runs for grids of three or more rows. Smaller grids keep their old rows.
                    if (centerRow > 0)
                    {
                        // The counter includes skipped levels, so after 1000 GetUpPrice steps the
                        // walk stops and any rows not yet reached keep their previous contents.
                        int nRecursiveCount = 0;

                        // The center row shows the center price itself, formatted with the
                        // tick-size decimals.
                        Listdata[centerRow].Price = Util.ConvertToDisplay2(symbol, price, true, d1);
                        Listdata[centerRow].PriceLong = price;
                        // p is a separate cursor, which leaves price at the center value for the
                        // downward walk.
                        long p = price;
                        for (int i = centerRow - 1; i >= 0; )
                        {
                            nRecursiveCount++;
                            if (nRecursiveCount > 1000)
                            {
                                break;
                            }

                            // Each step takes the GetUpPrice result from the previous level, so
                            // row 0 ends up furthest from the center.
                            p = GetUpPrice(symbol, p, 1);

                            sPrice = Util.ConvertToDisplay2(symbol, p, true, d1);

                            decimal dPrice = (decimal)p / 10000000000;

                            // A level rejected by CheckCompressLevel is dropped without using up a
                            // row. It still counts toward the 1000-step cap.
                            if (!CheckCompressLevel(p))
                                continue;

                            // A level outside a known limit becomes a blank row. For example, with
                            // an upper limit of 12.5, a step to 12.6 writes "" and long.MinValue.
                            // The walk keeps going, so the remaining rows above are blanked too.
                            if (dPrice == long.MinValue ||
                                (iUpPrice != long.MinValue && dPrice > iUpPrice) ||
                                (iLowPrice != long.MinValue && dPrice < iLowPrice))
                            {
                                Listdata[i].Price = "";
                                Listdata[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                Listdata[i].Price = sPrice;
                                Listdata[i].PriceLong = p;
                            }
                            // Moves up one row only after a level has been accepted.
                            --i;
                        }

                        // The downward walk starts again from the center, and its step counter is
                        // reset.
                        price = centerPrice;
                        nRecursiveCount = 0;
                        for (int i = centerRow + 1; i <= nDataCount - 1; )
                        {
                            nRecursiveCount++;
                            if (nRecursiveCount > 1000)
                            {
                                break;
                            }

                            // Rows below the center take successive GetDownPrice results.
                            price = GetDownPrice(symbol, price, 1);

                            sPrice = Util.ConvertToDisplay2(symbol, price, true, d1);

                            decimal dPrice = (decimal)price / 10000000000;

                            if (!CheckCompressLevel(price))
                                continue;

                            // Same limit test as the upward walk, so levels below a known lower
                            // limit leave blank rows.
                            if (dPrice == long.MinValue ||
                                (iUpPrice != long.MinValue && dPrice > iUpPrice) ||
                                (iLowPrice != long.MinValue && dPrice < iLowPrice))
                            {
                                Listdata[i].Price = "";
                                Listdata[i].PriceLong = long.MinValue;
                            }
                            else
                            {
                                Listdata[i].Price = sPrice;
                                Listdata[i].PriceLong = price;
                            }
                            // Moves down one row only after a level has been accepted.
                            ++i;
                        }
                    }
                }

                // Order matters here: both passes match quote values against the PriceLong values
                // just written, so they must run after the refill.
                UpdateListTradePrice();

                UpdateAlert();
            }
            catch(Exception ex)
            {
                // Exceptions are logged with the message and stack trace and then swallowed, which
                // can leave rows partly refilled.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }   
        }

        /// <summary>
        /// Sets each row's Alert text, TradeQuantity, FlagOfBuySell and Color_AlertHighlight. The
        /// trade quantity at the trading price comes first; otherwise markers for open, high, low
        /// and prior-day values appear, and then user alerts for the symbol.
        /// </summary>
        private void UpdateAlert()
        {
            try
            {
                for (int i = 0; i < Listdata.Count; i++)
                {
                    // Blank rows from the price refill get every alert field reset and take no
                    // markers.
                    if (Listdata[i].PriceLong == long.MinValue)
                    {
                        Listdata[i].Alert = "";
                        Listdata[i].TradeQuantity = 0;
                        Listdata[i].FlagOfBuySell = 0;
                        Listdata[i].Color_AlertHighlight = 0;
                        continue;
                    }

                    // Stays true unless a marker or a user alert is written for this row.
                    bool AlertIsEmpty = true;


                    // Only the row whose scaled price equals tradingPrice shows a trade quantity.
                    // Which quantity it shows depends on m_flagOfBuySell.
                    if (Listdata[i].PriceLong == tradingPrice)
                    {
                        // Flag 2 shows m_askQuantity with highlight code 75.
                        if (m_flagOfBuySell == 2) //Ask
                        {
                            Listdata[i].Alert = m_askQuantity.ToString();
                            Listdata[i].TradeQuantity = m_askQuantity;
                            Listdata[i].FlagOfBuySell = m_flagOfBuySell;
                            Listdata[i].Color_AlertHighlight = 75;
                        }
                        else if (m_flagOfBuySell == 1) //Bid
                        {
                            // Flag 1 shows m_bidQuantity with highlight code 76.
                            Listdata[i].Alert = m_bidQuantity.ToString();
                            Listdata[i].TradeQuantity = m_bidQuantity;
                            Listdata[i].FlagOfBuySell = m_flagOfBuySell;
                            Listdata[i].Color_AlertHighlight = 76;
                        }
                        else
                        {
                            // Any other flag leaves the trading-price row without a quantity, so
                            // markers may apply to it below.
                            Listdata[i].Alert = "";
                            Listdata[i].TradeQuantity = 0;
                            Listdata[i].FlagOfBuySell = 0;
                            Listdata[i].Color_AlertHighlight = 0;
                        }
                    }
                    else
                    {
                        // Rows away from the trading price are reset before markers are
                        // considered.
                        Listdata[i].Alert = "";
                        Listdata[i].TradeQuantity = 0;
                        Listdata[i].FlagOfBuySell = 0;
                        Listdata[i].Color_AlertHighlight = 0;
                    }

                    // A non-zero quantity wins, so the markers and user alerts below never replace
                    // it. An Alert of "0" does not count and falls through.
                    if (!string.IsNullOrEmpty(Listdata[i].Alert) && Listdata[i].Alert != "0")
                        continue;

                    // Each enabled marker ("1" in its setting) overwrites the one before it. If a
                    // row equals both the high and yesterday's close and both are enabled, the row
                    // shows the YC text.
                    if (AlertShowOpen == "1" && Listdata[i].PriceLong == this.openingPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k12", "Open").ToString();
                        AlertIsEmpty = false;
                    }

                    if (AlertShowHigh == "1" && Listdata[i].PriceLong == this.highPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k13", "H").ToString();
                        AlertIsEmpty = false;
                    }

                    if (AlertShowLow == "1" && Listdata[i].PriceLong == this.lowPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k14", "L").ToString();
                        AlertIsEmpty = false;
                    }

                    if (AlertShowYClose == "1" && Listdata[i].PriceLong == this.yClosedPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k15", "YC").ToString();
                        AlertIsEmpty = false;
                    }

                    if (AlertShowYHigh == "1" && Listdata[i].PriceLong == this.yHighPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k16", "YH").ToString();
                        AlertIsEmpty = false;
                    }

                    if (AlertShowYLow == "1" && Listdata[i].PriceLong == this.yLowPrice)
                    {
                        Listdata[i].Alert = Func.GetResource("SetPageAdvanced6.k17", "YL").ToString();
                        AlertIsEmpty = false;
                    }

                    // A user alert saved for this symbol at exactly this PriceLong overrides every
                    // built-in marker.
                    if (dict_symbol_alert.ContainsKey(this.strSymbol))
                    {
                        if (dict_symbol_alert[this.strSymbol].ContainsKey(Listdata[i].PriceLong))
                        {
                            Listdata[i].Alert = dict_symbol_alert[this.strSymbol][Listdata[i].PriceLong];
                            AlertIsEmpty = false;
                        }
                    }

                    // Clears leftover text when no marker applied. For example, a trading-price
                    // row with an ask quantity of 0 had Alert "0", and it ends up empty.
                    if (AlertIsEmpty)
                    {
                        Listdata[i].Alert = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so rows after the failing one keep their
                // earlier alert values.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
