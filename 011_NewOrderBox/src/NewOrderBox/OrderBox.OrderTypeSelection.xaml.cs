/*
 * Turns a change in the order-type combo into a screen layout, a set of allowed time-in-force
 * (TIF) choices, a default TIF and starting prices. The selected item's Tag picks a case. Each
 * case reads a list of TIF codes from dict_orderTypeMatrix, or from dict_orderTypeMatrix_synthetic
 * for the synthetic stop types, and copies it into six visibility flags on orderData. The default
 * TIF index is then chosen from those flags, so the flags must be written first. After that the
 * rows are opened or closed by height, and the price boxes are filled from orderData's Bid, Ask,
 * TradingPrice or ReferencePrice, depending on m_side and the stored price. ShowHideIceberg runs
 * last, once OrderType, the flags and the rows all reflect the new Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Reconfigures the panel for the chosen order type. It takes the allowed TIF list from
        /// dict_orderTypeMatrix, or from dict_orderTypeMatrix_synthetic for the 300/400 types. It
        /// shows or hides each TIF, picks a default TIF, sizes the price, stop, market and limit
        /// rows, and pre-fills prices from the quote.
        /// </summary>
        private void combobox_OrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every step below runs inside this try. A failure at any point skips the rest of its
            // branch and also skips the ShowHideIceberg call after the switch, because that call
            // sits inside the same try block.
            try
            {
                // SelectedIndex is -1 while the selection is cleared. Returning early avoids
                // reading a null SelectedItem.
                if (combobox_OrderType.SelectedIndex < 0) return;
               
                // This caption is reset on every selection because the MIT and LIT branches change
                // it to "Touch". Without the reset, the "Touch" caption would stay after switching
                // from MIT or LIT to a stop order.
                text_stopPrice.Text = I4Framework.Func.GetResource("NewOrderBox.k08", "Stop").ToString();
                
                // `as` yields null when the selected entry is not a ComboBoxItem. The Tag access
                // on the next line then throws, and the handler only logs it.
                ComboBoxItem item = combobox_OrderType.SelectedItem as ComboBoxItem;
                // OrderType is stored before the switch. A Tag that matches no case still becomes
                // the current OrderType, while the layout and TIF flags stay as they were.
                OrderType = item.Tag.ToString();
                

                // Cases match the Tag string exactly, so "1" and "01" are different types. A new
                // order type needs its own case here as well as a Tag in the combo.
                switch (item.Tag.ToString())
                {
                    // Tag "1" puts a read-only market label in the price row. Example: if
                    // dict_orderTypeMatrix["MARKET"] holds ROD and IOC, the ROD and IOC flags
                    // become Visible and the other four Collapsed. The default chain below then
                    // picks index 1, because IOC is checked before ROD in this branch.
                    case "1": // Market Order
                        // Only the market-style branches assign needSetPrice in this handler.
                        needSetPrice = false;
                       
                        // A TIF flag changes only when the matrix has an entry for this order
                        // type. When the key is absent, all six visibilities keep the values left
                        // by the previously selected order type.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            // List<string>.Contains compares strings with case-sensitive ordinal
                            // equality. An entry written as "ioc" would therefore leave the IOC
                            // flag Collapsed, and an entry with a trailing space would not match
                            // either.
                            List<string> market_list = dict_orderTypeMatrix["MARKET"];
                            // Each flag is set both ways, not only to Visible. Otherwise a TIF
                            // that an earlier order type allowed would stay on screen for one that
                            // does not allow it.
                            if (market_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (market_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (market_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (market_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (market_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (market_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        // Market-style orders prefer IOC, then FOK, then ROD as the default. The
                        // limit-style branches prefer ROD first. The indexes assume the TIF combo
                        // lists ROD at 0, IOC at 1 and FOK at 2. If only OPG, GTC or GTD is
                        // visible, no branch fires and the previous TIF selection stays as it was.
                        if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if(orderData.FOKVisibility==Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                        else if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        

                        // A zero GridLength collapses the whole row, label included. Auto lets the
                        // row size to its content, so each branch opens exactly the rows its order
                        // type uses.
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        // The tick row is hidden through Visibility, not through a row height. The
                        // stop-style branches ("3", "4", "300", "400", "7" and "8") never assign
                        // grid_tick, so after one of them it keeps whatever visibility the
                        // previous type gave it.
                        grid_tick.Visibility = Visibility.Collapsed;
                        // Zero heights hide the stop, market and limit rows, but their text boxes
                        // are not cleared. Any prices an earlier stop-style type wrote into
                        // textBox_stopPrice or textBox_limitPrice are still there when a
                        // stop-style type is chosen again, until that branch overwrites them.
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        // Each branch writes every row height it relies on, so the row heights
                        // depend only on the new Tag. grid_tick and the price-row controls are the
                        // exceptions, since the stop-style branches leave those alone.
                        grid_limitPrice.Height = new GridLength(0);

                        // The editable box and the read-only market box share the price row.
                        // Exactly one of them is made visible, and the spinner is disabled so no
                        // price can be stepped in.
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // The label comes from the resource table. "Market" is used only when the
                        // key NewOrderBox.k09 is not found.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k09", "Market").ToString();
                        buttonSpinner_price.IsEnabled = false;

                        // needSetPrice has now been set to false. No branch in this handler sets
                        // it back to true, so it stays false through later selections of other
                        // types unless code outside this handler changes it.
                        break;
                    // Tag "2" is the only case that makes textBox_price visible and enables
                    // buttonSpinner_price. It also never assigns needSetPrice.
                    case "2": // Limit Order
                        // Same TIF handling as the market branch, but the default below puts ROD
                        // ahead of IOC and FOK.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            // Example: a LIMIT list of IOC and FOK collapses ROD. The ROD-first
                            // chain below then skips index 0 and selects index 1.
                            List<string> limit_list = dict_orderTypeMatrix["LIMIT"];
                            if (limit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        // Assigning SelectedIndex raises the TIF combo's SelectionChanged event
                        // whenever the index actually changes. Any handler on that event runs
                        // right here, before the rows below are resized. Assigning the index the
                        // combo already has raises nothing.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // Under GridUnitType.Auto the numeric 1 does not affect the height. The
                        // row takes the height of its content, while the rows given GridLength(0)
                        // take none.
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        // The tick row is shown only where the price can be stepped or is tied to
                        // a limit type: "2", "499", "599" and "699".
                        grid_tick.Visibility = Visibility.Visible;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        // This reverses what the market-style branches do. The label text those
                        // branches wrote stays in the now-hidden textBox_price_market, and it is
                        // only replaced when a market-style branch runs again.
                        textBox_price_market.Visibility = Visibility.Collapsed;
                        textBox_price.Visibility = Visibility.Visible;
                        // The spinner is enabled only in this branch. Every other branch that
                        // touches it disables it, and the stop-style branches leave it in whatever
                        // state the previous type left.
                        buttonSpinner_price.IsEnabled = true;

                        // Reading "0", "-" or an empty string as "no price yet" makes the limit
                        // price come from the quote. Any other value of price is written back to
                        // the box unchanged.
                        if (price == "0" || price == "-"||price=="")
                        {
                            // Only m_side values 1 and 2 select a quote side. Any other value, 0
                            // included, falls through to the last trading price. Example: with
                            // m_side 2 and a Bid of "99.8", the box receives "99.8", and the check
                            // below keeps it.
                            if (m_side == 2)
                                textBox_price.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_price.Text = orderData.Ask;
                            else {
                                // The last trade price is used only when it parses as a decimal.
                                // If it does not, textBox_price keeps whatever text it already
                                // had, and the check below sees that text, not the trading price.
                                decimal lastprice = 0;
                                // The trading price text is copied, not the parsed decimal, so its
                                // original formatting is kept. Example: "101.25" parses and is
                                // copied as "101.25", while "N/A" fails and is not copied. This
                                // overload parses with the current culture's number format.
                                if (decimal.TryParse(orderData.TradingPrice, out lastprice))
                                    textBox_price.Text = orderData.TradingPrice;
                            }


                            // This is the second fallback for a quote that is missing or zero. For
                            // example, with m_side 2 and a Bid of "-", the box first receives "-"
                            // and then the reference price. A real quote such as "101.5" is kept.
                            if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                textBox_price.Text = orderData.ReferencePrice;




                        }
                        else
                            textBox_price.Text = price.ToString();

                        // The limit branch fills only textBox_price. The stop and limit boxes keep
                        // whatever text earlier selections gave them, hidden behind their
                        // zero-height rows.
                        break;
                    // For a stop order the price row is hidden and the stop and market rows open.
                    // The stop price is pre-filled from the quote with none of the "0"/"-"/""
                    // fallbacks the limit branch applies.
                    case "3": // STOP Order

                        // Tag "3" reads the STOP key. Example: a STOP list of ROD and GTC shows
                        // those two flags, collapses IOC, FOK, OPG and GTD, and selects index 0.
                        if (dict_orderTypeMatrix.ContainsKey("STOP"))
                        {
                            List<string> stop_list = dict_orderTypeMatrix["STOP"];
                            if (stop_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        // Here ROD is checked first. With IOC and ROD both allowed, index 0 is
                        // chosen even though IOC is also shown, whereas tag "1" would choose index
                        // 1 for the same list.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                        

                        // The price row is closed by height only. textBox_price,
                        // textBox_price_market, buttonSpinner_price and grid_tick keep the state
                        // the previous type gave them, hidden inside the collapsed row where they
                        // sit in it.
                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        // The market row opens together with the stop row. Tag "4" opens the limit
                        // row in this position instead, and that choice is the only layout
                        // difference between the two branches.
                        grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_limitPrice.Height = new GridLength(0);

                        // Side 2 takes the Bid, side 1 takes the Ask, and any other side takes
                        // TradingPrice as it stands, unparsed.
                        if (m_side == 2)
                            textBox_stopPrice.Text = orderData.Bid;
                        else if (m_side == 1)
                            textBox_stopPrice.Text = orderData.Ask;
                        else
                            textBox_stopPrice.Text = orderData.TradingPrice;

                        // needSetPrice is not assigned for stop types, so it keeps whatever value
                        // earlier selections left.
                        break;
                    // For stop-limit, the stop and limit rows open together. Both boxes start from
                    // the same quote, so the trader edits at least one of them before the two
                    // differ.
                    case "4": // STP Lmt

                        // Tag "4" reads its own STPLMT key rather than STOP. Stop and stop-limit
                        // can therefore allow different TIF sets, and a missing STPLMT entry
                        // leaves the flags that the previous type set.
                        if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                        {
                            List<string> stoplmt_list = dict_orderTypeMatrix["STPLMT"];
                            if (stoplmt_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }
                        
                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // The market row stays closed and the limit row opens, the reverse of tag
                        // "3". The stop caption stays "Stop" because this branch does not change
                        // text_stopPrice.
                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                        // Both prices take the same value. For example, with m_side 1 and an Ask
                        // of 25.30, the stop and limit boxes both show 25.30.
                        if (m_side == 2)
                        {
                            textBox_stopPrice.Text = orderData.Bid;
                            textBox_limitPrice.Text = orderData.Bid;
                        }
                        else if (m_side == 1)
                        {
                            textBox_stopPrice.Text = orderData.Ask;
                            textBox_limitPrice.Text = orderData.Ask;
                        }
                        else
                        {
                            // TradingPrice is copied into both boxes without parsing. The limit
                            // branch, by contrast, checks it with decimal.TryParse first. A value
                            // such as "-" therefore reaches both boxes as it is.
                            textBox_stopPrice.Text = orderData.TradingPrice;
                            textBox_limitPrice.Text = orderData.TradingPrice;
                        }

                        break;
                    // Tag "20" reads the BST key. Example: a BST list of FOK and ROD gives index
                    // 2, because IOC is collapsed and this branch checks FOK before ROD.
                    case "20": // 國內期市場價
                        // This is the same assignment tag "1" makes. Tags "20" to "24" all make it
                        // before they read the matrix, so it happens even when their key is
                        // missing.
                        needSetPrice = false;

                        // Tags "20" through "24" share the market-style layout. Each reads its own
                        // matrix key: BST, BSTL, 5LVLMKT, 5LVLMTL and MTL.
                        if (dict_orderTypeMatrix.ContainsKey("BST"))
                        {
                            List<string> marketprice_list = dict_orderTypeMatrix["BST"];
                            if (marketprice_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                        else if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        
                        // The layout is the same as tag "1": the price row is Auto, the tick row
                        // is collapsed, and the stop, market and limit rows are given zero height.
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // These market-style types show "-" in the price box rather than the
                        // localized "Market" label that tag "1" shows.
                        textBox_price_market.Text = "-";
                        // As in tag "1", the spinner is disabled, so the displayed "-" cannot be
                        // stepped into a number.
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "21" reads the BSTL key. Example: a BSTL list of IOC and ROD gives index
                    // 0 here, while tag "20" with the same list would give index 1.
                    case "21": // 現股市場當日普通單
                        needSetPrice = false;

                        if (dict_orderTypeMatrix.ContainsKey("BSTL"))
                        {
                            List<string> marketprice_list = dict_orderTypeMatrix["BSTL"];
                            if (marketprice_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (marketprice_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                       
                        // Unlike tags "1" and "20", this branch and the ones for "22" to "24" put
                        // ROD first when choosing the default TIF.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                     
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // This text does not go through GetResource, so it does not change with
                        // the resource table, unlike the "Market" label of tag "1".
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "22" reads the 5LVLMKT key. Apart from that key, its steps match tag
                    // "21" line for line, including the ROD-first default and the "-" label.
                    case "22": // 國內五檔-市價
                        needSetPrice = false;

                        if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                        {
                            List<string> flvl_market = dict_orderTypeMatrix["5LVLMKT"];
                            if (flvl_market.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (flvl_market.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (flvl_market.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (flvl_market.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (flvl_market.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (flvl_market.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "23" reads the 5LVLMTL key and otherwise repeats tag "22". Its price row
                    // shows "-" even though no price can be entered.
                    case "23": // 國內五檔-市價轉限價
                        needSetPrice = false;

                        if (dict_orderTypeMatrix.ContainsKey("5LVLMTL"))
                        {
                            List<string> flvl_market2limit = dict_orderTypeMatrix["5LVLMTL"];
                            if (flvl_market2limit.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (flvl_market2limit.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (flvl_market2limit.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (flvl_market2limit.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (flvl_market2limit.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (flvl_market2limit.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                        
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "24" reads the MTL key and otherwise repeats tags "21" to "23". If the
                    // MTL key is absent, all six flags keep the values the previous type set.
                    case "24": // 國內零股-市價轉限價
                        needSetPrice = false;

                        if (dict_orderTypeMatrix.ContainsKey("MTL"))
                        {
                            List<string> odd_market2limit = dict_orderTypeMatrix["MTL"];
                            if (odd_market2limit.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (odd_market2limit.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (odd_market2limit.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (odd_market2limit.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (odd_market2limit.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (odd_market2limit.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                        
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    #region Synthetic Order Type
                    // Synthetic types read dict_orderTypeMatrix_synthetic under the same STOP and
                    // STPLMT keys as the native types. They can therefore allow a different TIF
                    // set while keeping the native layout.
                    case "300": // Synthetic STOP Order
                        // Only dict_orderTypeMatrix_synthetic is consulted here. If it has no STOP
                        // key, the native STOP list in dict_orderTypeMatrix is not used in its
                        // place, and the flags keep their previous values.
                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        {
                            List<string> stop_list = dict_orderTypeMatrix_synthetic["STOP"];
                            if (stop_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (stop_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }


                        // Example: a synthetic STOP list of FOK and GTC collapses ROD and IOC, so
                        // index 2 is selected even if the native STOP list would have allowed ROD.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // The rows match tag "3": the stop and market rows open, the price and
                        // limit rows close, and the tick row is not touched.
                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_limitPrice.Height = new GridLength(0);

                        if (m_side == 2)
                            textBox_stopPrice.Text = orderData.Bid;
                        else if (m_side == 1)
                            textBox_stopPrice.Text = orderData.Ask;
                        else
                            textBox_stopPrice.Text = orderData.TradingPrice;

                        break;
                    // The layout and price pre-fill match tag "4". Only the matrix the TIF list
                    // comes from differs.
                    case "400": // Synthetic STP Lmt

                        // Example: a synthetic STPLMT list of IOC and GTC makes IOC Visible and
                        // selects index 1, whatever the native STPLMT list allows.
                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                        {
                            List<string> stoplmt_list = dict_orderTypeMatrix_synthetic["STPLMT"];
                            if (stoplmt_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (stoplmt_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // The rows match tag "4": the stop and limit rows open, and the price and
                        // market rows close.
                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                        // Example: with m_side 0 and a TradingPrice of "88", both the stop box and
                        // the limit box receive "88". With m_side 2, both receive the Bid.
                        if (m_side == 2)
                        {
                            textBox_stopPrice.Text = orderData.Bid;
                            textBox_limitPrice.Text = orderData.Bid;
                        }
                        else if (m_side == 1)
                        {
                            textBox_stopPrice.Text = orderData.Ask;
                            textBox_limitPrice.Text = orderData.Ask;
                        }
                        else
                        {
                            textBox_stopPrice.Text = orderData.TradingPrice;
                            textBox_limitPrice.Text = orderData.TradingPrice;
                        }

                        break;

                    #endregion
                    #region Undocument Order Type            
                    // HIT and JOIN show a fixed label instead of a price, with the spinner
                    // disabled. Only the label resource differs between them.
                    case "10": // HIT
                        // Tag "10" reads the HIT key. When the key is missing, neither the trace
                        // loop nor the flag updates run.
                        if (dict_orderTypeMatrix.ContainsKey("HIT"))
                        {
                            List<string> hit_list = dict_orderTypeMatrix["HIT"];
                            // Each allowed TIF for HIT is written to the trace output before the
                            // flags are set.
                            foreach (var s in hit_list)
                            {
                                // Each entry is written as "s=" followed by its text, one line per
                                // entry, to whatever Trace listeners are registered. An empty list
                                // writes nothing and then collapses all six flags.
                                System.Diagnostics.Trace.WriteLine("s=" + s);
                            }
                            if (hit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (hit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (hit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (hit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (hit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (hit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        // Example: a HIT list of IOC and FOK collapses ROD, so the chain skips
                        // index 0 and selects index 1.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // The rows match the market-style layout of tag "1". Only the label text
                        // below differs.
                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // The label text comes from resource NewOrderBox.k73. The literal is used
                        // only when the key is not found.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;

                    // Tag "11" differs from tag "10" in only three ways: it reads the JOIN key, it
                    // has no trace loop, and it shows the k74 label instead of k73.
                    case "11": // JOIN
                        if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                        {
                            List<string> join_list = dict_orderTypeMatrix["JOIN"];
                            if (join_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (join_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (join_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (join_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (join_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (join_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;

                    // MIT uses the stop/market layout of tag "3" and relabels the stop caption as
                    // a touch price.
                    case "7": // MIT

                        // This caption stays until the next selection, when the reset at the top
                        // of the handler restores "Stop".
                        text_stopPrice.Text = I4Framework.Func.GetResource("NewOrderBox.k52", "Touch").ToString();

                        // The caption has already been changed by this point. A missing MIT key
                        // therefore still leaves the caption as "Touch", while the TIF flags keep
                        // their previous values.
                        if (dict_orderTypeMatrix.ContainsKey("MIT"))
                        {
                            List<string> mit_list = dict_orderTypeMatrix["MIT"];
                            if (mit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (mit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (mit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (mit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (mit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (mit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        // The rows match tag "3": the touch (stop) and market rows open, and the
                        // price and limit rows close.
                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_limitPrice.Height = new GridLength(0);

                        // The touch price is filled the same way as a stop price. Example: with
                        // m_side 1 and an Ask of "12.40", textBox_stopPrice receives "12.40".
                        // Neither "0" nor "-" triggers a fallback here.
                        if (m_side == 2)
                            textBox_stopPrice.Text = orderData.Bid;
                        else if (m_side == 1)
                            textBox_stopPrice.Text = orderData.Ask;
                        else
                            textBox_stopPrice.Text = orderData.TradingPrice;
                        break;

                    // LIT pairs the touch caption with the stop/limit layout of tag "4". The touch
                    // and limit boxes start from the same quote.
                    case "8": // LIT
                        // The caption is changed before the LIT list is read, in the same order as
                        // tag "7". It is restored by the reset at the top of the handler on the
                        // next selection.
                        text_stopPrice.Text = I4Framework.Func.GetResource("NewOrderBox.k52", "Touch").ToString();

                        // LIT has its own key, separate from STPLMT, even though the layout below
                        // matches tag "4".
                        if (dict_orderTypeMatrix.ContainsKey("LIT"))
                        {
                            List<string> lit_list = dict_orderTypeMatrix["LIT"];
                            if (lit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (lit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (lit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (lit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (lit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (lit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }

                        
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        grid_price.Height = new GridLength(0);
                        grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                        // Example: with m_side 2 and a Bid of "7.05", both the touch box and the
                        // limit box receive "7.05".
                        if (m_side == 2)
                        {
                            textBox_stopPrice.Text = orderData.Bid;
                            textBox_limitPrice.Text = orderData.Bid;
                        }
                        else if (m_side == 1)
                        {
                            textBox_stopPrice.Text = orderData.Ask;
                            textBox_limitPrice.Text = orderData.Ask;
                        }
                        else
                        {
                            textBox_stopPrice.Text = orderData.TradingPrice;
                            textBox_limitPrice.Text = orderData.TradingPrice;
                        }
                        break;
                    // This type has no key of its own and takes its TIF list from the LIMIT entry.
                    // Its layout is market-style, with the tick row hidden and a fixed label in
                    // place of a price.
                    case "15": // 中間價
                        // Because the LIMIT list is reused here, a change to that entry changes
                        // the allowed TIFs for tags "2", "15", "499", "599" and "699" all
                        // together.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> limit_list = dict_orderTypeMatrix["LIMIT"];
                            if (limit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }


                        // Example: a LIMIT list of ROD and IOC selects index 0 here, exactly as
                        // tag "2" would with the same list.
                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Collapsed;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // The k86 key is used only in this branch.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Types "499", "599" and "699" also take their TIFs from the LIMIT entry and
                    // show a fixed label. Unlike "15", they leave the tick row visible even though
                    // the spinner is disabled.
                    case "499": // 對方限價ATP
                        // Example: a LIMIT list of ROD and GTC shows those two TIFs and selects
                        // index 0, the same result tag "2" gives.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> limit_list = dict_orderTypeMatrix["LIMIT"];
                            if (limit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }


                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;


                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Visible;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        // The price row shows the fixed label instead of textBox_price. For these
                        // three types, nothing from price or the quote is written into any price
                        // box.
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // This shares resource key k73 with HIT, so both show the same label.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "599" repeats tag "499" step by step, except that it shows the k74
                    // label.
                    case "599": // 本方限價ATP
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> limit_list = dict_orderTypeMatrix["LIMIT"];
                            if (limit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }


                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;



                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Visible;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // This shares resource key k74 with JOIN.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;
                    // Tag "699" repeats tag "499" step by step, except that it shows the k75
                    // label. As in the two branches before it, the tick row is visible and the
                    // spinner is disabled.
                    case "699": // 最新價ATP
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> limit_list = dict_orderTypeMatrix["LIMIT"];
                            if (limit_list.Contains("ROD")) orderData.RODVisibility = Visibility.Visible; else orderData.RODVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible; else orderData.IOCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible; else orderData.FOKVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible; else orderData.OPGVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible; else orderData.GTCVisibility = Visibility.Collapsed;
                            if (limit_list.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible; else orderData.GTDVisibility = Visibility.Collapsed;
                        }


                        if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                        else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                        else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;



                        grid_price.Height = new GridLength(1, GridUnitType.Auto);
                        grid_tick.Visibility = Visibility.Visible;
                        grid_stopPrice.Height = new GridLength(0);
                        grid_marketPrice.Height = new GridLength(0);
                        grid_limitPrice.Height = new GridLength(0);

                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Collapsed;
                        // The label comes from resource NewOrderBox.k75, with the literal as
                        // fallback.
                        textBox_price_market.Text = I4Framework.Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;
                        #endregion
                }
                // This runs after every branch, including Tags that match no case. By then
                // OrderType already holds the new value.
                ShowHideIceberg();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. A failure part-way through leaves the
                // TIF flags, rows and price boxes partly switched to the new order type.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
