/*
 * Builds futures and options order objects from an OrderParam and sends them through the trading
 * API that the constructor supplied. Each public Place_* method checks the symbol for ".O." to
 * pick options or futures, gets a base order object from GetFutOrderObject or GetOptOrderObject,
 * and sets the order type, time-in-force and extra commands. It then serializes UserKey3 into the
 * order and hands it to NewOrder, NewOCOProtectOrder or NewAlertOrder. Several methods write keys
 * such as MSG and OCOUID into the caller's UserKey3 and ocoUserKey3 objects, so the caller's
 * OrderParam is changed by the call. The two-leg methods send the second order only after the
 * first call returns exactly 1.
 */
using System;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TechOrder2
{
    /// <summary>
    /// 委託功能
    /// </summary>
    public class FunctionClass
    {
        // 宣告
        private TCTradeWrapperAPILib.CTCTradeAPIEx TradeWrapperAPI;
        /// <summary>
        /// Set only by the second constructor. NewOrder uses it only when TradeWrapperAPI is null,
        /// and the alert and OCO-protect paths never use it.
        /// </summary>
        private TCTradeAPILib.TradeAPI TradeAPI;

        /// <summary>
        /// Starts true and is cleared only by the non-wrapper constructor. NewOrder reads it when
        /// choosing the fallback API.
        /// </summary>
        private Boolean isWrapper = true;

        /// <summary>
        /// The wrapper API given here is used by every sending path: NewOrder, NewOCOProtectOrder
        /// and NewAlertOrder.
        /// </summary>
        public FunctionClass(TCTradeWrapperAPILib.CTCTradeAPIEx tradeAPI)
        {
            this.TradeWrapperAPI = tradeAPI;
        }

        /// <summary>
        /// Choosing this overload stores the plain TradeAPI and sets isWrapper to false, whatever
        /// Boolean is passed. TradeWrapperAPI stays null, so NewOrder goes through TradeAPI.
        /// </summary>
        public FunctionClass(TCTradeAPILib.TradeAPI tradeAPI,Boolean isfalse)
        {
            this.TradeAPI = tradeAPI;
            this.isWrapper = false;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each call returns a new id that
        /// is safe to use as a plain string key.
        /// </summary>
        public static string getUniCode() {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 買賣權利(最佳)(1)成(剩餘取消)(OC=4)
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_IOC(OrderParam sparam)
        {
            // 選擇權
            if(sparam.Symbol.IndexOf(".O.") > 0) {
                // Matching ".O." anywhere after the first character sends the symbol down the
                // options path; no match, or a match at index 0, falls through to futures. Options
                // take OcoPlaceOptOrder even for a plain IOC, so StopPrice and ProfitPrice are
                // attached through NewOCOProtectOrder.
                return OcoPlaceOptOrder(sparam, 0);
            }
            // 期貨
            return PlaceOrder(sparam, 0);
        }

        /// <summary>
        /// 買賣權利(限價)[舊](2)掛當日有效(OC=4)
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_ROD(OrderParam sparam)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Type 1 selects ROD in OcoPlaceOptOrder, with the order type still decided by
                // whether price is 0.
                return OcoPlaceOptOrder(sparam, 1);
            }
            // 期貨
            return PlaceOrder(sparam, 1);
        }

        /// <summary>
        /// 買賣權利(限價)(2)全部成交否則取消(OC=4)
        /// </summary>
        public int Place_Fut_FOK(OrderParam sparam)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Type 2 selects FOK. Options still go through the OCO-protect call, as in the IOC
                // and ROD entry points.
                return OcoPlaceOptOrder(sparam, 2);
            }
            // 期貨
            return PlaceOrder(sparam, 2);
        }

        /// <summary>
        /// Maps type 0, 1 and 2 to IOC, ROD and FOK for a single futures order. Any other type
        /// leaves OrderType and TimeInForce as GetFutOrderObject left them, and that method sets
        /// neither in its default mode.
        /// </summary>
        private int PlaceOrder(OrderParam sparam, int type)
        {
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                // A rejected parameter set returns 0, the same value NewOrder returns when the
                // send throws.
                return 0;
            }

            // IOC(市價或限價)
            if (type == 0)
            {
                // 市價
                if (sparam.price == 0)
                {
                    // Only the IOC branch turns a zero price into a market order. For example,
                    // price 0 gives Market IOC, while price 10050 gives Limit IOC at 10050.
                    NewOrderFut.OrderType = (int)OrderType.Market;
                }
                else
                {
                    NewOrderFut.OrderType = (int)OrderType.Limit;
                }
              
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
            }
            // 限價(掛當日有效)
            else if (type == 1)
            {
                // ROD and FOK are always limit orders here, even when price is 0.
                NewOrderFut.OrderType = (int)OrderType.Limit;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
            }
            // (限價)全部成交否則取消
            else if (type == 2)
            {
                NewOrderFut.OrderType = (int)OrderType.Limit;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.FOK;
            }

            // UserKey3 must be non-null at this point. It is sent as compact JSON text because the
            // order field takes a string.
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // 新增單張委託單，並傳入下單單號
            return this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
        }
      
        /// <summary>
        ///  出場功能-成交時觸發埋單
        ///  在市場上買賣權利(限價)(在改單中成交觸發)IOC
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_IOC_OCO(OrderParam sparam)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Options are routed the same way as in Place_Fut_IOC. Futures differ from that
                // method by going to OcoPlaceOrder instead of PlaceOrder.
                return OcoPlaceOptOrder(sparam, 0);
            }
            // 期貨
            return OcoPlaceOrder(sparam, 0);
        }

        /// <summary>
        ///  買賣權利(限價)出場功能-成交時觸發埋單
        ///  在市場上買賣權利(限價)(在改單中成交觸發)
        ///  [來源6]
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_ROD_OCO(OrderParam sparam)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                return OcoPlaceOptOrder(sparam, 1);
            }
            // 期貨
            return OcoPlaceOrder(sparam, 1);
        }

        /// <summary>
        /// Same type mapping as PlaceOrder, but price 0 gives a market order for every type. It
        /// also records the chosen mode in UserKey3 and sends through NewOCOProtectOrder with tick
        /// size 1.
        /// </summary>
        private int OcoPlaceOrder(OrderParam sparam, int type)
        {
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }
           
            // 市價
            if (sparam.price == 0)
            {
                NewOrderFut.OrderType = (int)OrderType.Market;
            }
            else
            {
                NewOrderFut.OrderType = (int)OrderType.Limit;
            }

            if (type == 0)
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
                // This writes into the caller's JObject, so the MSG key stays on sparam after the
                // call returns.
                sparam.UserKey3["MSG"] = "IOC";
            }
            else if (type == 1)
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
                sparam.UserKey3["MSG"] = "ROD";
            }
            else if (type == 2)
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.FOK;
                sparam.UserKey3["MSG"] = "FOK";
            }

            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // The logged TickSize of 1 matches the literal passed to NewOCOProtectOrder below.
            // S.L. and S.P. come from sparam because those prices are not stored on the order
            // object.
            string logmsg = string.Format("Symbol=[{0}]:BrokerID=[{1}]:Account=[{2}] Side=[{3}]:OrderQty={4}:Price={5}:StopPrice={6}:OrderType={7}:TimeInForce={8}:PositionEffect={9}:ExtCommands={10}:S.L.={11}:S.P.={12}:TickSize={13}:UsserKey1={14}", NewOrderFut.Symbol, NewOrderFut.BrokerID, NewOrderFut.Account, NewOrderFut.Side, NewOrderFut.OrderQty, NewOrderFut.Price, NewOrderFut.StopPrice, NewOrderFut.OrderType, NewOrderFut.TimeInForce, NewOrderFut.PositionEffect, NewOrderFut.ExtCommands, sparam.StopPrice, sparam.ProfitPrice, 1, QuasaVan.Member.MemberID);
            Func.SystemLogger(LogStatus.INTERNAL_OPERATION, this, logmsg);

            // 開倉成交時附加停損停利單(OCO單) PALa1
            return this.NewOCOProtectOrder(NewOrderFut, (int)SymbolType.Futures, sparam.StopPrice, sparam.ProfitPrice, 1);
        }

        /// <summary>
        /// Options version of OcoPlaceOrder, with the same market and limit rule and the same MSG
        /// tagging, but without the log line.
        /// </summary>
        private int OcoPlaceOptOrder(OrderParam sparam, int type)
        {
            TCTradeWrapperAPILib.NOPOption NewOrderOpt = GetOptOrderObject(sparam);

            // 防呆
            if (NewOrderOpt == null)
            {
                return 0;
            }

            // 市價
            if (sparam.price == 0)
            {
                NewOrderOpt.OrderType = (int)OrderType.Market;
            }
            else
            {
                NewOrderOpt.OrderType = (int)OrderType.Limit;
            }

            if (type == 0)
            {
                NewOrderOpt.TimeInForce = (int)OrderTimeInForce.IOC;
                sparam.UserKey3["MSG"] = "IOC";
            }
            else if (type == 1)
            {
                NewOrderOpt.TimeInForce = (int)OrderTimeInForce.ROD;
                sparam.UserKey3["MSG"] = "ROD";
            }
            else if (type == 2)
            {
                NewOrderOpt.TimeInForce = (int)OrderTimeInForce.FOK;
                sparam.UserKey3["MSG"] = "FOK";
            }

            NewOrderOpt.UserKey3 = sparam.UserKey3.ToString(Formatting.None);
            // 開倉成交時附加停損停利單(OCO單) PALa1
            return this.NewOCOProtectOrder(NewOrderOpt, (int)SymbolType.Options, sparam.StopPrice, sparam.ProfitPrice, 1);
        }

        /// <summary>
        /// 觸價單功能(覆蓋面到臺指/個股/海指/FX報價)
        /// </summary>
        public int Place_Order_Alert(OrderParam sparam, int condition, int field = (int)AlertPriceField.Trade)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Alert orders keep the OrderType that the base object has, and take TimeInForce
                // straight from sparam, which defaults to ROD.
                TCTradeWrapperAPILib.NOPOption NewOrderOpt = GetOptOrderObject(sparam);

                // 防呆
                if (NewOrderOpt == null)
                {
                    return 0;
                }

                // 執行效率
                NewOrderOpt.TimeInForce = sparam.TimeInForce;
                NewOrderOpt.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

                // The wrapper's return value is passed back as is. Nothing here catches
                // exceptions, unlike NewOrder.
                return this.TradeWrapperAPI.NewAlertOrder((int)SymbolType.Options, NewOrderOpt, field, condition, sparam.price);
            }

            // 期貨
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            // 執行效率
            NewOrderFut.TimeInForce = sparam.TimeInForce;
            // sparam.price fills both the order price, through GetFutOrderObject, and the alert
            // trigger price passed below.
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // OrderType 第1個參數: 期貨 = 9
            // OrderObject 第2個參數:下單物件
            // AlertField 第3個參數:欲比較的行情欄位
            // Condition 第4個參數:欲比較的條件
            // AlertPrice 第5個參數:觸發的價格

            return this.TradeWrapperAPI.NewAlertOrder((int)SymbolType.Futures, NewOrderFut, field, condition, sparam.price);
        }

        /// <summary>
        /// 停損掛單功能
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_StopLoss(OrderParam sparam,Boolean isLocal=true)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Price 0 means a stop-market IOC order, and a non-zero price means a stop-limit
                // ROD order at that price. In both cases StopPrice is the trigger.
                TCTradeWrapperAPILib.NOPOption NewOrderOpt = GetOptOrderObject(sparam);

                // 防呆
                if (NewOrderOpt == null)
                {
                    return 0;
                }

                // 市價
                if (sparam.price == 0)
                {
                    // Example: price 0 with StopPrice 9800 sends StopMarket IOC, triggered at
                    // 9800.
                    NewOrderOpt.OrderType = (int)OrderType.StopMarket;
                    NewOrderOpt.TimeInForce = (int)OrderTimeInForce.IOC;
                }
                // 限價
                else
                {
                    // Example: price 9790 with StopPrice 9800 sends StopLimit ROD with a 9790
                    // limit, triggered at 9800.
                    NewOrderOpt.OrderType = (int)OrderType.StopLimit;
                    NewOrderOpt.TimeInForce = (int)OrderTimeInForce.ROD;
                }

                // GetOptOrderObject copies StopPrice only in custom mode, so it has to be set
                // here.
                NewOrderOpt.StopPrice = sparam.StopPrice;

                // The default mode leaves ExtCommands unset, so this assignment is the only extra
                // command on the order. With isLocal false, no ExtCommands value is set.
                if (isLocal)
                {
                    // 程式單設定
                    NewOrderOpt.ExtCommands = "StopLocal";
                }
                NewOrderOpt.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

                // 新增單張委託單，並傳入下單單號
                return this.NewOrder(NewOrderOpt, (int)SymbolType.Options);
            }
            
            // 期貨
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }
           
            // 市價
            if (sparam.price == 0)
            {
                NewOrderFut.OrderType = (int)OrderType.StopMarket;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
            }
            // 限價
            else
            {
                NewOrderFut.OrderType = (int)OrderType.StopLimit;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
            }

            // Same futures logic as the options branch above.
            NewOrderFut.StopPrice = sparam.StopPrice;
            if (isLocal)
            {
                // 程式單設定
                NewOrderFut.ExtCommands = "StopLocal";
            }
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // 新增單張委託單，並傳入下單單號
            return this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
        }

        /// <summary>
        /// 停利掛單功能
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_Profit(OrderParam sparam)
        {
            // Futures only; this method has no options branch. The order is always a limit order.
            // Price 0 moves ProfitPrice into the limit price, and a non-zero price keeps it and
            // passes ProfitPrice as AlertPrice.
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            // 市價
            if (sparam.price == 0)
            {
                // Example: price 0 with ProfitPrice 10100 sends Limit IOC at 10100 with
                // "LimitLocal;".
                NewOrderFut.Price = sparam.ProfitPrice;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
                NewOrderFut.ExtCommands = string.Format("LimitLocal;");
            }
            else // 限價
            {
                // Example: price 10050 with ProfitPrice 10100 sends Limit ROD at 10050 with
                // "LimitLocal;AlertPrice=10100;".
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
                NewOrderFut.ExtCommands = string.Format("LimitLocal;AlertPrice={0};", sparam.ProfitPrice);
            }
           
            // This is set after the branch, so it overrides nothing and applies to both cases.
            NewOrderFut.OrderType = (int)OrderType.Limit;
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);
            return this.NewOrder(NewOrderFut, (int)SymbolType.Futures);

        }

        /// <summary>  
        /// 上停利下停損
        /// </summary>
        public int Place_Fut_BothStop(OrderParam sparam)
        {
            // Sends a profit leg and a stop leg as two futures limit orders that share one OCOID.
            // Both legs use the same side and quantity from sparam. The second leg is sent only
            // when the first NewOrder call returns exactly 1.
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            // The id is day of month, hour, minute, second and milliseconds written as 11 digits.
            // It depends only on the clock.
            String OCOID = String.Format("{0:ddHHmmssfff}", DateTime.Now);

            NewOrderFut.OrderType = (int)OrderType.Limit;
            // 市價
            if (sparam.price == 0)
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
                NewOrderFut.Price = sparam.ProfitPrice;
                // Profit leg: price 0 means IOC at ProfitPrice, and otherwise ROD at sparam.price
                // with ProfitPrice as AlertPrice. TradePrice carries ocoTradePrice in both cases.
                NewOrderFut.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};", OCOID, sparam.ocoTradePrice); ;
            }
            else // 限價
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
                NewOrderFut.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.ProfitPrice);
            }
           
            // OCOUID goes into the caller's UserKey3, so the shared id can be read back from
            // sparam after the call.
            sparam.UserKey3["OCOUID"] = OCOID;
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            int order1 = this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
            // Any value other than 1 returns 0 without building the stop leg.
            if (order1 == 1)
            {
                // A fresh object is built from the same sparam, so the stop leg starts from the
                // same symbol, side, quantity and price as the profit leg.
                TCTradeWrapperAPILib.NOPFuture NewOrderFut2 = GetFutOrderObject(sparam);

                // Stop leg: ocoPrice2 0 means IOC at StopPrice, and otherwise ROD at ocoPrice2
                // with StopPrice as AlertPrice. For example, ocoPrice2 9790 with StopPrice 9800
                // gives ROD at 9790 triggered at 9800.
                if (sparam.ocoPrice2 == 0)
                {
                    NewOrderFut2.TimeInForce = (int)OrderTimeInForce.IOC;
                    NewOrderFut2.Price = sparam.StopPrice;
                    NewOrderFut2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};", OCOID, sparam.ocoTradePrice);
                }
                else
                {
                    NewOrderFut2.TimeInForce = (int)OrderTimeInForce.ROD;
                    NewOrderFut2.Price = sparam.ocoPrice2;
                    NewOrderFut2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.StopPrice);
                }
             
                NewOrderFut2.OrderType = (int)OrderType.Limit;

                // The stop leg carries ocoUserKey3, not UserKey3, with the same OCOUID, so both
                // legs can be tied together by that key.
                sparam.ocoUserKey3["OCOUID"] = OCOID;
                NewOrderFut2.UserKey3 = sparam.ocoUserKey3.ToString(Formatting.None);

                // The method returns only the stop leg's result. The profit leg's result is used
                // only for the check above.
                int order2 = this.NewOrder(NewOrderFut2, (int)SymbolType.Futures);
                return order2;
            }

            return 0;
        }

        /// <summary>
        /// Like Place_Fut_BothStop, but the second leg may take its own side, AlertPrice is never
        /// sent as 0, and the OCOID is also appended to MSG on both legs.
        /// </summary>
        public int Place_Fut_OCO(OrderParam sparam)
        {
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            String OCOID = String.Format("{0:ddHHmmssfff}", DateTime.Now);

            NewOrderFut.OrderType = (int)OrderType.Limit;

            // 市價
            if (sparam.price == 0)
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
                NewOrderFut.Price = sparam.ProfitPrice;
                NewOrderFut.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};", OCOID, sparam.ocoTradePrice); ;
            }
            else
            {
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
                // A ProfitPrice of 0 or below falls back to the order's own price as the trigger.
                // For example, price 10050 with ProfitPrice 0 gives AlertPrice=10050.
                if (sparam.ProfitPrice > 0)
                {
                    NewOrderFut.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.ProfitPrice);
                }
                else
                {
                    NewOrderFut.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.price);
                }
                
            }

            // MSG becomes its existing text followed by the OCOID, or just the OCOID when MSG is
            // missing, through string concatenation on the JToken.
            sparam.UserKey3["MSG"] += OCOID;
            sparam.UserKey3["OCOUID"] = OCOID;
            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);
            int order1 = this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
            // The second leg is built only after the first send returns exactly 1. Otherwise the
            // method returns 0.
            if (order1 == 1)
            {

                TCTradeWrapperAPILib.NOPFuture NewOrderFut2 = GetFutOrderObject(sparam);
                // Only 1 or 2 replace the side. The default ocoSide2 of -1, and any other value,
                // keeps sparam.Side from the first leg.
                if (sparam.ocoSide2>0 && sparam.ocoSide2 < 3) {
                    NewOrderFut2.Side = sparam.ocoSide2;
                }
                
                // Example: ocoPrice2 0 with StopPrice 9800 sends IOC limit at 9800 with no
                // AlertPrice.
                if (sparam.ocoPrice2 == 0)
                {
                    NewOrderFut2.TimeInForce = (int)OrderTimeInForce.IOC;
                    NewOrderFut2.Price = sparam.StopPrice;
                    NewOrderFut2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};", OCOID, sparam.ocoTradePrice);
                }
                else
                {
                    NewOrderFut2.TimeInForce = (int)OrderTimeInForce.ROD;
                    NewOrderFut2.Price = sparam.ocoPrice2;

                    // AlertPrice 觸發價格不能給0
                    if (sparam.StopPrice > 0)
                    {
                        NewOrderFut2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.StopPrice);
                    }
                    else
                    {
                        // Example: ocoPrice2 9790 with StopPrice 0 uses 9790 as both the limit
                        // price and the trigger.
                        NewOrderFut2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};", OCOID, sparam.ocoTradePrice, sparam.ocoPrice2);
                    }
                    
                }
                 NewOrderFut2.OrderType = (int)OrderType.Limit;

                 // Same MSG append and OCOUID tagging as the first leg, but on ocoUserKey3.
                 sparam.ocoUserKey3["MSG"] += OCOID;
                sparam.ocoUserKey3["OCOUID"] = OCOID;
                NewOrderFut2.UserKey3 = sparam.ocoUserKey3.ToString(Formatting.None);

                // Only the second leg's result is returned.
                int order2 = this.NewOrder(NewOrderFut2, (int)SymbolType.Futures);
                return order2;
            }

            return 0;
        }

        /// <summary>
        /// 買賣權利(限價)[舊]
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public int Place_Fut_BuySell(OrderParam sparam)
        {
            // Futures only. Price 0 gives Market IOC, and any other price gives Limit ROD at that
            // price.
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            // 市價
            if (sparam.price == 0)
            {
                NewOrderFut.OrderType = (int)OrderType.Market;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.IOC;
            }
            // 限價
            else
            {
                NewOrderFut.OrderType = (int)OrderType.Limit;
                NewOrderFut.TimeInForce = (int)OrderTimeInForce.ROD;
            }

            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // 新增單張委託單，並傳入下單單號
            return this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
        }


        /// <summary>
        /// 買賣權利(自訂參數)下單
        /// </summary>
        /// <returns></returns>
        public int Place_Fut_Custom(OrderParam sparam)
        {
            // 選擇權
            if (sparam.Symbol.IndexOf(".O.") > 0)
            {
                // Custom mode (type 1) copies OrderType, TimeInForce, PositionEffect, ExtCommands
                // and StopPrice from sparam, so nothing is overridden here before sending.
                TCTradeWrapperAPILib.NOPOption NewOrderOpt = GetOptOrderObject(sparam, 1);

                // 防呆
                if (NewOrderOpt == null)
                {
                    return 0;
                }

                NewOrderOpt.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

                // 新增單張委託單，並傳入下單單號
                return this.NewOrder(NewOrderOpt, (int)SymbolType.Options);
            }

            // 期貨
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = GetFutOrderObject(sparam, 1);

            // 防呆
            if (NewOrderFut == null)
            {
                return 0;
            }

            NewOrderFut.UserKey3 = sparam.UserKey3.ToString(Formatting.None);

            // 新增單張委託單，並傳入下單單號
            return this.NewOrder(NewOrderFut, (int)SymbolType.Futures);
        }

        /// <summary>
        /// 下單
        /// </summary>
        /// <param name="OrderObj">Order Object 期貨NOPFuture 和 選擇權NOPOption</param>
        /// <param name="symbolType">Symbol Type 期貨=9(Futures) 選擇權=10(Options)</param>
        /// <returns>ReqNo or ErrorCode</returns>
        private int NewOrder(object OrderObj, int symbolType)
        {
            // Stays 0 when the send throws or when no API is reached, so callers see 0 for both.
            int reqNo = 0;
            try
            {
                // The wrapper takes priority whenever it is set. TradeAPI is reached only when the
                // wrapper is null.
                if (this.TradeWrapperAPI != null)
                {
                    reqNo = this.TradeWrapperAPI.NewOrder(symbolType, OrderObj);
                }
                else
                {
                    // Under the wrapper constructor this branch runs only if TradeWrapperAPI was
                    // passed as null and TradeAPI is also null, and then the condition is false,
                    // so no send happens.
                    if (isWrapper == false || this.TradeAPI != null)
                        reqNo = this.TradeAPI.NewOrder(symbolType, OrderObj);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.StackTrace);
            }

            return reqNo;
        }

        /// <summary>
        /// 下單(OCO單)開倉成交時附加停損停利
        /// 功能函式：NewOCOProtectOrder(symtype, OrderObj, StopPrice, ProfitPrice, TickSize, 1)
        /// 參數1：symType（SymbolType列舉值)
        /// 參數2：OrderObject下單物件
        /// 參數3：設定本筆委託單之停損價
        /// 參數4：針對目前商品，設定本筆委託單之停利價
        /// 參數5：使用者自行指定之最小報價間隔 ，此最小報價間隔為標準Tick
        /// 參數6：指定OCO之商品為依報價下單.值為0，表示商品下單為依STR下單，報價為STR回報。
        /// </summary>
        /// <param name="OrderObj">Order Object 期貨NOPFuture 和 選擇權NOPOption</param>
        /// <param name="symbolType">Symbol Type 期貨=9(Futures) 選擇權=10(Options)</param>
        /// <returns>ReqNo or ErrorCode</returns>
        private int NewOCOProtectOrder(object OrderObj, int symbolType, long sp, long pp, int ts)
        {
            // Unlike NewOrder, this always calls TradeWrapperAPI. An exception is logged and gives
            // 0.
            int reqNo = 0;
            try
            {
                // The final 1 is passed as given for the last parameter described above.
                reqNo = this.TradeWrapperAPI.NewOCOProtectOrder(symbolType, OrderObj, sp, pp, ts, 1);                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.StackTrace);
            }

            return reqNo;
        }


        /// <summary>
        /// Returns null when quantity is not positive or when Symbol, BrokerID or Account equals
        /// "". Callers treat null as a reason to return 0. Type 0 sets only the core fields plus
        /// automatic position effect, and other values also copy the custom fields.
        /// </summary>
        private TCTradeWrapperAPILib.NOPFuture GetFutOrderObject(OrderParam sparam,int type = 0)
        {
            // Only an empty string counts as missing in this check.
            if (sparam.OrderQty <= 0 || sparam.Symbol == "" || sparam.BrokerID == "" || sparam.Account == "")
            {
                return null;
            }

            // 期貨
            TCTradeWrapperAPILib.NOPFuture NewOrderFut = new TCTradeWrapperAPILib.NOPFuture();

            NewOrderFut.Symbol = sparam.Symbol;
            NewOrderFut.BrokerID = sparam.BrokerID;
            NewOrderFut.Account = sparam.Account;
            NewOrderFut.Price = sparam.price;         //委託價
            NewOrderFut.OrderQty = sparam.OrderQty;   //委託量
            NewOrderFut.Strategy = sparam.Strategy;
            NewOrderFut.UserKey1 = QuasaVan.Member.MemberID;
            // UserKey1 and UserKey2 tag every order with the member id and the app name resource,
            // whichever Place_* method built it.
            NewOrderFut.UserKey2 = Func.GetResource("App.Name").ToString();
            NewOrderFut.Side = sparam.Side;

            // The default mode leaves OrderType, TimeInForce, ExtCommands and StopPrice for the
            // caller to set.
            if (type == 0)
            {
                NewOrderFut.PositionEffect = (int)PositionEffectType.AutoOpenClose; //倉別:自動
            }
            else
            {
                // Custom mode trusts sparam for these fields. The OrderParam defaults are
                // OrderType 0, ROD, automatic position effect, empty ExtCommands and StopPrice 0.
                NewOrderFut.OrderType = sparam.OrderType;   //委託類型
                NewOrderFut.TimeInForce = sparam.TimeInForce; //委託方式
                NewOrderFut.PositionEffect = sparam.PositionEffect; //倉別:自動
                NewOrderFut.ExtCommands = sparam.ExtCommands;
                NewOrderFut.StopPrice = sparam.StopPrice;         //停損價
            }

            return NewOrderFut;
        }

        /// <summary>
        /// Options counterpart of GetFutOrderObject, with the same validation, the same null result
        /// and the same type 0 and custom split.
        /// </summary>
        private TCTradeWrapperAPILib.NOPOption GetOptOrderObject(OrderParam sparam, int type = 0)
        {
            if (sparam.OrderQty <= 0 || sparam.Symbol == "" || sparam.BrokerID == "" || sparam.Account == "")
            {
                return null;
            }

            // 選擇權
            TCTradeWrapperAPILib.NOPOption NewOrderOpt = new TCTradeWrapperAPILib.NOPOption();

            NewOrderOpt.Symbol = sparam.Symbol;
            NewOrderOpt.BrokerID = sparam.BrokerID;
            NewOrderOpt.Account = sparam.Account;
            NewOrderOpt.Price = sparam.price;         //委託價
            NewOrderOpt.OrderQty = sparam.OrderQty;   //委託量
            NewOrderOpt.Strategy = sparam.Strategy;
            NewOrderOpt.UserKey1 = QuasaVan.Member.MemberID;
            NewOrderOpt.UserKey2 = Func.GetResource("App.Name").ToString();
            NewOrderOpt.Side = sparam.Side;

            if (type == 0)
            {
                NewOrderOpt.PositionEffect = (int)PositionEffectType.AutoOpenClose; //倉別:自動
            }
            else
            {
                NewOrderOpt.OrderType = sparam.OrderType;   //委託類型
                NewOrderOpt.TimeInForce = sparam.TimeInForce; //委託方式
                NewOrderOpt.PositionEffect = sparam.PositionEffect; //倉別:自動
                NewOrderOpt.ExtCommands = sparam.ExtCommands;
                NewOrderOpt.StopPrice = sparam.StopPrice;         //停損價
            }

            return NewOrderOpt;
        }
    }
}
