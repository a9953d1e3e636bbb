/*
 * Handles the framework's broadcast messages for the strategy order grid by switching on the Group
 * string. Depending on the group, it updates the shared Common.orderDatas list, symbol and greeks
 * subscriptions, localized labels, or the position-analysis flags. Two switches run one after the
 * other, but no group string appears in both, so each message is handled by at most one case. Most
 * cases that change the list detach orderDatas_CollectionChanged first and reattach it afterwards,
 * then call ReSendOrder to push the result on. Any exception is caught at the end and logged, so
 * the rest of the case is skipped for that message.
 */
using Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using System.Data;
using QuasaVan;

namespace OptionTrader
{
    public partial class StrategyOrder : UserControl
    {
        #region Event
        #region OnFrameworkMessageEx
        /// <summary>
        /// Single entry point for framework messages. MsgData's expected shape depends on Group: a
        /// List&lt;object&gt;, a PositionData or a list of them, a string[] or a
        /// List&lt;OrderData&gt;. Each case casts it itself, and most casts quietly yield null on a
        /// mismatch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group throws here, and the exception lands in the catch block at the end,
                // where it is only logged.
                switch (Group.ToString())
                {
                    case "OptionTrader_ChangeAccount":	//切換帳號
                        // On an account switch, each row is unsubscribed and then subscribed
                        // again, so quotes follow the new account. Its custom greeks are dropped
                        // and its order type is derived again from OrderType2.
                        foreach (OrderData data in Common.orderDatas)
                        {
                            UnSubSymbol(data);
                            SubSymbol(data);
                            PricePLList.oldparam = string.Empty;  //來變更By帳號重算PL的參數
                            UnSubCustomGreeks(data.Symbol);
                            data.ChangeOrderTypeByOrderType2();
                        }
                        break;

                    case "OptionTrader_OrderChangeExchage":
                        // Chooses between two label sets. The IsSSE set uses the resource keys
                        // ending in 2 for the greek headers, plus keys without the "期货" wording
                        // for the add-target button and the delta column.
                        if(Common.IsSSE)
                        {
                            detla = I4Framework.Func.GetResource("OptionTrader.k03172", "Δ\nDelta").ToString();
                            gamma = I4Framework.Func.GetResource("OptionTrader.k03182", "Γ\nGamma").ToString();
                            vega = I4Framework.Func.GetResource("OptionTrader.k03202", "ν\nVega").ToString();
                            btn_AddTarget.Content = I4Framework.Func.GetResource("OptionTrader.k03291", "加入标的").ToString();
                            // The position-delta column is found by its fixed index 20. Reordering
                            // the grid's columns would rename a different header, and a grid with
                            // fewer than 21 columns throws into the catch block.
                            myDataGrid.Columns[20].Header = I4Framework.Func.GetResource("OptionTrader.k03351", "头寸Delta").ToString();
                            
                        }
                        else
                        {
                            detla = I4Framework.Func.GetResource("OptionTrader.k03171", "Δ").ToString();
                            gamma = I4Framework.Func.GetResource("OptionTrader.k03181", "Γ").ToString();
                            vega = I4Framework.Func.GetResource("OptionTrader.k03201", "ν").ToString();
                            btn_AddTarget.Content = I4Framework.Func.GetResource("OptionTrader.k0329", "加入标的期货").ToString();
                            myDataGrid.Columns[20].Header = I4Framework.Func.GetResource("OptionTrader.k0335", "期货头寸Delta").ToString();
                        }
                            break;

                    case "OptionTrader_UpdatePointAndMargin":
                        // Point and margin are refreshed before the greek totals are summed, so
                        // the totals are computed from the updated values.
                        UpdatePointAndMargin();
                        UpdateGreeksTotal();
                        break;
                            
                    case "OptionTrader_ShowHidePriceColumn":
                        ShowHidePriceColumn();
                        break;
                        
                    case "OptionTrader_ChangeScenarioType":
                        ChangeScenarioType();
                        break;

                    case "LastFiveOrderBox_ShowOptionOrderBox":
                        // Expects at least five items: [0] a DataObject, then the point, order
                        // type, time-in-force and position-effect values as strings. A shorter
                        // list, or a non-DataObject at [0], fails further down and is only logged.
                        List<Object> objects = MsgData as List<Object>;
                        if (objects != null)
                        {
                            QuasaVan.DataObject dataObj = objects[0] as QuasaVan.DataObject;
                             //開啟單式委託視窗時，因為不知道災害復原下單的狀況，
                            //所以先不帶入一些與價格單位有關的資訊
                            var point = objects[1].ToString();
                            var orderType = objects[2].ToString();
                            var timeInForce = objects[3].ToString();
                            var positionEffect = objects[4].ToString();
                           

                            //修正以行情顯示的交易單位來下單
                            OptionOrderBoxWindow orderDataWindow = new OptionOrderBoxWindow();
                            // The dialog takes its icon and owner from the application's main
                            // window. Owner keeps it in front of that window while it is modal.
                            orderDataWindow.Icon = System.Windows.Application.Current.MainWindow.Icon;
                            OptionOrderBox optionOrderBox = new OptionOrderBox(0);
                                
                            orderDataWindow.Content = optionOrderBox;
                            orderDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                            #region Marked orderDataWindow.Show();

                            string value = "";
                            if (Common.TCSystemName == "GALAXY")
                            {
                                // Fills the cal.D2 field. On a GALAXY system it is the ratio of
                                // target_point_value to point_value; elsewhere it is 1. Example:
                                // frac_Delta 2, target_point_value 50, point_value 10 builds the
                                // format {0:F2} and gives "5.00". Elsewhere the same frac_Delta
                                // gives "1.00".
                                value = string.Format("{0:F" + Common.frac_Delta + "}", (Common.target_point_value / Common.point_value)); //選擇權 = 期貨 Delta/選擇權 Delta
                            }
                            else
                            {
                                value = string.Format("{0:F" + Common.frac_Delta + "}", 1); //選擇權 = 期貨 Delta/選擇權 Delta
                            }

                            #region 委托类型下拉框数据

                            decimal strikeprice;
                            // The TryParse result is ignored. An unparsable strike leaves
                            // strikeprice at 0, and the map is then looked up with 0.
                            decimal.TryParse(dataObj.StrikePrice, out strikeprice);
                            string strikeprice2 = "";
                            // On a missing key, TryGetValue sets strikeprice2 to null, not to the
                            // "" it started with.
                            Common.strike_strikePrice_map.TryGetValue(strikeprice, out strikeprice2); 

                            //当前商品
                            string PRIADJ_string = "";
                            // The fourth dot-separated part of the symbol is tested against each
                            // suffix in SetPRIADJ, and the first suffix it ends with is kept. If
                            // none match, PRIADJ_string stays empty. A symbol with fewer than four
                            // parts throws an index exception.
                            var symbol_parts = dataObj.Symbol.Split('.');
                            foreach (var item in Common.SetPRIADJ)
                            {
                                if (symbol_parts[3].EndsWith(item))
                                {
                                    PRIADJ_string = item;
                                    break;
                                }
                            }

                            // Unlike the TryParse above, int.Parse on Side and decimal.Parse on
                            // StrikePrice throw on malformed text. In that case no row is sent and
                            // the dialog never opens.
                            OrderData orderData = new OrderData(dataObj.Symbol,
                                                   QuasaVan.Util.GetProductShowNameWithSetPRIADJ(dataObj.Symbol, PRIADJ_string),
                                                  dataObj.SecurityName,
                                                  int.Parse(dataObj.Side),
                                                  dataObj.Price,
                                                  "",//bid
                                                  decimal.Parse(dataObj.StrikePrice),
                                                  strikeprice2,//strikeprice2
                                                  dataObj.CallPut,
                                                  point,
                                                  "－",//cal.V
                                                  "－",//cal.G
                                                  "－",//cal.D
                                                  value,//cal.D2
                                                  "－",//cal.R
                                                  "－",//cal.T
                                                  "－",//cal.I
                                                  dataObj.Price,//price
                                                  dataObj.Price,//price2
                                                  Util.ConvertToDisplay(dataObj.Symbol, dataObj.TradingPrice),//trading
                                                  0,//strategy
                                                  0,//strategy2
                                                  0,//quantity
                                                  Util.ConvertToDisplay(dataObj.Symbol, dataObj.ReferencePrice),// Convert( referenceprice)
                                                 true,
                                                 "",
                                                 "－",
                                                 "－",
                                                 0
                                       );
                            #endregion

                            //创建orderdata时，注意下数据的类型

                            orderData.dataobj = orderData;
                            // The quantity comes from the ticket's Qty text. The constructor
                            // received 0 for quantity, so this overwrites it.
                            orderData.Qty = int.Parse(dataObj.Qty);

                            #region 委托类型下拉框数据
                            // The box's order type: "1" market (the ticket's price type 4), else limit.
                            if (orderType == "1")
                                orderData.OrderType2 = 4;
                            // Runs whether or not OrderType2 was changed, so the order type is
                            // always derived from the current OrderType2. For any value other than
                            // "1", that is whatever the constructor left.
                            orderData.ChangeOrderTypeByOrderType2();
                            #endregion

                            // Time-in-force and position effect are parsed from the payload
                            // strings. Non-numeric text throws before the row is sent.
                            orderData.TimeInForce = int.Parse(timeInForce);
                            orderData.PositionEffect = int.Parse(positionEffect);

                            List<OrderData> datas = new List<OrderData>() { orderData }; 

                            // The row is broadcast before ShowDialog. ShowDialog blocks this
                            // handler until the window closes, so the break below runs only after
                            // the dialog is dismissed.
                            Func.SendMessage(this, Define.MessageType.ToClient, datas, "OptionTrader_AddOrderData");
                            orderDataWindow.ShowDialog();

                            
                            #endregion
                            
                        }
                        break;

                    case "OptionTrader_SymbolClassificationsUpdate":
                        // Arms a one-shot counter. The next OrderManager_UpdatePosition message
                        // spends it on GetGridCheckbox instead of syncing positions.
                        IsSymbolClassificationsUpdate = 1;
                        break;
                        
                    case "OptionTrader_AddOrderToStrategyOrder":
                        List<object> OptionAddData = MsgData as List<object>;

                        // OptionAddData is null when MsgData is not a List<object>. It is handed
                        // to AddOrder as is, and the list is then sent on.
                        AddOrder(OptionAddData);
                        ReSendOrder();
                        break;

                    case "OptionTrader_DeleteOrder":
                        // Every current row is unsubscribed before the deletion. The loop after
                        // the deletion subscribes the rows that remain, so the removed row ends
                        // without a subscription.
                        foreach (OrderData data in Common.orderDatas)
                        {
                            UnSubSymbol(data);
                            PricePLList.oldparam = string.Empty;  //刪除一筆單By帳號重算PL的參數 
                            UnSubCustomGreeks(data.Symbol);
                        }
                        List<object> deleteData = MsgData as List<object>;
                        if (deleteData != null)
                        {
                            // Expects [0] an OptionData whose Cod is the symbol, and [1] the side.
                            // A mismatched [0] skips the removal, but the resubscribe and
                            // ReSendOrder below still run.
                            OptionData data = deleteData[0] as OptionData;
                            int side = int.Parse(deleteData[1].ToString());

                            if (data != null)
                            {
                                Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;    //修正 xmlLoad時的計算
                                // Only the first row with this symbol and side is removed, even if
                                // more match.
                                OrderData orderData = Common.orderDatas.FirstOrDefault(o => o.Symbol == data.Cod && o.Side == side);

                                if (orderData != null) { Common.orderDatas.Remove(orderData); }

                                // The current account's position for the symbol is taken out of
                                // analysis, so it no longer counts toward the analysed PL.
                                PositionData positionData = Order.Common.positionDatas.FirstOrDefault(
                                    p => p.Symbol == data.Cod && p.Account == Common.m_trade_account.Account);

                                if (positionData != null) { positionData.IsAnalysis = false; }

                                //By 策略使用 若刪除選定的唯一筆單，則取消Delta,Gamma,Vega分析。
                                if (Common.scenarioType == 2)
                                {
                                    // In group mode, each header row (IsDetail false) counts its
                                    // legs, the detail rows that share its Group. Example: group 3
                                    // had legs A and B, and A was just deleted. B is the only leg
                                    // left, so B gets Group 0 and no dataobj2, and the header is
                                    // removed. Iterating ToList snapshots lets rows be removed
                                    // during the loop.
                                    foreach (OrderData orderdata in Common.orderDatas.ToList().Cast<OrderData>())
                                    {
                                        if (!orderdata.IsDetail)
                                        {
                                            int detailcount = 0;
                                            foreach (OrderData details in Common.orderDatas.ToList().Cast<OrderData>())
                                            {
                                                if (details.Group == orderdata.Group && details.IsDetail == true)
                                                    detailcount++;
                                            }
                                            if (detailcount < 2) //當刪掉單腳後，群組內就只有一個剩下的單腳，就取消群組單，改為單腳
                                            {
                                                foreach (OrderData details in Common.orderDatas.ToList().Cast<OrderData>())
                                                {
                                                    if (details.Group == orderdata.Group && details.IsDetail == true)
                                                    {
                                                        details.Group = 0;
                                                        details.dataobj2 = null;
                                                    }

                                                }
                                                Common.orderDatas.Remove(orderdata);
                                            }
                                        }
                                    }
                                }

                                Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;    //修正 xmlLoad時的計算
                            }
                        }

                        // Flags that a deletion just happened. The flag is set before the
                        // resubscriptions and ReSendOrder that follow.
                        Common.IsDeteleOrder = true;
                        foreach (OrderData data in Common.orderDatas)
                        {
                            SubSymbol(data);
                        }

                        ReSendOrder();
                        break;

                    case "OptionTrader_ReSendOrder":
                        // IsAnalysisAll becomes true only when the list is non-empty and every row
                        // is both analysed and a detail leg. An empty list leaves it false.
                        sodata.IsAnalysisAll = false;
                        if (Common.orderDatas.Count > 0)
                        {
                            bool allAnalysis = true;
                            foreach (OrderData data in Common.orderDatas)
                            {
                                if (!data.IsAnalysis || !data.IsDetail) { allAnalysis = false; break; }
                            }
                            sodata.IsAnalysisAll = allAnalysis;
                        }

                        ReSendOrder();
                        break;

                    case "OptionTrader_ChangeSubSymbol":
                        // The hard cast throws if MsgData is not a string[]. That throw happens
                        // here, on this thread, so it is caught below.
                        string[] symbols = (string[])MsgData;

                        // ChangeSubSymbol runs on its own thread with the first two array items. A
                        // short array or an error inside ChangeSubSymbol fails on that thread,
                        // outside this handler's catch.
                        Thread thd = new Thread(() => ChangeSubSymbol(symbols[0], symbols[1]));
                        thd.Start();
                        break;

                    case "OrderManager_PositionAddAnalysis":
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        // Accepts either a single PositionData or a List<PositionData>. Any other
                        // payload adds nothing, but the PL recount below still runs.
                        PositionData positionData1 = MsgData as PositionData;

                        if (positionData1 != null)
                        {
                            AddPositionDataToAnalysis(positionData1);
                        }
                        else
                        {
                            List<PositionData> positions = MsgData as List<PositionData>;

                            if (positions != null)
                            {
                                foreach (PositionData data in positions)
                                {
                                    AddPositionDataToAnalysis(data);
                                }
                            }
                        }
                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
                        
                        UpdatePositionColumnVisibility();
                        // Creates the analysis singletons if they are missing. It resets
                        // PositionPL to 0 and clears the previous analysis before summing again.
                        if (StrategyAnalysis.analysisData == null) { StrategyAnalysis.analysisData = new AnalysisData(); }
                        StrategyAnalysis.analysisData.PositionPL = 0;
                        if (StrategyAnalysis.self == null) { StrategyAnalysis.self = new StrategyAnalysis(); }
                        StrategyAnalysis.self.ClearData();

                        // PositionPL is rebuilt as a sum of DayPL. A position counts only when an
                        // analysed detail row has a non-zero Position and the position is shown,
                        // analysed, and matches that row's symbol, broker and account.
                        foreach (OrderData data in Common.orderDatas)
                        {
                            if (data.IsAnalysis && data.IsDetail)
                            {
                                // Takes the lock while iterating a snapshot of the shared position
                                // list. Other code that changes the list under the same lock
                                // cannot interleave with this loop.
                                lock (Order.Common.positionDatas)
                                {
                                    foreach (PositionData position in Order.Common.positionDatas.ToList().Cast<PositionData>())
                                    {
                                        //持倉單的Position 與 序列主動單不一致時
                                        if (position.IsShow && position.IsAnalysis
                                        && position.Symbol == data.Symbol
                                        && position.BrokerID == Common.m_trade_account.BrokerID
                                        && position.Account == Common.m_trade_account.Account
                                        && data.Position!=0)
                                        {
                                            StrategyAnalysis.analysisData.PositionPL += position.DayPL;
                                        }
                                    }
                                }
                            }
                        }

                        ReSendOrder();
                        break;

                    case "OrderManager_PositionRemoveAnalysis":
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        // Mirrors the add case: one PositionData or a list of them. The position
                        // rows are removed with the collection handler detached, then the list is
                        // sent on.
                        PositionData positionData2 = MsgData as PositionData;

                        if (positionData2 != null)
                        {
                            RemovePositionDataFromAnalysis(positionData2);
                        }
                        else
                        {
                            List<PositionData> positions = MsgData as List<PositionData>;

                            if (positions != null)
                            {
                                foreach (PositionData data in positions)
                                {
                                    RemovePositionDataFromAnalysis(data);
                                }
                            }
                        }
                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;

                        ReSendOrder();
                        break;
                }

