/*
 * Edits the order legs of a strategy grid, one row at a time. Each control carries its OrderData
 * leg in Tag, and each handler writes Side, IndexCallPut, Qty, StopPrice, LimitPrice, OrderType or
 * IsAnalysis back to that leg. Quantity edits follow QtyIncrement and Common.scenarioType, and
 * price edits step through QuasaVan.Util.GetPriceByTick. The three popups (floatingTip2,
 * floatingTipStopPrice, floatingTipPrice) share one order of calls: a list button fills the rows
 * and stores the leg in the popup's Tag, then a row click reads the shown text back, writes it to
 * that stored leg and closes the popup. Every handler logs exceptions through Func.SystemLogger
 * and returns normally instead of rethrowing.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as a toggle rather than a list: the drop-down is closed at once and IndexCallPut
        /// flips between 0 and 1. Any value other than 0 becomes 0.
        /// </summary>
        private void ComboBox_DropDownOpened_1(object sender, EventArgs e)
        {
            try
            {
                // If the handler runs for something that is not a ComboBox, comboBox is null and
                // the next line throws; the catch below logs it and the leg is left unchanged.
                ComboBox comboBox = sender as ComboBox;
                // Closing the drop-down first means its list is never shown, so the gesture that
                // opens it acts as a click that flips the value.
                comboBox.IsDropDownOpen = false;
                // Tag holds this row's leg. When Tag is missing or is not an OrderData, the toggle
                // does nothing and no error is logged.
                if (comboBox.Tag != null)
                {
                    OrderData orderData = comboBox.Tag as OrderData;
                    if (orderData != null)
                    {
                        if (orderData.IndexCallPut == 0)
                        {
                            // Example: a leg at 0 becomes 1, a leg at 1 becomes 0, and a leg at 2
                            // also becomes 0, because only an exact 0 leads to 1.
                            orderData.IndexCallPut = 1;
                        }
                        else
                        {
                            orderData.IndexCallPut = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are joined into one logged entry; the event then
                // returns normally, so the grid stays usable after a failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same toggle for Side, switching between 1 and 2; any value other than 1 becomes 1.
        /// </summary>
        private void ComboBox_DropDownOpened_2(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                // Closed at once for the same reason as the IndexCallPut toggle above: opening the
                // drop-down is the click.
                comboBox.IsDropDownOpen = false;
                if (comboBox.Tag != null)
                {
                    OrderData orderData = comboBox.Tag as OrderData;
                    if (orderData != null)
                    {
                        // The price lists below centre on Ask when Side is 1 and on Bid otherwise,
                        // so flipping Side also changes which quote those lists are built around.
                        if (orderData.Side == 1)
                        {
                            // Example: Side 1 becomes 2. Side 2, or any other value such as 0,
                            // becomes 1.
                            orderData.Side = 2;
                        }
                        else
                        {
                            orderData.Side = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Swallowing wheel and key input keeps these toggle combos from changing by scrolling or
        /// arrow keys.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Marking the preview event handled stops it before the ComboBox's own handling, so
            // scrolling over a toggle combo cannot move its selection.
            e.Handled = true;
        }

        /// <summary>
        /// Swallows every key, not only the arrows, so a toggle combo cannot be changed or typed
        /// into from the keyboard at all.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The body is empty, so nothing here changes any leg when this drop-down opens.
        /// </summary>
        private void ComboBox_DropDownOpened_3(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Normalizes a leg's quantity after each edit; the handler detaches itself while it runs
        /// so that setting Qty, which may rewrite the bound text, does not re-enter it.
        /// </summary>
        private void text_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast and the Tag checks run before the try, so a sender that is not a TextBox
            // throws out of this handler without being logged.
            TextBox tb = sender as TextBox;
            if (tb.Tag == null)
            {
                return;
            }
            // Returning here happens before the handler detaches itself, so there is nothing to
            // reattach on these early exits.
            OrderData r = tb.Tag as OrderData;
            if (r == null)
            {
                return;
            }
            // Unsubscribed before any change to Qty and resubscribed after the try/catch, so the
            // handler is reattached even when an exception is logged.
            tb.TextChanged -= text_qty_TextChanged;
            try
            {
                int i = 0;
                // Text that fails to parse, including empty text, leaves i at 0, which is treated
                // the same as a typed zero below.
                int.TryParse(tb.Text, out i);
                // With scenarioType 1 a zero quantity is not allowed: it becomes one QtyIncrement.
                // Other scenarios allow zero and only stop negatives.
                if (Common.scenarioType == 1)
                {
                    // Only the zero case is rewritten under scenarioType 1. A positive typed value
                    // such as 7 with increment 5 is left as typed and is not rounded to a
                    // multiple.
                    if (i == 0)
                    {
                        // Starts from exactly one increment; with increment 5, i becomes 5 here.
                        i = r.QtyIncrement;
                        // With increment 1 every integer is already a multiple, so the rounding
                        // and the clamp are skipped and i stays 1.
                        if (r.QtyIncrement != 1)
                        {
                            // Rounds to the nearest multiple of QtyIncrement, halves away from
                            // zero. For example, with increment 5, a value of 12 gives 12/5 = 2.4,
                            // which rounds to 2, so 10; a value of 13 gives 2.6, which rounds to
                            // 3, so 15. Here i already equals the increment, so this results in
                            // the increment itself.
                            i = ((int)Math.Round((double)i / (double)r.QtyIncrement, 0, MidpointRounding.AwayFromZero)) * r.QtyIncrement;
                            // Clamps to at least one increment under scenarioType 1.
                            if (Common.scenarioType == 1 && i <= r.QtyIncrement)
                            {
                                i = r.QtyIncrement;
                            }
                        }
                        // Qty is written only for a typed or unparsed zero. Under scenarioType 1
                        // any other value, including a negative one such as -3, leaves Qty as it
                        // was.
                        r.Qty = i;
                    }
                }
                else
                {
                    // Outside scenarioType 1 only negatives are corrected: -3 becomes 0, while 0
                    // and every positive value stay as typed.
                    if (i < 0)
                    {
                        r.Qty = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            tb.TextChanged += text_qty_TextChanged;
        }

        /// <summary>
        /// Steps a leg's quantity by QtyIncrement per spin. The floor is one increment under
        /// scenarioType 1 and zero otherwise, and any value at or below the floor is reset to it on
        /// a downward spin.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // A sender that is not a ButtonSpinner gives null here and the Tag read throws;
                // the catch logs it and Qty is left unchanged.
                ButtonSpinner bs = sender as ButtonSpinner;
                if (bs.Tag == null)
                {
                    return;
                }
                OrderData r = bs.Tag as OrderData;
                if (r == null)
                {
                    return;
                }
                // The step is one increment in the spin direction, for example +5 or -5 with
                // increment 5. An increment of 0 makes every spin a no-op step.
                int switchQty = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    switchQty = r.QtyIncrement;
                }
                else
                {
                    switchQty = -r.QtyIncrement;
                }

                // The scenario check picks the floor before the step is applied; only the current
                // value is compared with the floor, not the value after the step.
                if (Common.scenarioType == 1)
                {
                    // A downward spin at or below one increment pins Qty to the increment instead
                    // of subtracting, so Qty never drops below it from here.
                    if (r.Qty <= r.QtyIncrement && switchQty < 0)
                    {
                        // Example: with increment 5, Qty 5 spun down stays 5, and a typed Qty of 3
                        // spun down becomes 5, so a downward spin can raise a value that was under
                        // the floor.
                        r.Qty = r.QtyIncrement;
                        return;
                    }
                }
                else
                {
                    if (r.Qty <= 0 && switchQty < 0)
                    {
                        // Example: Qty 0 spun down stays 0, and a negative Qty spun down is lifted
                        // back to 0.
                        r.Qty = 0;
                        return;
                    }
                }
                // Upward spins are not capped here; the value is only bounded by int.
                r.Qty += switchQty;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Moves the stop price one tick up or down through the symbol's tick table. An unparsable
        /// StopPrice starts from 0.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // The spin direction becomes a signed count of one tick, which GetPriceByTick
                // takes as its third argument.
                int switchDirection = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    switchDirection = 1;
                }
                else
                {
                    switchDirection = -1;
                }

                // The direction is worked out before the sender is checked, but nothing is written
                // unless the Tag holds an OrderData.
                ButtonSpinner bs = sender as ButtonSpinner;
                if (bs.Tag == null)
                {
                    return;
                }
                OrderData r = bs.Tag as OrderData;
                if (r == null)
                {
                    return;
                }
                decimal orderprice = 0;
                // StopPrice is kept as text on the leg, so it is parsed here on every spin instead
                // of being held as a number.
                decimal.TryParse(r.StopPrice, out orderprice);


                // The leg's Symbol, the current price and the signed tick count are passed in, and
                // the new price comes back as a decimal.
                decimal newPrice = QuasaVan.Util.GetPriceByTick(r.Symbol, orderprice, switchDirection);
                // A non-positive result is discarded, so the stop price keeps its old value rather
                // than going to zero or below.
                if (newPrice > 0)
                {
                    // Stored with decimal.ToString(), so the text follows the current culture and
                    // the decimal's scale. The string matches in the price lists rely on this text
                    // matching the quote strings.
                    r.StopPrice = newPrice.ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same tick stepping as the stop price, applied to LimitPrice; non-positive results are
        /// ignored.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // Same direction mapping as the stop-price spinner: +1 for up, -1 for down.
                int switchDirection = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    switchDirection = 1;
                }
                else
                {
                    switchDirection = -1;
                }

                ButtonSpinner bs = sender as ButtonSpinner;
                if (bs.Tag == null)
                {
                    return;
                }
                // Without a leg in Tag the spin is ignored and no error is logged.
                OrderData r = bs.Tag as OrderData;
                if (r == null)
                {
                    return;
                }
                decimal orderprice = 0;
                // LimitPrice is text. Empty or unparsable text steps from 0, so the first spin up
                // gives one tick above zero.
                decimal.TryParse(r.LimitPrice, out orderprice);


                decimal newPrice = QuasaVan.Util.GetPriceByTick(r.Symbol, orderprice, switchDirection);
                // A result of zero or below leaves LimitPrice as it was, so a downward spin at the
                // lowest tick has no effect.
                if (newPrice > 0)
                {
                    // Written back as decimal text in the same form the price list later compares
                    // against the Bid and Ask strings.
                    r.LimitPrice = newPrice.ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills the quantity pick-list before opening it; each entry's Tag holds a multiplier and
        /// the shown quantity is that multiplier times the leg's QtyIncrement. For example, Tag "3"
        /// with increment 5 shows 15.
        /// </summary>
        private void btn_qtyList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button bs = sender as Button;
                // The anchor is set on every click, before the IsOpen check.
                floatingTip2.PlacementTarget = bs;
                // The button's Tag must hold an OrderData. Otherwise reading QtyIncrement below
                // throws, the exception is logged, and the popup stays closed.
                OrderData od = bs.Tag as OrderData;
                // Clicking while the popup is open only moves its anchor; the list is rebuilt only
                // on the next open.
                if (!floatingTip2.IsOpen)
                {
                    // Each text_qtyN Tag must be integer text. For example, Tag "10" with
                    // increment 1 shows 10 and with increment 5 shows 50. A non-integer Tag throws
                    // before the popup opens.
                    text_qty1.Text = (int.Parse(text_qty1.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty2.Text = (int.Parse(text_qty2.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty3.Text = (int.Parse(text_qty3.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty4.Text = (int.Parse(text_qty4.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty5.Text = (int.Parse(text_qty5.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty6.Text = (int.Parse(text_qty6.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty7.Text = (int.Parse(text_qty7.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty8.Text = (int.Parse(text_qty8.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty9.Text = (int.Parse(text_qty9.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty10.Text = (int.Parse(text_qty10.Tag.ToString()) * od.QtyIncrement).ToString();
                    text_qty11.Text = (int.Parse(text_qty11.Tag.ToString()) * od.QtyIncrement).ToString();
                    // The popup opens only after all eleven rows are filled, so it never shows
                    // quantities left from another leg's increment.
                    floatingTip2.IsOpen = true;
                    // The leg is stored on the popup so the pick handler knows which OrderData to
                    // update.
                    floatingTip2.Tag = od;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds the stop-price pick-list: the centre is the ask for a buy (Side 1) and the bid
        /// otherwise, with five tick steps above and five below.
        /// </summary>
        private void btn_stopPriceList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a Button makes this line throw; the exception is logged and
                // no list opens.
                Button bs = sender as Button;
                floatingTipStopPrice.PlacementTarget = bs;
                OrderData od = bs.Tag as OrderData;
                if (!floatingTipStopPrice.IsOpen)
                {
                    // Unlike the quantity list, this popup opens before its rows are built. If a
                    // later step throws, it stays open with only the rows set so far.
                    floatingTipStopPrice.IsOpen = true;
                    PriceListData prd = new PriceListData();
                    // A fresh PriceListData per open, so colour and volume marks from an earlier
                    // open do not carry over.
                    floatingTipStopPrice.DataContext = prd;

                    string price = "";
                    // The centre is the opposite quote for each side: a buy leg (Side 1) starts
                    // from the ask and any other Side starts from the bid.
                    if (od.Side == 1)
                    {
                        price = od.Ask;
                    }
                    else
                    {
                        price = od.Bid;
                    }
                    // The centre goes into prd.LimitPrice even in the stop-price list.
                    prd.LimitPrice = price;
                    decimal decprice = 0;
                    // An unparsable quote gives a centre of 0, and the ladder is then built from
                    // 0.
                    decimal.TryParse(price, out decprice);
                    // Up rows are i ticks above the centre for i from 1 to 5, so uplist[0] is one
                    // tick up and uplist[4] is five ticks up.
                    List<string> uplist = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        decimal pprice = QuasaVan.Util.GetPriceByTick(od.Symbol, decprice, i);
                        uplist.Add(pprice.ToString());
                    }
                    // The list order here is reused below for the colour and volume matches, so
                    // uplist[k] and UpPrice(k+1) must refer to the same row.
                    prd.UpPrice1 = uplist[0];
                    prd.UpPrice2 = uplist[1];
                    prd.UpPrice3 = uplist[2];
                    prd.UpPrice4 = uplist[3];
                    prd.UpPrice5 = uplist[4];

                    // Down rows use -i ticks, so dwplist[0] is one tick below the centre and
                    // dwplist[4] is five ticks below.
                    List<string> dwplist = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        decimal pprice = QuasaVan.Util.GetPriceByTick(od.Symbol, decprice, -i);
                        dwplist.Add(pprice.ToString());
                    }
                    // DownPrice1 is the row closest to the centre, matching dwplist[0] in the
                    // matches below.
                    prd.DownPrice1 = dwplist[0];
                    prd.DownPrice2 = dwplist[1];
                    prd.DownPrice3 = dwplist[2];
                    prd.DownPrice4 = dwplist[3];
                    prd.DownPrice5 = dwplist[4];


                    // Rows showing "-" or a negative price are collapsed. These are the Border
                    // rows of the stop-price list that hold the text_stopPrice_* elements.
                    if (prd.UpPrice1 == "-" || (decimal.Parse(prd.UpPrice1) < 0))
                    {
                        ((Border)text_stopPrice_u1.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_u1.Parent).Visibility = Visibility.Visible;
                    }
                    // Each row is tested on its own, so hiding one row does not hide its
                    // neighbours. A valid value sets Visible again, which undoes a collapse from
                    // an earlier open.
                    if (prd.UpPrice2 == "-" || (decimal.Parse(prd.UpPrice2) < 0))
                    {
                        ((Border)text_stopPrice_u2.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_u2.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice3 == "-" || (decimal.Parse(prd.UpPrice3) < 0))
                    {
                        ((Border)text_stopPrice_u3.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_u3.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice4 == "-" || (decimal.Parse(prd.UpPrice4) < 0))
                    {
                        ((Border)text_stopPrice_u4.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_u4.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice5 == "-" || (decimal.Parse(prd.UpPrice5) < 0))
                    {
                        ((Border)text_stopPrice_u5.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_u5.Parent).Visibility = Visibility.Visible;
                    }

                    // The row's Parent must be a Border. If the cast fails, the exception is
                    // logged and the remaining rows, colours and volumes are not set for this
                    // open.
                    if (prd.DownPrice1 == "-" || (decimal.Parse(prd.DownPrice1) < 0))
                    {
                        ((Border)text_stopPrice_d1.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_d1.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice2 == "-" || (decimal.Parse(prd.DownPrice2) < 0))
                    {
                        ((Border)text_stopPrice_d2.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_d2.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice3 == "-" || (decimal.Parse(prd.DownPrice3) < 0))
                    {
                        ((Border)text_stopPrice_d3.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_d3.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice4 == "-" || (decimal.Parse(prd.DownPrice4) < 0))
                    {
                        ((Border)text_stopPrice_d4.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_d4.Parent).Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice5 == "-" || (decimal.Parse(prd.DownPrice5) < 0))
                    {
                        ((Border)text_stopPrice_d5.Parent).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ((Border)text_stopPrice_d5.Parent).Visibility = Visibility.Visible;
                    }


                    // Highlights at most one row matching the last trade; the comparison is string
                    // equality, so the formatting must match TradingPrice exactly.
                    if (uplist[0] == od.TradingPrice)
                    {
                        // Colour flags are only ever set to 1 and never cleared here; that works
                        // because prd is created fresh on each open.
                        prd.ColorUpPrice1 = 1;
                    }
                    else if (uplist[1] == od.TradingPrice)
                    {
                        prd.ColorUpPrice2 = 1;
                    }
                    else if (uplist[2] == od.TradingPrice)
                    {
                        prd.ColorUpPrice3 = 1;
                    }
                    else if (uplist[3] == od.TradingPrice)
                    {
                        prd.ColorUpPrice4 = 1;
                    }
                    else if (uplist[4] == od.TradingPrice)
                    {
                        prd.ColorUpPrice5 = 1;
                    }
                    else if (dwplist[0] == od.TradingPrice)
                    {
                        prd.ColorDownPrice1 = 1;
                    }
                    else if (dwplist[1] == od.TradingPrice)
                    {
                        prd.ColorDownPrice2 = 1;
                    }
                    else if (dwplist[2] == od.TradingPrice)
                    {
                        prd.ColorDownPrice3 = 1;
                    }
                    else if (dwplist[3] == od.TradingPrice)
                    {
                        prd.ColorDownPrice4 = 1;
                    }
                    else if (dwplist[4] == od.TradingPrice)
                    {
                        prd.ColorDownPrice5 = 1;
                    }

                    // Shows the bid volume beside the row whose text equals the bid; only the
                    // first match is set.
                    if (uplist[0] == od.Bid)
                    {
                        // Example: if the bid text equals the row two ticks below the centre,
                        // DownVolume2 gets BidVolume. The centre row itself is not in uplist or
                        // dwplist, so its volume is set only through LimitVolume.
                        prd.UpVolume1 = od.BidVolume.ToString();
                    }
                    else if (uplist[1] == od.Bid)
                    {
                        prd.UpVolume2 = od.BidVolume.ToString();
                    }
                    else if (uplist[2] == od.Bid)
                    {
                        prd.UpVolume3 = od.BidVolume.ToString();
                    }
                    else if (uplist[3] == od.Bid)
                    {
                        prd.UpVolume4 = od.BidVolume.ToString();
                    }
                    else if (uplist[4] == od.Bid)
                    {
                        prd.UpVolume5 = od.BidVolume.ToString();
                    }
                    else if (dwplist[0] == od.Bid)
                    {
                        prd.DownVolume1 = od.BidVolume.ToString();
                    }
                    else if (dwplist[1] == od.Bid)
                    {
                        prd.DownVolume2 = od.BidVolume.ToString();
                    }
                    else if (dwplist[2] == od.Bid)
                    {
                        prd.DownVolume3 = od.BidVolume.ToString();
                    }
                    else if (dwplist[3] == od.Bid)
                    {
                        prd.DownVolume4 = od.BidVolume.ToString();
                    }
                    else if (dwplist[4] == od.Bid)
                    {
                        prd.DownVolume5 = od.BidVolume.ToString();
                    }

                    // Applied after the bid pass, so if bid and ask print the same row the ask
                    // volume wins.
                    if (uplist[0] == od.Ask)
                    {
                        // Overwrites a bid volume written to the same row by the pass above, as
                        // the comment above notes.
                        prd.UpVolume1 = od.AskVolume.ToString();
                    }
                    else if (uplist[1] == od.Ask)
                    {
                        prd.UpVolume2 = od.AskVolume.ToString();
                    }
                    else if (uplist[2] == od.Ask)
                    {
                        prd.UpVolume3 = od.AskVolume.ToString();
                    }
                    else if (uplist[3] == od.Ask)
                    {
                        prd.UpVolume4 = od.AskVolume.ToString();
                    }
                    else if (uplist[4] == od.Ask)
                    {
                        prd.UpVolume5 = od.AskVolume.ToString();
                    }
                    else if (dwplist[0] == od.Ask)
                    {
                        prd.DownVolume1 = od.AskVolume.ToString();
                    }
                    else if (dwplist[1] == od.Ask)
                    {
                        prd.DownVolume2 = od.AskVolume.ToString();
                    }
                    else if (dwplist[2] == od.Ask)
                    {
                        prd.DownVolume3 = od.AskVolume.ToString();
                    }
                    else if (dwplist[3] == od.Ask)
                    {
                        prd.DownVolume4 = od.AskVolume.ToString();
                    }
                    else if (dwplist[4] == od.Ask)
                    {
                        prd.DownVolume5 = od.AskVolume.ToString();
                    }

                    // The centre row volume depends on whether the current stop price equals the
                    // bid or the ask, compared as strings.
                    if (od.StopPrice == od.Bid)
                    {
                        // Example: with StopPrice "100" and Bid "100", the centre shows BidVolume.
                        // If StopPrice is "100.0", the strings differ, neither branch runs, and
                        // LimitVolume keeps the value a new PriceListData starts with.
                        prd.LimitVolume = od.BidVolume.ToString();
                    }
                    else if (od.StopPrice == od.Ask)
                    {
                        prd.LimitVolume = od.AskVolume.ToString();
                    }


                    // Assigned again after all properties are set; it is the same object that was
                    // attached when the popup opened.
                    floatingTipStopPrice.DataContext = prd;
                    // The leg is stored only after a full build, so an exception earlier leaves
                    // the Tag from the previous open in place for the row-click handler.
                    floatingTipStopPrice.Tag = od;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same ladder as the stop-price list but for the limit price. Unlike the stop list it sets
        /// no last-trade highlight colours.
        /// </summary>
        private void btn_priceList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button bs = sender as Button;
                // The anchor is set on every click; the ladder is rebuilt only when the popup is
                // closed.
                floatingTipPrice.PlacementTarget = bs;
                OrderData od = bs.Tag as OrderData;
                if (!floatingTipPrice.IsOpen)
                {
                    // Opened before the rows are built, like the stop-price list, so a failure
                    // part-way leaves a partly filled popup showing.
                    floatingTipPrice.IsOpen = true;
                    PriceListData prd = new PriceListData();
                    // A new PriceListData per open clears the volume marks from the last open.
                    floatingTipPrice.DataContext = prd;

                    string price = "";
                    // The same side rule as the stop-price list: the ask for Side 1 and the bid
                    // for every other Side value.
                    if (od.Side == 1)
                    {
                        price = od.Ask;
                    }
                    else
                    {
                        price = od.Bid;
                    }
                    prd.LimitPrice = price;
                    decimal decprice = 0;
                    // An unparsable quote gives a centre of 0, and the ladder is then built from
                    // 0.
                    decimal.TryParse(price, out decprice);
                    List<string> uplist = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        // Positive tick counts 1 to 5 give the up rows in the same order as
                        // UpPrice1 to UpPrice5.
                        decimal pprice = QuasaVan.Util.GetPriceByTick(od.Symbol, decprice, i);
                        uplist.Add(pprice.ToString());
                    }
                    prd.UpPrice1 = uplist[0];
                    prd.UpPrice2 = uplist[1];
                    prd.UpPrice3 = uplist[2];
                    prd.UpPrice4 = uplist[3];
                    prd.UpPrice5 = uplist[4];

                    List<string> dwplist = new List<string>();
                    for (int i = 1; i <= 5; i++)
                    {
                        // Negative tick counts -1 to -5 give the down rows, with DownPrice1
                        // closest to the centre.
                        decimal pprice = QuasaVan.Util.GetPriceByTick(od.Symbol, decprice, -i);
                        dwplist.Add(pprice.ToString());
                    }
                    prd.DownPrice1 = dwplist[0];
                    prd.DownPrice2 = dwplist[1];
                    prd.DownPrice3 = dwplist[2];
                    prd.DownPrice4 = dwplist[3];
                    prd.DownPrice5 = dwplist[4];


                    // Here the rows are reached by name (border_price_u1 and so on) rather than
                    // through a TextBlock's Parent, so no cast is involved.
                    if (prd.UpPrice1 == "-" || (decimal.Parse(prd.UpPrice1) < 0))
                    {
                        border_price_u1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u1.Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice2 == "-" || (decimal.Parse(prd.UpPrice2) < 0))
                    {
                        border_price_u2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u2.Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice3 == "-" || (decimal.Parse(prd.UpPrice3) < 0))
                    {
                        border_price_u3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u3.Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice4 == "-" || (decimal.Parse(prd.UpPrice4) < 0))
                    {
                        border_price_u4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u4.Visibility = Visibility.Visible;
                    }
                    if (prd.UpPrice5 == "-" || (decimal.Parse(prd.UpPrice5) < 0))
                    {
                        border_price_u5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_u5.Visibility = Visibility.Visible;
                    }

                    // Down rows are hidden or shown one by one with the same rule as the up rows.
                    if (prd.DownPrice1 == "-" || (decimal.Parse(prd.DownPrice1) < 0))
                    {
                        border_price_d1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d1.Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice2 == "-" || (decimal.Parse(prd.DownPrice2) < 0))
                    {
                        border_price_d2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d2.Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice3 == "-" || (decimal.Parse(prd.DownPrice3) < 0))
                    {
                        border_price_d3.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d3.Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice4 == "-" || (decimal.Parse(prd.DownPrice4) < 0))
                    {
                        border_price_d4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d4.Visibility = Visibility.Visible;
                    }
                    if (prd.DownPrice5 == "-" || (decimal.Parse(prd.DownPrice5) < 0))
                    {
                        border_price_d5.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        border_price_d5.Visibility = Visibility.Visible;
                    }

                    // Bid volume goes to the first row whose text equals the bid; the order of the
                    // checks decides which row wins if two rows print the same text.
                    if (uplist[0] == od.Bid)
                    {
                        prd.UpVolume1 = od.BidVolume.ToString();
                    }
                    else if (uplist[1] == od.Bid)
                    {
                        prd.UpVolume2 = od.BidVolume.ToString();
                    }
                    else if (uplist[2] == od.Bid)
                    {
                        prd.UpVolume3 = od.BidVolume.ToString();
                    }
                    else if (uplist[3] == od.Bid)
                    {
                        prd.UpVolume4 = od.BidVolume.ToString();
                    }
                    else if (uplist[4] == od.Bid)
                    {
                        prd.UpVolume5 = od.BidVolume.ToString();
                    }
                    else if (dwplist[0] == od.Bid)
                    {
                        prd.DownVolume1 = od.BidVolume.ToString();
                    }
                    else if (dwplist[1] == od.Bid)
                    {
                        prd.DownVolume2 = od.BidVolume.ToString();
                    }
                    else if (dwplist[2] == od.Bid)
                    {
                        prd.DownVolume3 = od.BidVolume.ToString();
                    }
                    else if (dwplist[3] == od.Bid)
                    {
                        prd.DownVolume4 = od.BidVolume.ToString();
                    }
                    else if (dwplist[4] == od.Bid)
                    {
                        prd.DownVolume5 = od.BidVolume.ToString();
                    }

                    // The ask pass runs second, so where bid and ask fall on the same row, the ask
                    // volume is the one left showing.
                    if (uplist[0] == od.Ask)
                    {
                        prd.UpVolume1 = od.AskVolume.ToString();
                    }
                    else if (uplist[1] == od.Ask)
                    {
                        prd.UpVolume2 = od.AskVolume.ToString();
                    }
                    else if (uplist[2] == od.Ask)
                    {
                        prd.UpVolume3 = od.AskVolume.ToString();
                    }
                    else if (uplist[3] == od.Ask)
                    {
                        prd.UpVolume4 = od.AskVolume.ToString();
                    }
                    else if (uplist[4] == od.Ask)
                    {
                        prd.UpVolume5 = od.AskVolume.ToString();
                    }
                    else if (dwplist[0] == od.Ask)
                    {
                        prd.DownVolume1 = od.AskVolume.ToString();
                    }
                    else if (dwplist[1] == od.Ask)
                    {
                        prd.DownVolume2 = od.AskVolume.ToString();
                    }
                    else if (dwplist[2] == od.Ask)
                    {
                        prd.DownVolume3 = od.AskVolume.ToString();
                    }
                    else if (dwplist[3] == od.Ask)
                    {
                        prd.DownVolume4 = od.AskVolume.ToString();
                    }
                    else if (dwplist[4] == od.Ask)
                    {
                        prd.DownVolume5 = od.AskVolume.ToString();
                    }

                    // The centre volume is keyed on the current limit price matching the bid or
                    // the ask text.
                    if (od.LimitPrice == od.Bid)
                    {
                        // Example: LimitPrice "25.5" equal to Bid "25.5" shows BidVolume in the
                        // centre row; a value that equals neither quote leaves the centre volume
                        // unset.
                        prd.LimitVolume = od.BidVolume.ToString();
                    }
                    else if (od.LimitPrice == od.Ask)
                    {
                        prd.LimitVolume = od.AskVolume.ToString();
                    }


                    // Reassigning the same object after filling it keeps this list in line with
                    // the stop-price list; the Tag set next is what the row click writes to.
                    floatingTipPrice.DataContext = prd;
                    // The leg is stored only after a successful build, so
                    // border_price_MouseLeftButtonUp writes to this leg and not to a leg from an
                    // earlier open.
                    floatingTipPrice.Tag = od;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Picks a stop price from the list. Border Tag "0" is the centre, "1"–"5" are the up rows
        /// and "6"–"10" the down rows. An unknown tag writes an empty price.
        /// </summary>
        private void border_stopPrice_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string prStr = "";
                // A Border without a Tag throws here; the exception is logged and the popup stays
                // open because the close below is skipped.
                switch (border.Tag.ToString())
                {
                    case "0":
                        // Each case reads the row's shown text rather than PriceListData, so the
                        // picked value is exactly the text the user clicked.
                        prStr = text_stopPrice.Text;
                        break;
                    case "1":
                        prStr = text_stopPrice_u1.Text;
                        break;
                    case "2":
                        prStr = text_stopPrice_u2.Text;
                        break;
                    case "3":
                        prStr = text_stopPrice_u3.Text;
                        break;
                    case "4":
                        prStr = text_stopPrice_u4.Text;
                        break;
                    case "5":
                        prStr = text_stopPrice_u5.Text;
                        break;
                    case "6":
                        prStr = text_stopPrice_d1.Text;
                        break;
                    case "7":
                        prStr = text_stopPrice_d2.Text;
                        break;
                    case "8":
                        prStr = text_stopPrice_d3.Text;
                        break;
                    case "9":
                        prStr = text_stopPrice_d4.Text;
                        break;
                    case "10":
                        prStr = text_stopPrice_d5.Text;
                        break;
                }

                // If no list has finished building since start-up, Tag is null and the click only
                // closes the popup.
                if (floatingTipStopPrice.Tag != null)
                {
                    // A Tag that is not an OrderData gives null here and the write below throws;
                    // the exception is logged and the popup is left open.
                    OrderData od = floatingTipStopPrice.Tag as OrderData;
                    // Writes to the leg captured when the list opened, not to the sender's
                    // context.
                    od.StopPrice = prStr;
                }

                // Closing comes last, so any failure above leaves the list open for another pick.
                floatingTipStopPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Limit-price picker, the counterpart of the stop-price picker: Border Tag "0" to "10"
        /// maps to the text_price centre, up and down rows. It writes that row's text to LimitPrice
        /// on the leg held in floatingTipPrice.Tag, then closes the popup; an unknown Tag writes an
        /// empty string.
        /// </summary>
        private void border_price_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string prStr = "";
                switch (border.Tag.ToString())
                {
                    case "0":
                        prStr = text_price.Text;
                        break;
                    case "1":
                        prStr = text_price_u1.Text;
                        break;
                    case "2":
                        prStr = text_price_u2.Text;
                        break;
                    case "3":
                        prStr = text_price_u3.Text;
                        break;
                    case "4":
                        prStr = text_price_u4.Text;
                        break;
                    case "5":
                        prStr = text_price_u5.Text;
                        break;
                    case "6":
                        prStr = text_price_d1.Text;
                        break;
                    case "7":
                        prStr = text_price_d2.Text;
                        break;
                    case "8":
                        prStr = text_price_d3.Text;
                        break;
                    case "9":
                        prStr = text_price_d4.Text;
                        break;
                    case "10":
                        prStr = text_price_d5.Text;
                        break;
                }

                if (floatingTipPrice.Tag != null)
                {
                    OrderData od = floatingTipPrice.Tag as OrderData;
                    // The text is stored without a parse check; rows collapsed for a negative
                    // value receive no clicks while they are collapsed, so they cannot be picked.
                    od.LimitPrice = prStr;
                }

                // Closing after the write means a failed write keeps the popup open.
                floatingTipPrice.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The quantity is read back from the row's TextBlock, so it is the already multiplied
        /// value; text that is not an int throws and is only logged, and the popup then stays open.
        /// </summary>
        private void border_qty_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                // The Border's Child must be a TextBlock; any other child gives null and this line
                // throws, which is logged.
                string prStr = ((border.Child as TextBlock).Text).ToString();
                if (floatingTip2.Tag != null)
                {
                    OrderData od = floatingTip2.Tag as OrderData;
                    // No rounding or floor check is applied here. Example: a row showing "15" sets
                    // Qty to 15 directly; that value was already built as a multiple of
                    // QtyIncrement when the list opened.
                    od.Qty = int.Parse(prStr);
                }
                // Closed only after Qty is set, so a failed parse keeps the list open.
                floatingTip2.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the order box for this leg only when Qty is positive; the trailing 0 is passed
        /// unchanged to ShowOrderBox.
        /// </summary>
        private void text_price_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                // A sender that is not a TextBlock does nothing.
                if (tb != null)
                {
                    if (tb.Tag != null)
                    {
                        OrderData od = tb.Tag as OrderData;
                        // A Tag that is not an OrderData makes od null and this check throws,
                        // which is logged. A Qty of 0 or less opens nothing.
                        if (od.Qty > 0)
                        {
                            // Passes the leg's Symbol, Side and current Qty, so the box opens
                            // pre-filled with this leg's quantity.
                            Common.ShowOrderBox(od.Symbol, od.Side, od.Qty, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens an order box for the button's leg, choosing between Common.ShowOrderBox2 and
        /// Common.ShowOrderBox through an app property. A Tag that is not an OrderData does
        /// nothing; a sender that is not a Button throws and is logged.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var orderData = (sender as Button).Tag as OrderData;
                if (orderData != null)
                {
                    // The app property "UseLastFiveOrderBox" equal to "1" selects the alternate
                    // box; any other value or the default "0" opens the standard box with zero
                    // quantity.
                    if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        // Only Symbol and Side are passed to the other box; the leg's Qty is not
                        // passed on.
                        Common.ShowOrderBox2(orderData.Symbol, orderData.Side);
                    }
                    else
                    {
                        // Unlike the price click, this always passes a quantity of 0, whatever Qty
                        // the leg holds.
                        Common.ShowOrderBox(orderData.Symbol, orderData.Side, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The header check box sets IsAnalysis on every leg in Common.orderDatas; a null
        /// (indeterminate) state counts as unchecked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a CheckBox makes this line throw, which is logged, and no
                // leg changes.
                if ((sender as CheckBox).IsChecked == true)
                {
                    // Sets every leg in the shared Common.orderDatas list, whatever row it is
                    // shown in, not only the rows of this control.
                    foreach (OrderData od in Common.orderDatas)
                    {
                        od.IsAnalysis = true;
                    }
                }
                else
                {
                    // The unchecked and indeterminate states both clear IsAnalysis on every leg.
                    foreach (OrderData od in Common.orderDatas)
                    {
                        od.IsAnalysis = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// The body is empty, so a click on a button wired to it changes no state.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Maps the chosen order-type item to OrderData.OrderType by parsing the ComboBoxItem's Tag
        /// as an int; a non-numeric Tag throws and is only logged, leaving OrderType unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                // SelectionChanged also fires when the selection is cleared; SelectedItem is then
                // null and OrderType is kept.
                if (comboBox.SelectedItem != null)
                {
                    if (comboBox.Tag != null)
                    {
                        // Items that are not ComboBoxItem give null here and are ignored, as is a
                        // combo whose Tag is not an OrderData.
                        ComboBoxItem cmbItem = comboBox.SelectedItem as ComboBoxItem;
                        OrderData od = comboBox.Tag as OrderData;
                        if (cmbItem != null && od != null)
                        {
                            // Example: an item with Tag "2" sets OrderType to 2. An item with no
                            // Tag throws on ToString, which is logged.
                            od.OrderType = int.Parse(cmbItem.Tag.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Filters typed characters only; pasting is stopped separately by textBox_PreviewExecuted.
        /// </summary>
        private void text_limitPrice_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text before it reaches the box;
            // Common.IsTextAllowed_PosNum decides for each piece of composed text.
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }


        /// <summary>
        /// Quantity box filter: typed text is accepted only when Common.IsTextAllowed_PosInt
        /// returns true for it, and rejected text is marked handled so it never reaches the box;
        /// pasting is blocked separately by textBox_PreviewExecuted.
        /// </summary>
        private void text_qty_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Blocks copy, cut and paste so text bypassing the PreviewTextInput filters cannot reach
        /// the box.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Copy and cut are blocked along with paste, so no clipboard command works on a box
            // wired to this handler.
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy ||
            e.Command == System.Windows.Input.ApplicationCommands.Cut ||
            e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                // Only these three commands are stopped; any other command, such as undo, runs as
                // usual.
                e.Handled = true;
            }
        }

    }
}
