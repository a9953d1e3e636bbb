/*
 * Turns account positions into legs of the strategy-analysis list held in Common.orderDatas, takes
 * them out again, and handles the list's delete, new-order, delete-all and strategy-combo
 * controls. A position becomes one leg per held side: side 1 with a positive quantity and side 2
 * with a negative one. Positions are shared through Order.Common.positionDatas, whose IsAnalysis
 * and EnableAnalysis flags these handlers keep in step with the list. When many legs are removed
 * at once, the orderDatas_CollectionChanged handler is detached first and attached again
 * afterwards. Every removed leg is unsubscribed and announced by an "OptionTrader_DeleteOrder"
 * message whose text is "strike,callput,side". After a delete, the position day P&L in
 * StrategyAnalysis.analysisData is summed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Adds up to two analysis legs for one position, one for the long quantity and one for the
        /// short quantity. The position must belong to the current trade account, or to a member of
        /// that account's group.
        /// </summary>
        private void AddPositionDataToAnalysis(Order.PositionData pd)
        {
            // Any exception is caught and dropped without logging, so a leg that was already
            // written to the list stays there.
            try
            {
                // Set only when the position passes the account check below; it stays false for a
                // position from another account.
                bool flag = false;
                decimal d1;
                // If the strike text does not parse, d1 stays 0, and 0 is then used as the key
                // into strike_strikePrice_map.
                decimal.TryParse(pd.StrikePrice, out d1);
                // The key has the form "BrokerID-Account". For example, broker "B1" and account
                // "123" give "B1-123".
                string key = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                // For a group account, the position's own "BrokerID-Account" must appear in the
                // group's member list.
                if (AccountSelector.accountGroupDetail.ContainsKey(key))
                {
                    if (AccountSelector.accountGroupDetail[key].Contains(pd.BrokerID + "-" + pd.Account))
                        flag = true;
                }
                else
                {
                    // With no group, only the account string is compared; the broker ID is not
                    // checked.
                    if (pd.Account != Common.m_trade_account.Account)
                        return;
                    flag = true;
                }
                if (!flag)
                    return;
                // The first two existing analysis rows that hold a position for this symbol are
                // looked up. The first leg added replaces the first row; when both long and short
                // are held, the short leg then takes the second row, or is appended if there is none.
                int index = -1;
                int nextIndex = -1;
                // IndexOf gives the index of the first element equal to the matched row. Rows with
                // Position 0 are never reused, so legs entered by hand keep their place.
                foreach (OrderData orderData1 in Common.orderDatas)
                {
                    if (orderData1.Symbol == pd.Symbol && orderData1.Position != 0)
                    {
                        if (index >= 0)
                        {
                            nextIndex = Common.orderDatas.IndexOf(orderData1);
                            break;
                        }
                        index = Common.orderDatas.IndexOf(orderData1);
                    }
                }
                string str;
                // An empty CallPut marks a product that is not an option. For these the IV and
                // greek columns show "－", and delta is a fixed ratio.
                if (pd.CallPut == "")
                {
                    string strikePrice_SetPRIADJ;
                    // On GALAXY, delta is target_point_value / point_value with frac_Delta
                    // decimals; for example, 200 / 50 with frac_Delta 2 gives "4.00". Elsewhere it
                    // is 1 in the same format, such as "1.00".
                    if (Common.TCSystemName == "GALAXY")
                        strikePrice_SetPRIADJ = (Common.target_point_value / Common.point_value).ToString("F" + Common.frac_Delta);
                    else
                        strikePrice_SetPRIADJ = 1.ToString("F" + Common.frac_Delta);
                    if (pd.SumLongQty > 0)
                    {
                        string securityName = "";
                        Common.strike_strikePrice_map.TryGetValue(d1, out securityName);
                        // The long leg gets side 1, the long average price and a position equal to
                        // SumLongQty. The missing greeks are filled with "－".
                        OrderData orderData1 = new OrderData(pd.Symbol, Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 1, pd.TradingPrice, pd.LongAvgPriceString, d1, securityName, "", pd.ExpirationDate, "－", "－", "－", strikePrice_SetPRIADJ, "－", "－", "－", pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, pd.SumLongQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        // The leg holds a reference to itself in dataobj, as every leg built in
                        // this file does.
                        orderData1.dataobj = orderData1;
                        // A symbol starting "TC.S." trades in steps of 100 shares. This rule is
                        // applied only in the branch for products that are not options.
                        if (orderData1.Symbol.StartsWith("TC.S."))
                            orderData1.QtyIncrement = 100;
                        // This runs on the OrderType2 the constructor set; the OrderType2 chosen
                        // from the trade preference below is assigned later.
                        orderData1.ChangeOrderTypeByOrderType2();
                        orderData1.TimeInForce = 1;
                        // An existing position row is overwritten in place and keeps its quote
                        // subscription. Only a newly appended leg is subscribed with SubSymbol.
                        if (index >= 0)
                        {
                            lock (Common.orderDatas)
                                Common.orderDatas[index] = orderData1;
                        }
                        else
                        {
                            lock (Common.orderDatas)
                                Common.orderDatas.Add(orderData1);
                            SubSymbol(orderData1);
                        }
                        // The long leg has used the first row, so the short leg moves on to the
                        // second row. If only one row existed, nextIndex is -1 and the short leg
                        // is appended.
                        index = nextIndex;
                        string price = Util.GetTradePreferenceSetting(orderData1.Symbol).PRICE;
                        // The trade preference's PRICE code is mapped to OrderType2: "1" gives 2,
                        // "2" gives 1, "3" gives 3 and "0" gives 4. Any other code leaves
                        // OrderType2 unchanged. The leg is already in the list when this happens.
                        switch (price)
                        {
                            case "1":
                                orderData1.OrderType2 = 2;
                                break;
                            case "2":
                                orderData1.OrderType2 = 1;
                                break;
                            case "3":
                                orderData1.OrderType2 = 3;
                                break;
                            case "0":
                                orderData1.OrderType2 = 4;
                                break;
                        }
                    }
                    // The short leg gets side 2 and a negative position; 3 contracts short gives
                    // -3. It is the last leg, so index is not moved on.
                    if (pd.SumShortQty > 0)
                    {
                        string securityName = "";
                        Common.strike_strikePrice_map.TryGetValue(d1, out securityName);
                        OrderData orderData1 = new OrderData(pd.Symbol, Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 2, pd.TradingPrice, pd.ShortAvgPriceString, d1, securityName, "", pd.ExpirationDate, "－", "－", "－", strikePrice_SetPRIADJ, "－", "－", "－", pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, -pd.SumShortQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        orderData1.dataobj = orderData1;
                        if (orderData1.Symbol.StartsWith("TC.S."))
                            orderData1.QtyIncrement = 100;
                        orderData1.ChangeOrderTypeByOrderType2();
                        orderData1.TimeInForce = 1;
                        // Here SubSymbol runs inside the lock, unlike the long branch above, where
                        // it runs after the lock is released.
                        lock (Common.orderDatas)
                        {
                            if (index >= 0)
                            {
                                Common.orderDatas[index] = orderData1;
                            }
                            else
                            {
                                Common.orderDatas.Add(orderData1);
                                SubSymbol(orderData1);
                            }
                        }
                        string price = Util.GetTradePreferenceSetting(orderData1.Symbol).PRICE;
                        switch (price)
                        {
                            case "1":
                                orderData1.OrderType2 = 2;
                                break;
                            case "2":
                                orderData1.OrderType2 = 1;
                                break;
                            case "3":
                                orderData1.OrderType2 = 3;
                                break;
                            case "0":
                                orderData1.OrderType2 = 4;
                                break;
                        }
                    }
                }
                else
                {
                    // An option's delta is passed on as text. GALAXY uses pd.Delta unchanged, and
                    // other systems scale it by the point-value ratio.
                    str = "";
                    if (Common.TCSystemName == "GALAXY")
                    {
                        str = pd.Delta;
                    }
                    else
                    {
                        double result1 = 0.0;
                        // A delta that does not parse counts as 0.0, so the leg shows delta 0.
                        double.TryParse(pd.Delta, out result1);
                        // For example, delta 0.5 with target_point_value 200 and point_value 50
                        // gives 0.5 / 4 = 0.125.
                        double num = result1 / (double)(Common.target_point_value / Common.point_value);
                        str = num.ToString();
                    }
                    if (pd.SumLongQty > 0)
                    {
                        string securityName = "";
                        Common.strike_strikePrice_map.TryGetValue(d1, out securityName);
                        // An option leg carries the position's IV, BIV, SIV, Gamma, Theta and
                        // Vega, but it gets no QtyIncrement override.
                        OrderData orderData = new OrderData(pd.Symbol, Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 1, pd.TradingPrice, pd.LongAvgPriceString, d1, securityName, "", pd.ExpirationDate, pd.IV, pd.BIV, pd.SIV, str, pd.Gamma, pd.Theta, pd.Vega, pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, pd.SumLongQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        orderData.dataobj = orderData;
                        orderData.ChangeOrderTypeByOrderType2();
                        orderData.TimeInForce = 1;
                        lock (Common.orderDatas)
                        {
                            if (index >= 0)
                            {
                                Common.orderDatas[index] = orderData;
                            }
                            else
                            {
                                Common.orderDatas.Add(orderData);
                                SubSymbol(orderData);
                            }
                        }
                        // As in the branch above, the short leg takes the second row found, or is
                        // appended if there was none.
                        index = nextIndex;
                        string price = Util.GetTradePreferenceSetting(orderData.Symbol).PRICE;
                        switch (price)
                        {
                            case "1":
                                orderData.OrderType2 = 2;
                                break;
                            case "2":
                                orderData.OrderType2 = 1;
                                break;
                            case "3":
                                orderData.OrderType2 = 3;
                                break;
                            case "0":
                                orderData.OrderType2 = 4;
                                break;
                        }
                    }
                    // The short option leg follows the same rule: negative position, and it reuses
                    // the row index left by the long leg.
                    if (pd.SumShortQty > 0)
                    {
                        string securityName = "";
                        Common.strike_strikePrice_map.TryGetValue(d1, out securityName);
                        OrderData orderData = new OrderData(pd.Symbol, Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 2, pd.TradingPrice, pd.ShortAvgPriceString, d1, securityName, "", pd.ExpirationDate, pd.IV, pd.BIV, pd.SIV, str, pd.Gamma, pd.Theta, pd.Vega, pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, -pd.SumShortQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        orderData.dataobj = orderData;
                        orderData.ChangeOrderTypeByOrderType2();
                        orderData.TimeInForce = 1;
                        lock (Common.orderDatas)
                        {
                            if (index >= 0)
                            {
                                Common.orderDatas[index] = orderData;
                            }
                            else
                            {
                                Common.orderDatas.Add(orderData);
                                SubSymbol(orderData);
                            }
                        }
                        string price = Util.GetTradePreferenceSetting(orderData.Symbol).PRICE;
                        switch (price)
                        {
                            case "1":
                                orderData.OrderType2 = 2;
                                break;
                            case "2":
                                orderData.OrderType2 = 1;
                                break;
                            case "3":
                                orderData.OrderType2 = 3;
                                break;
                            case "0":
                                orderData.OrderType2 = 4;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes the analysis rows of a position that has just been taken out, then tells other
        /// windows which legs to delete.
        /// </summary>
        private void RemovePositionDataFromAnalysis(Order.PositionData pd)
        {
            // A flat position (no long and no short quantity) has no legs, so nothing is removed
            // and no message is sent.
            if (pd.SumLongQty <= 0 && pd.SumShortQty <= 0)
                return;
            // The loop runs over a snapshot copy, because removing items from the collection while
            // enumerating it directly would throw. Every row with a non-zero position for this
            // symbol goes, whatever its side.
            foreach (OrderData orderData in Common.orderDatas.Cast<OrderData>().ToList<OrderData>())
            {
                if (orderData.Symbol == pd.Symbol && orderData.Position != 0)
                    Common.orderDatas.Remove(orderData);
            }
            if (pd.SumLongQty > 0)
            {
                // The message text is "strike,callput,side" with side 1 for long; for example,
                // "18000,C,1".
                string parameter = pd.StrikePrice + "," + pd.CallPut + "," + 1;
                Func.SendMessage(this, Define.MessageType.WindowEnvent, parameter, "OptionTrader_DeleteOrder");
            }
            // A second message, with side 2, is sent only when a short quantity is held.
            if (pd.SumShortQty <= 0)
                return;
            string parameter1 = pd.StrikePrice + "," + pd.CallPut + "," + 2;
            Func.SendMessage(this, Define.MessageType.WindowEnvent, parameter1, "OptionTrader_DeleteOrder");
        }

        /// <summary>
        /// Sets the EnableAnalysis flag of every account position to match the current scenario
        /// type. It is static, so it can run without an instance of this control.
        /// </summary>
        public static void ChangePositionEnableAnalysis()
        {
            try
            {
                // Scenario type 1 turns analysis off for every position.
                if (Common.scenarioType == 1)
                {
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData positionData in Order.Common.positionDatas.ToList<Order.PositionData>())
                            positionData.EnableAnalysis = false;
                    }
                }
                else
                {
                    // Scenario type 2 only ever turns the flag on. Any scenario type other than 1
                    // or 2 leaves all flags unchanged.
                    if (Common.scenarioType != 2)
                        return;
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData positionData in Order.Common.positionDatas.ToList<Order.PositionData>())
                        {
                            // Because && binds tighter than ||, a position qualifies if its symbol
                            // is subscribed, or if month shifting is off and it is the target
                            // underlying.
                            if (Common.list_sub_symbols.Contains(positionData.Symbol) || !Common.futureMonthShift && Common.target_symbol_underlying == positionData.Symbol)
                                positionData.EnableAnalysis = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetFilter()
        {
        }

        /// <summary>
        /// Handles the delete button of a list row, whose Tag holds that row's OrderData. A detail
        /// row removes one leg; a group header row removes every leg in its group. In both cases
        /// the position P&amp;L is then summed again.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the sender is not a Button, the cast gives null and the exception this causes
                // is logged by the catch below.
                OrderData orderData = (sender as Button).Tag as OrderData;
                if (orderData != null)
                {
                    if (orderData.IsDetail)
                    {
                        lock (Common.orderDatas)
                            Common.orderDatas.Remove(orderData);
                        // Each removed leg drops its quote and custom-greek subscriptions and
                        // sends a delete message with its own side.
                        UnSubSymbol(orderData);
                        PricePLList.oldparam = string.Empty;
                        UnSubCustomGreeks(orderData.Symbol);
                        string parameter = orderData.GetStrikePrice() + "," + orderData.CallPut + "," + orderData.Side;
                        Func.SendMessage(this, Define.MessageType.WindowEnvent, parameter, "OptionTrader_DeleteOrder");
                        // A leg backed by a position also clears IsAnalysis on the matching
                        // account positions, so they are not shown as analysed any more.
                        if (orderData.Position != 0)
                        {
                            lock (Order.Common.positionDatas)
                            {
                                foreach (Order.PositionData positionData in Order.Common.positionDatas.ToList<Order.PositionData>())
                                {
                                    // Group membership is tested with accountGroupMap, but the
                                    // member list is read from accountGroupDetail. Without a
                                    // group, both broker ID and account must match.
                                    if (AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                                    {
                                        if (positionData.Symbol == orderData.Symbol && AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account].Contains(positionData.BrokerID + "-" + positionData.Account))
                                            positionData.IsAnalysis = false;
                                    }
                                    else if (positionData.Symbol == orderData.Symbol && positionData.BrokerID == Common.m_trade_account.BrokerID && positionData.Account == Common.m_trade_account.Account)
                                        positionData.IsAnalysis = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The handler is detached so that it does not run once per removed leg. It
                        // is attached again below and then called once for the whole batch.
                        Common.orderDatas.CollectionChanged -= new NotifyCollectionChangedEventHandler(orderDatas_CollectionChanged);
                        // The removed group is dropped from the set of expanded groups.
                        list_expand_group.Remove(orderData.Group);
                        foreach (OrderData orderData1 in Common.orderDatas.Cast<OrderData>().ToList<OrderData>())
                        {
                            if (orderData1.Group == orderData.Group)
                            {
                                lock (Common.orderDatas)
                                    Common.orderDatas.Remove(orderData1);
                                UnSubSymbol(orderData1);
                                PricePLList.oldparam = string.Empty;
                                UnSubCustomGreeks(orderData1.Symbol);
                                string parameter = orderData1.GetStrikePrice() + "," + orderData1.CallPut + "," + orderData1.Side;
                                Func.SendMessage(this, Define.MessageType.WindowEnvent, parameter, "OptionTrader_DeleteOrder");
                                if (orderData1.Position != 0)
                                {
                                    lock (Order.Common.positionDatas)
                                    {
                                        foreach (Order.PositionData positionData in Order.Common.positionDatas.ToList<Order.PositionData>())
                                        {
                                            if (AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                                            {
                                                if (positionData.Symbol == orderData1.Symbol && AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account].Contains(positionData.BrokerID + "-" + positionData.Account))
                                                    positionData.IsAnalysis = false;
                                            }
                                            else if (positionData.Symbol == orderData1.Symbol && positionData.BrokerID == Common.m_trade_account.BrokerID && positionData.Account == Common.m_trade_account.Account)
                                                positionData.IsAnalysis = false;
                                        }
                                    }
                                }
                            }
                        }
                        Common.orderDatas.CollectionChanged += new NotifyCollectionChangedEventHandler(orderDatas_CollectionChanged);
                        // The handler is called with a null sender and null arguments, so it has
                        // to accept both.
                        orderDatas_CollectionChanged(null, null);
                    }
                }
                // This step runs even when the Tag held no OrderData. It creates analysisData and
                // StrategyAnalysis.self if they are missing, then clears the analysis before
                // summing.
                if (StrategyAnalysis.analysisData == null)
                    StrategyAnalysis.analysisData = new AnalysisData();
                StrategyAnalysis.analysisData.PositionPL = Decimal.Zero;
                if (StrategyAnalysis.self == null)
                    StrategyAnalysis.self = new StrategyAnalysis();
                StrategyAnalysis.self.ClearData();
                foreach (OrderData leg in Common.orderDatas)
                {
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData positionData in Order.Common.positionDatas.ToList<Order.PositionData>())
                        {
                            // DayPL is added for each position that is shown, is in analysis, has
                            // a remaining position-backed leg with the same symbol, and belongs
                            // exactly to the current trade account. Members of the account's group
                            // are not counted here.
                            if (positionData.IsShow && positionData.IsAnalysis && positionData.Symbol == leg.Symbol && positionData.BrokerID == Common.m_trade_account.BrokerID && positionData.Account == Common.m_trade_account.Account && leg.Position != 0)
                                StrategyAnalysis.analysisData.PositionPL += positionData.DayPL;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens a modal order box for the checked legs. Nothing happens when no leg is checked,
        /// and a message dialog appears when their quantities add up to zero or less.
        /// </summary>
        private void btn_NewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Common.orderDatas.Count == 0)
                    return;
                int num1 = 0;
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (orderData.IsAnalysis)
                        ++num1;
                }
                // No leg is checked, so the click is ignored without any message.
                if (num1 == 0)
                    return;
                int num2 = 0;
                foreach (OrderData orderData in Common.orderDatas)
                {
                    // For example, checked legs with Qty 1 and 0 give 1, which opens the order
                    // box; Qty 0 and 0 give 0, which shows the dialog.
                    if (orderData.IsAnalysis)
                        num2 += orderData.Qty;
                }
                if (num2 > 0)
                {
                    OptionOrderBoxWindow optionOrderBoxWindow = new OptionOrderBoxWindow();
                    optionOrderBoxWindow.Icon = Application.Current.MainWindow.Icon;
                    // The order box control is placed inside its own window, which is owned by the
                    // main window and uses its icon.
                    OptionOrderBox optionOrderBox = new OptionOrderBox(0);
                    optionOrderBox.parent_window = optionOrderBoxWindow;
                    optionOrderBoxWindow.Content = optionOrderBox;
                    optionOrderBoxWindow.Owner = Application.Current.MainWindow;
                    List<OrderData> itemlist = new List<OrderData>();
                    foreach (OrderData orderData1 in Common.orderDatas.Cast<OrderData>().ToList<OrderData>())
                    {
                        if (orderData1.IsAnalysis)
                        {
                            string strikePriceSetPriadj = orderData1.StrikePrice_SetPRIADJ;
                            // Each checked leg is copied into a new OrderData marked IsOrderBox
                            // with its own dataobj, so changes made in the order box do not reach
                            // the analysis rows.
                            OrderData orderData2 = new OrderData(orderData1.Symbol, orderData1.Name, orderData1.SecurityName, orderData1.Side, orderData1.Price, orderData1.AvgPrice, Decimal.Zero, strikePriceSetPriadj, orderData1.CallPut, orderData1.EndDate, orderData1.IV, orderData1.BIV, orderData1.SIV, orderData1.Delta, orderData1.Gamma, orderData1.Theta, orderData1.Vega, orderData1.Bid, orderData1.Ask, orderData1.TradingPrice, orderData1.BidVolume, orderData1.AskVolume, orderData1.Position, orderData1.ReferencePrice, orderData1.IsDetail, orderData1.StrategyNo, orderData1.HV20, orderData1.PIV, 0);
                            // The constructor does not take the order settings, so mid price,
                            // order type, position effect, quantity limits, margin and price
                            // limits are copied one by one afterwards.
                            orderData2.Mid = orderData1.Mid;
                            orderData2.IsOrderBox = true;
                            orderData2.dataobj = orderData2;
                            orderData2.OrderType = orderData1.OrderType;
                            orderData2.OrderType2 = orderData1.OrderType2;
                            orderData2.OrderTypeIndex = orderData1.OrderTypeIndex;
                            orderData2.PositionEffect = orderData1.PositionEffect;
                            orderData2.PositionIndex = orderData1.PositionIndex;
                            orderData2.TimeInForce = orderData1.TimeInForce;
                            orderData2.Qty = orderData1.Qty;
                            orderData2.OrderQty = orderData1.OrderQty;
                            orderData2.QtyIncrement = orderData1.QtyIncrement;
                            orderData2.QtyMax = orderData1.QtyMax;
                            orderData2.Margin = orderData1.Margin;
                            orderData2.QtyMin = orderData1.QtyMin;
                            orderData2.LimitPrice = orderData1.LimitPrice;
                            orderData2.StopPrice = orderData1.StopPrice;
                            orderData2.UpperLimitPrice = orderData1.UpperLimitPrice;
                            orderData2.LowerLimitPrice = orderData1.LowerLimitPrice;
                            itemlist.Add(orderData2);
                        }
                    }
                    // The summary figures are copied into the new order box's data before its legs are
                    // added (their cost counts the margin) and the modal dialog opens.
                    optionOrderBox.sodata.Equity = StrategyOrder.sodata.Equity;
                    optionOrderBox.sodata.Point = StrategyOrder.sodata.Point;
                    optionOrderBox.sodata.PointTitle = StrategyOrder.sodata.PointTitle;
                    optionOrderBox.sodata.MarketValue = StrategyOrder.sodata.MarketValue;
                    optionOrderBox.sodata.MarketValueTitle = StrategyOrder.sodata.MarketValueTitle;
                    Func.SendMessage(this, Define.MessageType.WindowEnvent, itemlist, "OptionTrader_AddOrderData");
                    // ShowDialog blocks until the order box window is closed.
                    optionOrderBoxWindow.ShowDialog();
                }
                else
                    new DialogWindow(true)
                    {
                        // This dialog has its OK and No buttons hidden and shows only the
                        // localized text k1408, with an English fallback.
                        Owner = Application.Current.MainWindow,
                        btn_ok = {
              Visibility = Visibility.Collapsed
            },
                        btn_no = {
              Visibility = Visibility.Collapsed
            },
                        txtBlock1 = {
              Text = Func.GetResource("OptionTrader.k1408", "Please select order qty.").ToString()
            }
                    }.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the whole analysis list. It unsubscribes and announces every leg, resets the
        /// scenario, takes every account position out of analysis, and then recalculates the
        /// totals.
        /// </summary>
        private void btn_DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set before the empty check, so it is set even when there is nothing
                // to delete.
                Common.IsDeteleOrder = true;
                if (Common.orderDatas.Count == 0)
                    return;
                // The handler is detached while the legs are cleared. After it is attached again,
                // it is not called by hand; UpdatePointAndMargin and UpdateGreeksTotal run
                // instead.
                Common.orderDatas.CollectionChanged -= new NotifyCollectionChangedEventHandler(orderDatas_CollectionChanged);
                Func.SendMessage(this, Define.MessageType.WindowEnvent, "", "OptionTrader_DisableSelectScenario");
                // Each leg is unchecked, unsubscribed and announced by a delete message before the
                // list itself is cleared.
                foreach (OrderData orderData in Common.orderDatas.Cast<OrderData>().ToList<OrderData>())
                {
                    orderData.IsAnalysis = false;
                    UnSubSymbol(orderData);
                    PricePLList.oldparam = string.Empty;
                    UnSubCustomGreeks(orderData.Symbol);
                    string parameter = orderData.GetStrikePrice() + "," + orderData.CallPut + "," + orderData.Side;
                    Func.SendMessage(this, Define.MessageType.WindowEnvent, parameter, "OptionTrader_DeleteOrder");
                }
                lock (Common.orderDatas)
                    Common.orderDatas.Clear();
                PricePLList.oldparam = string.Empty;
                // The scenario is reset to empty, and the same value is copied to
                // StrategyOrder.scenarioSelect, before ChangeScenarioType runs on it.
                Common.scenarioSelect = "";
                StrategyOrder.scenarioSelect = Common.scenarioSelect;
                ChangeScenarioType();
                Func.SendMessage(this, Define.MessageType.WindowEnvent, "", "OptionTrader_DeleteAllOrder");
                Func.SendMessage(this, Define.MessageType.WindowEnvent, "", "OptionTrader_DisableBuySell");
                try
                {
                    // This clears IsAnalysis on list_all_position, not on positionDatas, and then
                    // applies EnableAnalysis for the new scenario type. The inner try lets a
                    // failure here be logged while the handler is still attached again below.
                    foreach (Order.PositionData positionData in Order.Common.list_all_position.ToList<Order.PositionData>())
                        positionData.IsAnalysis = false;
                    ChangePositionEnableAnalysis();
                    StrategyOrder.sodata.IsAnalysisAll = false;
                    if (StrategyAnalysis.analysisData == null)
                        StrategyAnalysis.analysisData = new AnalysisData();
                    StrategyAnalysis.analysisData.PositionPL = Decimal.Zero;
                    if (StrategyAnalysis.self == null)
                        StrategyAnalysis.self = new StrategyAnalysis();
                    StrategyAnalysis.self.ClearData();
                    list_expand_group.Clear();
                    SetFilter();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                Common.orderDatas.CollectionChanged += new NotifyCollectionChangedEventHandler(orderDatas_CollectionChanged);
                UpdatePointAndMargin();
                UpdateGreeksTotal();
                // GC.Collect runs on a newly started thread of its own, and any exception there is
                // logged.
                new System.Threading.Thread((System.Threading.ThreadStart)(() =>
                {
                    try
                    {
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Picking a strategy from a row's combo box removes every leg of that row's group, then
        /// applies the chosen strategy. The item's Tag holds the strategy number, and the parent
        /// combo box's Tag holds the row.
        /// </summary>
        private void ComboBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ComboBoxItem comboBoxItem = sender as ComboBoxItem;
                if (comboBoxItem != null && comboBoxItem.Tag != null)
                {
                    string strategyno = comboBoxItem.Tag.ToString();
                    Decimal result = new Decimal();
                    ComboBox parent = comboBoxItem.Parent as ComboBox;
                    if (parent != null && parent.Tag != null)
                    {
                        OrderData orderData = parent.Tag as OrderData;
                        if (orderData != null)
                        {
                            list_expand_group.Remove(orderData.Group);
                            foreach (OrderData orderData1 in Common.orderDatas.Cast<OrderData>().ToList<OrderData>())
                            {
                                // Every row is checked here, not only the rows in the group, and
                                // the last positive strike wins. For example, strikes 17900, 0 and
                                // 18000 give 18000; with no positive strike the value stays 0.
                                if (orderData1.GetStrikePrice() > Decimal.Zero)
                                    result = orderData1.GetStrikePrice();
                                lock (Common.orderDatas)
                                {
                                    // Rows are removed without unsubscribing quotes and without
                                    // sending delete messages. The change-handler is not detached
                                    // during this loop.
                                    if (orderData1.Group == orderData.Group)
                                        Common.orderDatas.Remove(orderData1);
                                }
                            }
                        }
                    }
                    // SetStrategy is called even when the parent combo box or its row is missing,
                    // and in that case the strike passed is 0.
                    StrategyItem.SetStrategy(strategyno, result);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// After a selection in a strategy combo box, this adjusts the first leg of the strategy
        /// held in the row's dataobj2, which must be a List&lt;OrderData&gt;.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox != null && comboBox.Tag != null)
                {
                    OrderData orderData = comboBox.Tag as OrderData;
                    if (orderData != null && orderData.dataobj2 != null)
                    {
                        // For scenarios "203", "205", "208" and "210" on symbols starting "TC.O.",
                        // the first leg's Qty is set from the instrument's point value.
                        if (new string[4]
                {
                    "203",
                    "205",
                    "208",
                    "210"
                        }.Contains<string>(Common.scenarioSelect) && orderData.Symbol.StartsWith("TC.O."))
                        {
                            string pointValue = Util.GetInstrumentInfo(orderData.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.Info, null, " 203 Symbol=" + orderData.Symbol + " PointValue=" + pointValue);
                            Decimal result = new Decimal();
                            Decimal.TryParse(pointValue, out result);
                            // The point value is rounded up to a multiple of 100: 250 gives (2 +
                            // 1) * 100 = 300, while 300 stays 300. A value that does not parse
                            // gives 0, and Qty becomes 0.
                            if (result % new Decimal(100) != Decimal.Zero)
                                result = ((long)result / 100L + Decimal.One) * new Decimal(100);
                            int num = (int)result;
                            ((List<OrderData>)orderData.dataobj2)[0].Qty = num;
                        }
                        // For strategies "5" and "12", the first leg also takes the row's
                        // StrikePrice_SetPRIADJ.
                        switch (orderData.StrategyNo)
                        {
                            case "5":
                            case "12":
                                ((List<OrderData>)orderData.dataobj2)[0].StrikePrice_SetPRIADJ = orderData.StrikePrice_SetPRIADJ;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// When the combo box opens, half of its items are hidden according to the row's strategy
        /// number. The strategies in the first set hide items 6 to 11, and those in the second set
        /// hide items 0 to 5.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                // If the sender is not a ComboBox, the null it gives throws here, and the
                // exception is logged by the catch below.
                if (comboBox.Tag == null)
                    return;
                OrderData orderData = comboBox.Tag as OrderData;
                if (orderData == null)
                    return;
                string[] strArray1 = new string[6]
                {
                  "1",
                  "2",
                  "5",
                  "11",
                  "7",
                  "9"
                };
                string[] strArray2 = new string[6]
                {
                  "3",
                  "4",
                  "12",
                  "6",
                  "10",
                  "8"
                };
                // The combo box needs at least 12 ComboBoxItem entries; with fewer, the index
                // throws and the exception is logged. Nothing in this handler makes hidden items
                // visible again.
                if (strArray1.Contains<string>(orderData.StrategyNo))
                {
                    for (int index = 6; index <= 11; ++index)
                        (comboBox.Items[index] as ComboBoxItem).Visibility = Visibility.Collapsed;
                }
                else
                {
                    // A strategy number in neither set leaves every item as it is.
                    if (!strArray2.Contains<string>(orderData.StrategyNo))
                        return;
                    for (int index = 0; index <= 5; ++index)
                        (comboBox.Items[index] as ComboBoxItem).Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
