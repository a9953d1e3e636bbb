/*
 * Builds the order-type list of the order box and keeps the price fields and quote subscriptions
 * in step with it. LoadOrderTypeComboxDataNew turns each key of dict_orderTypeMatrix into a combo
 * item with a numeric string tag. It puts a group of extra price-source items (tags 15, 499, 599,
 * 699) either below the LIMIT item or at the end of the list. It then appends two red items tagged
 * 300 and 400, selects an item from m_OrderTypeSelect and calls SetOrderTypeAndTimeInForce. The
 * price methods fill textBox_price, textBox_stopPrice and textBox_limitPrice from orderData,
 * chosen by OrderType and m_side, with ReferencePrice as the fallback. The remaining methods
 * subscribe or unsubscribe quote and greeks data through QuoteAPI and show or hide the delta
 * display.
 */
using System;
using System.Linq;
using I4Framework;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Diagnostics;

namespace NewOrderBox {
    public partial class OrderBox : UserControl {

        /// <summary>
        /// Rebuilds combobox_OrderType from scratch on each call. The final call to
        /// SetOrderTypeAndTimeInForce sits outside the try, so it runs even when building the list
        /// throws partway and leaves it half filled.
        /// </summary>
        private void LoadOrderTypeComboxDataNew()
        {
            try {
                // Becomes true only when a key maps to tag "2". It then decides whether the
                // price-source group is appended again after the loop.
                bool isExistScalpStrategy = false;

                // Stores a typed price in textprice before the list is rebuilt; an empty box
                // leaves textprice as it was.
                if (textBox_price.Text != "")
                {
                    textprice = textBox_price.Text;
                }
                // Clearing first means repeated calls do not stack duplicate items.
                combobox_OrderType.Items.Clear();


                // Items appear in the key order of dict_orderTypeMatrix, and each known key
                // becomes a numeric string tag. For example, "STPLMT" becomes "4" and "MTL"
                // becomes "24". A key not listed in the switch leaves Tag null, so it gets no
                // item.
                foreach (string key in dict_orderTypeMatrix.Keys) {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    switch (key) {
                        case "MARKET":
                            comboBoxItem.Tag = "1";
                            break;
                        case "LIMIT":
                            comboBoxItem.Tag = "2";
                            break;
                        case "STOP":
                            comboBoxItem.Tag = "3";
                            break;
                        case "STPLMT":
                            comboBoxItem.Tag = "4";
                            break;
                        case "TSTOP":
                            comboBoxItem.Tag = "5";
                            break;
                        case "TSTPLMT":
                            comboBoxItem.Tag = "6";
                            break;
                        case "MIT":
                            comboBoxItem.Tag = "7";
                            break;
                        case "LIT":
                            comboBoxItem.Tag = "8";
                            break;
                        case "TLMT":
                            comboBoxItem.Tag = "9";
                            break;
                        case "HIT":
                            comboBoxItem.Tag = "10";
                            break;
                        case "JOIN":
                            comboBoxItem.Tag = "11";
                            break;
                        case "DTS":
                            comboBoxItem.Tag = "12";
                            break;
                        case "DTSL":
                            comboBoxItem.Tag = "13";
                            break;
                        case "BST":
                            comboBoxItem.Tag = "20";
                            break;
                        case "BSTL":
                            comboBoxItem.Tag = "21";
                            break;
                        case "5LVLMKT":
                            comboBoxItem.Tag = "22";
                            break;
                        case "5LVLMTL":
                            comboBoxItem.Tag = "23";
                            break;
                        case "MTL":
                            comboBoxItem.Tag = "24";
                            break;
                    }
                    // The check is wrapped on its own so that a failure while classifying the
                    // symbol is only logged. After that failure the item is still added.
                    try
                    {
                        // Only tags "1", "22" and "23" are tested. The continue skips the rest of
                        // this iteration, so the item is never added to the list.
                        if (comboBoxItem.Tag != null)
                        {
                            if (comboBoxItem.Tag.ToString() == "1" || comboBoxItem.Tag.ToString() == "22" || comboBoxItem.Tag.ToString() == "23")
                            {
                                //bonids 市价单禁用
                                if (m_symbol.StartsWith("TC.S.") && QuasaVan.Util.GetBondsType(m_symbol) != "")
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    // Items whose key matched no case still have a null Tag at this point and are
                    // dropped here.
                    if (comboBoxItem.Tag != null) {
                        // The label is looked up as "NewOrderBox.k06." plus the tag, with the
                        // matrix key as the default. For "LIMIT" the lookup key is
                        // "NewOrderBox.k06.2" and the fallback text is "LIMIT".
                        comboBoxItem.Content = Func.GetResource("NewOrderBox.k06." + comboBoxItem.Tag.ToString(), key).ToString();

                        ToolTip itemToolTip = new ToolTip();
                        itemToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                        itemToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                        comboBoxItem.ToolTip = itemToolTip;

                        combobox_OrderType.Items.Add(comboBoxItem);
                        // The group of extra items is inserted right after the tag "2" item, so it
                        // appears directly below it in the list.
                        if (comboBoxItem.Tag.ToString() == "2") {
                            ComboBoxItem tempQuote = null;
                            // Item 499 is built only when the matrix has no "HIT" key. When it is
                            // not built, tempQuote stays null and the add below is skipped.
                            if (!dict_orderTypeMatrix.Keys.Contains("HIT")) {
                                tempQuote = new ComboBoxItem();
                                tempQuote.Content = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                                tempQuote.Tag = "499";
                                var quoteToolTip = new System.Windows.Controls.ToolTip();
                                quoteToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                quoteToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                tempQuote.ToolTip = quoteToolTip;
                            }

                            ComboBoxItem tempOwnSide = null;
                            // In the same way, item 599 is built only when the matrix has no
                            // "JOIN" key.
                            if (!dict_orderTypeMatrix.Keys.Contains("JOIN")) {
                                tempOwnSide = new ComboBoxItem();
                                tempOwnSide.Content = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                                tempOwnSide.Tag = "599";
                                var ownSideToolTip = new System.Windows.Controls.ToolTip();
                                ownSideToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                ownSideToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                tempOwnSide.ToolTip = ownSideToolTip;
                            }
                            // Item 699 is always built here; whether it is shown depends only on
                            // the symbol check below.
                            ComboBoxItem tempLst = new ComboBoxItem();
                            tempLst.Content = Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                            tempLst.Tag = "699";
                            var lstToolTip = new System.Windows.Controls.ToolTip();
                            lstToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            lstToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                            tempLst.ToolTip = lstToolTip;

                            ComboBoxItem scalpStrategy = new ComboBoxItem();
                            scalpStrategy.Content = Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                            scalpStrategy.Tag = "15";
                            var scalpStrategyToolTip = new System.Windows.Controls.ToolTip();
                            scalpStrategyToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            scalpStrategyToolTip.Content =Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                            scalpStrategy.ToolTip = scalpStrategyToolTip;
                            // The flag is set even when the item is not added, for example when
                            // NewOrderBox_Jalrelor is "1". That still stops the fallback block
                            // after the loop from running.
                            isExistScalpStrategy = true;
                            // Tags 15, 499 and 599 are added only when NewOrderBox_Jalrelor is not
                            // "1" and the symbol lacks "TC.F2.". Tag 699 depends only on the
                            // symbol.
                            if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                            {
                                combobox_OrderType.Items.Add(scalpStrategy);
                                // The null checks skip 499 or 599 when the matrix already has HIT
                                // or JOIN.
                                if (tempQuote != null)
                                {
                                    combobox_OrderType.Items.Add(tempQuote);
                                }
                                if (tempOwnSide != null)
                                {
                                    combobox_OrderType.Items.Add(tempOwnSide);
                                }
                            }
                            if (!m_symbol.Contains("TC.F2."))
                            {
                                combobox_OrderType.Items.Add(tempLst);
                            }
                        }
                    }
                }
                // Runs only when no key mapped to "2", and appends the same group after all matrix
                // items. Here 499 and 599 are built whatever HIT or JOIN hold. The tooltip of the
                // tag 15 item uses resource "NewOrderBox.k63" rather than "NewOrderBox.k62".
                if (!isExistScalpStrategy) {
                    ComboBoxItem tempQuote = new ComboBoxItem();
                    tempQuote.Content = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                    tempQuote.Tag = "499";
                    var quoteToolTip = new System.Windows.Controls.ToolTip();
                    quoteToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    quoteToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                    tempQuote.ToolTip = quoteToolTip;

                    ComboBoxItem tempOwnSide = new ComboBoxItem();
                    tempOwnSide.Content = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                    tempOwnSide.Tag = "599";
                    var ownSideToolTip = new System.Windows.Controls.ToolTip();
                    ownSideToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    ownSideToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                    tempOwnSide.ToolTip = ownSideToolTip;
                    
                    ComboBoxItem tempLst = new ComboBoxItem();
                    tempLst.Content = Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                    tempLst.Tag = "699";
                    var lstToolTip = new System.Windows.Controls.ToolTip();
                    lstToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    lstToolTip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                    tempLst.ToolTip = lstToolTip;
                    

                    ComboBoxItem scalpStrategy = new ComboBoxItem();
                    scalpStrategy.Content = Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                    scalpStrategy.Tag = "15";
                    var scalpStrategyToolTip = new System.Windows.Controls.ToolTip();
                    scalpStrategyToolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    scalpStrategyToolTip.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                    scalpStrategy.ToolTip = scalpStrategyToolTip;
                    // Setting the flag here has no further effect inside this method.
                    isExistScalpStrategy = true;
                    // The same display conditions as in the loop apply here, so these three items
                    // appear only together, and 699 only when the symbol lacks "TC.F2.".
                    if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                    {
                        combobox_OrderType.Items.Add(scalpStrategy);
                        combobox_OrderType.Items.Add(tempQuote);
                        combobox_OrderType.Items.Add(tempOwnSide);
                    }
                    if (!m_symbol.Contains("TC.F2."))
                    {
                        combobox_OrderType.Items.Add(tempLst);
                    }
                }

                // The two red items are always appended last. Their tags 300 and 400 differ from
                // the matrix tags 3 and 4, though their labels reuse the resources
                // "NewOrderBox.k06.3" and "NewOrderBox.k06.4". Both carry the "NewOrderBox.k63"
                // tooltip.
                ComboBoxItem comboBoxItem_except = new ComboBoxItem();
                comboBoxItem_except.Tag = "300";
                comboBoxItem_except.Content = Func.GetResource("NewOrderBox.k06.3", "STOP").ToString();
                comboBoxItem_except.Foreground = System.Windows.Media.Brushes.Red;

                var comboBoxItem_except_toolTip = new System.Windows.Controls.ToolTip();
                comboBoxItem_except_toolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                comboBoxItem_except_toolTip.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                comboBoxItem_except.ToolTip = comboBoxItem_except_toolTip;
                combobox_OrderType.Items.Add(comboBoxItem_except);

                ComboBoxItem comboBoxItem_except1 = new ComboBoxItem();
                comboBoxItem_except1.Tag = "400";
                comboBoxItem_except1.Content = Func.GetResource("NewOrderBox.k06.4", "STPLMT").ToString();
                comboBoxItem_except1.Foreground = System.Windows.Media.Brushes.Red;

                var comboBoxItem_except1_toolTip = new System.Windows.Controls.ToolTip();
                comboBoxItem_except1_toolTip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                comboBoxItem_except1_toolTip.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                comboBoxItem_except1.ToolTip = comboBoxItem_except1_toolTip;
                combobox_OrderType.Items.Add(comboBoxItem_except1);

                // Once this point is reached inside the try, the list holds at least items 300 and
                // 400, so the check passes.
                if (combobox_OrderType.Items.Count > 0) {
                    string orderTypeKey = "2";
                    // Maps 0 to "2", 1 to "599", 2 to "499" and 3 to "699". Any other value keeps
                    // the default "2".
                    switch (m_OrderTypeSelect) {
                        case 0:
                            orderTypeKey = "2";
                            break;
                        case 1:
                            orderTypeKey = "599";
                            break;
                        case 2:
                            orderTypeKey = "499";
                            break;
                        case 3:
                            orderTypeKey = "699";
                            break;
                    }
                    bool itemSelected = false;
                    // The first item whose tag matches is selected. Every item added above has a
                    // non-null Tag, so the ToString call has a value to work on.
                    foreach (ComboBoxItem item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList()) {
                        if (item.Tag.ToString() == orderTypeKey) {
                            combobox_OrderType.SelectedItem = item;
                            itemSelected = true;
                            break;
                        }
                    }
                    // When the wanted item was filtered out, index 0 is chosen instead. For
                    // example, with m_OrderTypeSelect 3 and a symbol containing "TC.F2.", item 699
                    // was never added, so the first item in the list is selected.
                    if (!itemSelected) {
                        combobox_OrderType.SelectedIndex = 0;
                    }
                }
            } catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            SetOrderTypeAndTimeInForce();
        }

        /// <summary>
        /// Unsubscribes quotes (with argument 1) and greeks for each symbol in m_list_subSymbol,
        /// then empties both m_list_subSymbol and Dic_quotesymbol. All of this shares one try. If
        /// an unsubscribe call throws, the loop stops and the two Clear calls are skipped, so both
        /// collections keep their entries.
        /// </summary>
        public void UnSubAll() {
            try {
                Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubAll");
                // Looping directly over m_list_subSymbol means it must not be changed while the
                // loop runs; it is cleared only after the loop ends.
                foreach (string s in m_list_subSymbol) {
                    Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubSymbol:" + s);
                    Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubGreeks:" + s);
                    QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, s);
                    QuasaVan.Quote.UnSubGreeks(QuoteAPI, s, "");
                }
                m_list_subSymbol.Clear();
                Dic_quotesymbol.Clear();
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Releases only orderData.Symbol, with the same two calls UnSubAll makes for each symbol.
        /// m_list_subSymbol and Dic_quotesymbol are left unchanged.
        /// </summary>
        private void UnSubQuoteUpdate() {
            Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubSymbol:" + orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubGreeks:" + orderData.Symbol);
            QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, orderData.Symbol);
            QuasaVan.Quote.UnSubGreeks(QuoteAPI, orderData.Symbol, "");
        }

        /// <summary>
        /// Drops only the quote subscription for symbol_underlying; no greeks call is made for it.
        /// It pairs with SubQuoteUpdate_underlying, which uses the same argument 1.
        /// </summary>
        private void UnSubQuoteUpdate_underlying() {
            Func.SystemLogger(Define.LogStatus.Debug, this, "UnSubSymbol Underlying:" + symbol_underlying);
            QuasaVan.Quote.UnSubSymbol(QuoteAPI, 1, symbol_underlying);
        }
        /// <summary>
        /// Makes the outer grid and the second panel visible and copies m_delta into text_delta.
        /// </summary>
        private void ShowGreek()
        {
            grid_msg.Visibility = Visibility.Visible;
            this.stackPanel_msg2.Visibility = Visibility.Visible;
            text_delta.Text = m_delta;
        }
        private void HideGreek() {

            // The outer grid is collapsed only when the first panel is collapsed too, so a message
            // still shown in stackPanel_msg1 stays visible.
            if (stackPanel_msg1.Visibility == Visibility.Collapsed)
                {
                    grid_msg.Visibility = Visibility.Collapsed;
                }

            stackPanel_msg2.Visibility = Visibility.Collapsed;
            // text_delta is refreshed from m_delta even while hidden.
            text_delta.Text = m_delta;
        }
        /// <summary>
        /// Fills the price fields for OrderType "2", "3" and "4" from orderData; any other
        /// OrderType leaves all fields untouched. m_side 2 takes Bid, m_side 1 takes Ask, and any
        /// other side takes TradingPrice. A value of "0", "-" or "" is then replaced by
        /// ReferencePrice. For example, with m_side 2 and Bid "-", textBox_price ends up holding
        /// ReferencePrice.
        /// </summary>
        private void SetPriceByOrderType()
        {
            switch (OrderType)
            {
                case "2":
                    if (m_side == 2)
                    {
                        textBox_price.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_price.Text = orderData.Ask;
                    }
                    else
                    {
                        // TradingPrice is copied only when it parses as a decimal. Otherwise the
                        // previous text stays and still goes through the fallback check below.
                        decimal p = 0;
                        if (decimal.TryParse(orderData.TradingPrice, out p))
                        {
                            textBox_price.Text = orderData.TradingPrice;
                        }
                    }
                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                // Only textBox_stopPrice changes for "3", and TradingPrice is copied without a
                // parse check.
                case "3":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }

                    break;
                // For "4", the stop and limit fields both receive the same side's price.
                case "4":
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
                    // For code 4, the no-quote fallback is applied to textBox_limitPrice and
                    // textBox_stopPrice.
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
            }
        }

        /// <summary>
        /// Same as SetPriceByOrderType except for OrderType "2". There, textBox_price takes the
        /// bid, ask or trading price only while the price field equals "0". Other typed text is
        /// kept unless it is "0", "-" or "". Cases "3" and "4" always overwrite their fields.
        /// </summary>
        private void ResetPriceByOrderType()
        {
            switch (OrderType)
            {
                case "2":
                    // price is compared as the string "0". A value such as "0.0" therefore does
                    // not trigger the refill.
                    if (price == "0")
                    {
                        if (m_side == 2)
                        {
                            textBox_price.Text = orderData.Bid;
                        }
                        else if (m_side == 1)
                        {
                            textBox_price.Text = orderData.Ask;
                        }
                        else
                        {
                            decimal p = 0;
                            if (decimal.TryParse(orderData.TradingPrice, out p))
                            {
                                textBox_price.Text = orderData.TradingPrice;
                            }
                        }
                    }
                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                case "3":
                    if (m_side == 2)
                    {
                         textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                         textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }
                    
                     if(  textBox_stopPrice.Text == "0" ||  textBox_stopPrice.Text == "-" ||  textBox_stopPrice.Text == "")
                     {
                          textBox_stopPrice.Text = orderData.ReferencePrice;
                     }
                     
                    break;
                case "4":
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
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
            }
        }
        /// <summary>
        /// Behaves the same as SetPriceByOrderType for every OrderType, overwriting the fields from
        /// orderData without checking price first.
        /// </summary>
        private void ResetPriceByOrderType_update()
        {
            switch (OrderType)
            {
                case "2":
                    if (m_side == 2)
                    {
                        textBox_price.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_price.Text = orderData.Ask;
                    }
                    else
                    {
                        decimal p = 0;
                        if (decimal.TryParse(orderData.TradingPrice, out p))
                        {
                            textBox_price.Text = orderData.TradingPrice;
                        }
                    }
                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                case "3":
                    if (m_side == 2)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "4":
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
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {

                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
            }
        }

        /// <summary>
        /// Subscribes quotes for symbol_underlying with argument 1 and logs the value returned by
        /// SubSymbol. Greeks are not subscribed for the underlying.
        /// </summary>
        private void SubQuoteUpdate_underlying() {
            Func.SystemLogger(Define.LogStatus.Debug, this, "SubSymbol underlying in Quoteupdate:" + symbol_underlying);
            var ret = QuasaVan.Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
            Func.SystemLogger(Define.LogStatus.Debug, this, "SubSymbol  in Quoteupdate ret=" + ret);
        }
    }
}