                // Second dispatch for groups not handled above. A message reaches at most one case
                // across both switches.
                switch (Group.ToString())
                {
                    case "OptionTrader_ChangeProduct":
                    case "OptionTrader_DeleteAllStrategy":
                        // IsSymbolUpdate is a one-shot suppressor. When it is set, one
                        // product-change or delete-all message only clears it. Otherwise every row
                        // is deleted through the delete-all button handler, called with null
                        // arguments.
                        if (IsSymbolUpdate)
                        {
                            IsSymbolUpdate = false;
                        }
                        else
                        {
                            btn_DeleteAll_Click(null, null);
                        }
                        break;

                    case "OrderManager_UpdatePosition":
                        // While the counter armed by OptionTrader_SymbolClassificationsUpdate is
                        // above zero, position updates only count it down. Example: the counter is
                        // 1, so this update drops it to 0, and GetGridCheckbox runs instead of the
                        // position sync.
                        if (IsSymbolClassificationsUpdate > 0)
                        {
                            IsSymbolClassificationsUpdate--;
                            if (IsSymbolClassificationsUpdate == 0)
                            {
                                GetGridCheckbox();
                            }

                        }
                        else
                        {
                            // Lists the symbols already synced from a one-direction position, so
                            // later rows with the same symbol are skipped. Only rows with a
                            // non-zero Position or a non-empty AvgPrice are synced.
                            List<string> list = new List<string>();
                            foreach (OrderData orderData in Common.orderDatas.ToList().Cast<OrderData>())
                            {
                                if (!list.Contains(orderData.Symbol))
                                {
                                    if (orderData.Position != 0 || orderData.AvgPrice != "")
                                    {
                                        lock (Order.Common.positionDatas)
                                        {
                                            foreach (PositionData position in Order.Common.positionDatas.ToList().Cast<PositionData>())
                                            {
                                                if (position.Symbol == orderData.Symbol && position.Account == Common.m_trade_account.Account)
                                                {
                                                    // Any matching position for the current account is
                                                    // marked analysed, whichever broker it belongs to.
                                                    position.IsAnalysis = true;
                                                    //多空同時持有時 // 僅支持單一方向下做分析的計算,原因：positon資料過於repeat
                                                    if (position.SumLongQty > 0 && position.SumShortQty > 0)
                                                    {
                                                        // With both long and short held, the row's own sign
                                                        // picks the side. Example: long 3, short 2 and a row
                                                        // Position of -1 give -2 with the short average
                                                        // price. A row at 0 is left unchanged, and the
                                                        // symbol is not added to the list.
                                                        if (orderData.Position > 0)
                                                        {
                                                            orderData.Position = position.SumLongQty;
                                                            orderData.AvgPrice = position.LongAvgPriceString;
                                                        }
                                                        if (orderData.Position < 0)
                                                        {
                                                            orderData.Position = -(position.SumShortQty);
                                                            orderData.AvgPrice = position.ShortAvgPriceString;
                                                        }
                                                    }
                                                    else if (position.SumLongQty > 0)
                                                    {
                                                        orderData.Position = position.SumLongQty;
                                                        orderData.AvgPrice = position.LongAvgPriceString;
                                                        // Single-direction positions overwrite the row and
                                                        // record the symbol, so any later row with that
                                                        // symbol is not synced again.
                                                        list.Add(orderData.Symbol);
                                                    }
                                                    else if (position.SumShortQty > 0)
                                                    {
                                                        orderData.Position = -(position.SumShortQty);
                                                        orderData.AvgPrice = position.ShortAvgPriceString;
                                                        list.Add(orderData.Symbol);
                                                    }
                                                }
                                            }
                                        }


                                    }
                                }
                            }
                            // Runs after the sync, so the analysis enablement reflects the updated
                            // positions.
                            ChangePositionEnableAnalysis();
                        }
                        break;

                    case "OptionTrader_AddStrategy":
                        // Starting a new strategy first clears analysis on every position, clears
                        // the analyse-all state, and broadcasts delete-all-orders and
                        // disable-buy/sell.
                        foreach (PositionData data in Order.Common.list_all_position.ToList().Cast<PositionData>())
                        {
                            data.IsAnalysis = false;
                        }
                        sodata.IsAnalysisAll = false;
                        Func.SendMessage(this, Define.MessageType.ToClient, "", "OptionTrader_DeleteAllOrder");
                        Func.SendMessage(this, Define.MessageType.ToClient, "", "OptionTrader_DisableBuySell");

                        // In scenario mode 1 with no scenario selected, the case stops here. The
                        // list_expand_group clear and SetFilter at the end are skipped as well.
                        if (Common.scenarioType == 1 && Common.scenarioSelect == "")
                        {
                            break;
                        }

                        // The existing rows are unsubscribed before being replaced or merged. Only
                        // rows that are added again are subscribed afterwards.
                        foreach (OrderData orderData in Common.orderDatas.ToList().Cast<OrderData>())
                        {
                            UnSubSymbol(orderData);
                            PricePLList.oldparam = string.Empty;  //新增一筆單重算PL的參數
                            UnSubCustomGreeks(orderData.Symbol);
                        }

                        List<OrderData> orderdatas = MsgData as List<OrderData>;

                        if (orderdatas != null)
                        {
                            Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;
                            // Mode 1 replaces the whole list. A multi-leg batch puts every leg in
                            // Group 1, while a single leg keeps whatever Group it came with.
                            if (Common.scenarioType == 1)
                            {
                                lock (Common.orderDatas)
                                {
                                    Common.orderDatas.Clear();
                                }
                                foreach (OrderData orderData in orderdatas)
                                {
                                    if (orderdatas.Count > 1)
                                        orderData.Group = 1;

                                    lock (Common.orderDatas)
                                    {
                                        Common.orderDatas.Add(orderData);
                                    }
                                    SubSymbol(orderData);
                                }
                            }
                            else if (Common.scenarioType == 2)
                            {
                                #region 改成修訂一群組時開啟情境模擬，推導倉位與結算倉位兩個腳的Group不同，精確判斷data是否已存在
                                // Mode 2 appends a new group numbered one above the highest
                                // positive Group present, and never below 1. Example: existing
                                // groups 1 and 3 give the new legs Group 4.
                                int group_count = 1;//Group編號
                                lock (Common.orderDatas)
                                {
                                    foreach (OrderData orderdata in Common.orderDatas)
                                    {
                                        if (orderdata.Group > 0 && group_count <= orderdata.Group)
                                        {
                                            group_count = orderdata.Group + 1; //找出目前的最大Group編號+1
                                        }
                                    }
                                }
                                foreach (OrderData orderData in orderdatas)
                                {
                                    if (orderdatas.Count > 1)
                                        orderData.Group = group_count;

                                    int tmpOrderDataIndex = -1;//順便檢查現有的單數量是否一樣
                                    lock (Common.orderDatas)
                                    {
                                        foreach (OrderData data in Common.orderDatas)
                                        {
                                            // A leg matching an existing row by symbol and side is
                                            // merged, not added. Its new Group number is never
                                            // stored in the list.
                                            if (orderData.Symbol == data.Symbol && orderData.Side == data.Side)
                                            {
                                                tmpOrderDataIndex = Common.orderDatas.IndexOf(data);
                                                break;
                                            }
                                        }
                                    }
                                    if (tmpOrderDataIndex >= 0)
                                    {
                                        OrderData tmpOrderdata = Common.orderDatas[tmpOrderDataIndex];
                                        // A merged leg raises the existing row's Qty by exactly 1,
                                        // whatever Qty the incoming leg carries.
                                        tmpOrderdata.Qty += 1;
                                    }
                                    else
                                    {
                                        lock (Common.orderDatas)
                                        {
                                            Common.orderDatas.Add(orderData);
                                        }
                                        SubSymbol(orderData);
                                    }
                                }
                                #endregion

                            }
                            // The handler is reattached, and the list is sent on, only when
                            // MsgData was a List<OrderData>.
                            Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
                            ReSendOrder();
                        }

                        // The expanded-group set is cleared only in mode 1, where the list was
                        // fully replaced. SetFilter then runs in both modes.
                        if (Common.scenarioType == 1)
                            list_expand_group.Clear();
                        SetFilter();
                        break;

                    case "OptionTrader_ReSendOrderDataList":
                        ReSendOrder();
                        break;

                    case "OptionTrader_SetFilter":
                        SetFilter();
                        break;
                }
            }
            catch (Exception eef)
            {
                // The message and stack trace are logged and the exception is not rethrown. The
                // framework's caller never sees a failure, and any handler detached earlier in the
                // case stays detached.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { eef.Message + Environment.NewLine + eef.StackTrace });
            }
        }
        #endregion

        #endregion
    }
}
