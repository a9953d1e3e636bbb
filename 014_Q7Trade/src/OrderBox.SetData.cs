/*
 * Loads a contract into the order ticket. The string overload reads the symbol prefix to choose a
 * product group and packs symbol, quantity, side and price into a DataObject. It passes that to
 * the DataObject overload, which builds a fresh OrderBoxData, fills its position from
 * AccountManager, rebinds the control and subscribes quotes. The string overload then queues, at
 * ContextIdle, the control updates that depend on the new orderData: contract text, price,
 * buy/sell buttons and the close-position lock of the combos. DoSymbolLookup refills the
 * auto-complete list symbolList from SymbolManager for the contract box.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;

using QuasaVan;
using I4Framework;
using static I4Framework.Define;
using Q7Trader;

using TCQuoteWrapperAPILib;

namespace Q7_Trade
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        //SetData
        public void SetData(int type, string symbol, string symbolName, 
            int qty = 1, int side = 1, string price = "")
        {
            // Packing the arguments into a DataObject lets this overload share the loading work of
            // SetData(int, DataObject).
            QuasaVan.DataObject DObject = new QuasaVan.DataObject();
            DObject.Symbol = symbol;
            DObject.SecurityName = symbolName;

            string defaultProduct = "";
            string defaultMonth = "";
            
            // A symbol without a TC.F., TC.O. or TC.C. prefix leaves ProductGroup unset and both
            // defaults empty.
            if (DObject.Symbol.StartsWith("TC.F.")) //Future
            {
                // Futures split on dots only. For a symbol "TC.F.A.B" the parts are TC, F, A, B,
                // so the product is "A" and the month is "B". A missing part leaves that default
                // empty.
                string[] contract = DObject.Symbol.Split(new char[] { '.' });
                defaultProduct = (contract.Length >= 3 ? contract[2] : "");
                defaultMonth = (contract.Length >= 4 ? contract[3] : "");

                // A product found in Member.FutureGroup puts the contract in Future.Market.0, and
                // any other future goes in Future.Market.1.
                DObject.ProductGroup = Member.FutureGroup.IndexOf(defaultProduct) >= 0 ? "Future.Market.0" : "Future.Market.1";
            }
            else if (DObject.Symbol.StartsWith("TC.O.")) //Option
            {
                // Options and custom symbols also split on '-' and '/'. An option needs four parts
                // for a product and five for a month, while the custom branch takes both from four
                // parts.
                string[] contract = DObject.Symbol.Split(new char[] { '.', '-', '/' });
                defaultProduct = (contract.Length >= 4 ? contract[2] : "");
                defaultMonth = (contract.Length >= 5 ? contract[3] : "");

                DObject.ProductGroup = "Option.Market.0";
            }
            else if (DObject.Symbol.StartsWith("TC.C.")) //Custom
            {
                string[] contract = DObject.Symbol.Split(new char[] { '.', '-', '/' });
                defaultProduct = (contract.Length >= 4 ? contract[2] : "");
                defaultMonth = (contract.Length >= 4 ? contract[3] : "");

                DObject.ProductGroup = "Custom.Market.0";
            }            

            DObject.Qty = qty.ToString();
            DObject.Side = side.ToString();
            DObject.Price = price;

            // Side 1 gets the buy skin; every other value, not only 2, gets the sell skin.
            if (side == 1)
            {
                DObject.ButtonSkin = "ButtonSkin_Buy";
            }
            else
            {
                DObject.ButtonSkin = "ButtonSkin_Sell";
            }

            // This runs synchronously, so orderData already holds the new object when the queued
            // callback below reads it. If that overload returns early, or throws before replacing
            // orderData, the callback works on the previous orderData.
            SetData(type, DObject);

            // ContextIdle holds these control updates until the new DataContext and its bindings
            // have been processed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // An empty or null name shows the raw symbol in the contract box.
                    if (symbolName == "" || symbolName == null)
                    {
                        this.Text_Contract.Text = symbol;
                    }
                    else
                    {
                        this.Text_Contract.Text = symbolName;
                    }

                    Text_Price.Text = price;
                    Text_StopPrice.Text = "";

                    // Type 1 loads a closing order. The side is flipped to the opposite of the one
                    // stored, so side 2 checks Buy and stores Side 1. The side buttons and the
                    // order type and time-in-force combos are then disabled.
                    if (type == 1) //close position
                    {
                        if (orderData.Side == 2)
                        {
                            ButtonBuy.IsChecked = true;
                            ButtonSell.IsChecked = false;
                        }
                        else if (orderData.Side == 1)
                        {
                            ButtonBuy.IsChecked = false;
                            ButtonSell.IsChecked = true;
                        }

                        // Reading the buttons back makes orderData.Side follow whichever button
                        // ended checked, including when the stored side was neither 1 nor 2.
                        if (ButtonBuy.IsChecked == true)
                        {
                            orderData.Side = 1;
                        }
                        else if (ButtonSell.IsChecked == true)
                        {
                            orderData.Side = 2;
                        }

                        ButtonBuy.IsEnabled = false;
                        ButtonSell.IsEnabled = false;

                        // Quantity, the first position effect, the first order type and
                        // time-in-force index 1 are fixed for the closing order. The position
                        // effect combo only loses editing; its IsEnabled is not changed here.
                        Text_Qty.Value = orderData.Qty;
                        ComboPositionEffect.SelectedIndex = 0;
                        ComboPositionEffect.IsEditable = false;
                        ComboOrderType.SelectedIndex = 0;
                        ComboOrderType.IsEnabled = false;
                        ComboTimeInForce.SelectedIndex = 1;
                        ComboTimeInForce.IsEnabled = false;
                    }
                    else //normal
                    {
                        // A side other than 1 or 2 leaves the buttons as they were, while
                        // orderData.Side still takes the value.
                        if (side == 1)
                        {
                            ButtonBuy.IsChecked = true;
                            ButtonSell.IsChecked = false;
                        }
                        else if (side == 2)
                        {
                            ButtonBuy.IsChecked = false;
                            ButtonSell.IsChecked = true;
                        }

                        orderData.Side = side;
                        orderData.Qty = qty;
                        Text_Qty.Value = qty;

                        // Changing the index raises ComboOrderType_SelectionChanged, which may set
                        // time in force itself and queue its own price updates. The next statement
                        // then sets time in force to index 0. If index 1 is already selected, no
                        // event fires.
                        ComboOrderType.SelectedIndex = 1;
                        ComboTimeInForce.SelectedIndex = 0;
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            }));
        }

        public void SetData(int ctlType, QuasaVan.DataObject DObject)
        {
            // A null object or symbol leaves the current ticket untouched.
            if (DObject == null || DObject.Symbol == null)
                return;

            try
            {
                //SysLogMessage
                Func.SystemLogger(LogStatus.Information, this, "[Symbol Select] " + DObject.Symbol);

                // Convert.ToInt16 throws on an empty or non-numeric Side. It runs before orderData
                // is replaced, so the exception is logged and the old object and binding stay.
                int side = Convert.ToInt16(DObject.Side);
                // A quantity that is empty or not numeric throws here too, with the same effect.
                int qty = Convert.ToInt32(DObject.Qty);

                // A new object is built rather than the old one updated. Values from the previous
                // contract are not carried over, and fields not set here keep OrderBoxData's
                // defaults.
                orderData = new OrderBoxData();
                orderData.Account = AccountManager.strSelectedAccount;
                orderData.AccountName = AccountManager.strSelectedAccount;
                // Account and AccountName both take the selected account string. BrokerID is empty
                // when no account is selected.
                orderData.BrokerID = AccountManager.selectedAccount == null ?
                    "" : AccountManager.selectedAccount.BrokerID;

                orderData.Symbol = DObject.Symbol;
                orderData.SecurityName = DObject.SecurityName;
                orderData.Side = side;
                orderData.Qty = qty;
                orderData.Price = DObject.Price;
                orderData.ProductGroup = DObject.ProductGroup;

                //Position
                if (AccountManager.dict_positionData.ContainsKey(orderData.Account + orderData.Symbol))
                {
                    PositionData posData = AccountManager.dict_positionData[orderData.Account + orderData.Symbol];

                    orderData.TQty = posData.TQty;
                    orderData.YQty = posData.YQty;
                    int totalQty = posData.TQty + posData.YQty;
                    // The position is shown signed: 5 becomes "+5", -3 stays "-3" and 0 becomes
                    // "0".
                    orderData.Position = totalQty.ToString("+#;-#;0");

                    orderData.Color_Position = AccountManager.getColorType(1, totalQty, 0, 0, 0);
                }

                // Rebinding here switches every binding on the control to the new object.
                this.DataContext = orderData;

                //API sub symbol
                DoSubSymbol(orderData.Symbol);
                m_priceInterval = 0;

                SetComboBoxOneTabStop(); 
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        //Symbol Lookup
        private void DoSymbolLookup(string contract)
        {
            try
            {
                // Blank input leaves the previous results in place.
                if (string.IsNullOrWhiteSpace(contract))
                {
                    return;
                }

                if (contract.Length > 20)
                {
                    return; // only search strings shorter than 20
                }               

                // The lookup runs before the list is cleared, so if it throws, the old results
                // stay visible.
                List<string> strList = SymbolManager.getLookUp(contract);

                symbolList.Clear();
                // The cap counts entries examined, not entries added. With listResultCount 20 and
                // 3 malformed entries among the first 20, at most 17 results appear.
                for (int i = 0; i < strList.Count && i < listResultCount; i++)
                {
                    // Each entry is comma separated, with the symbol ID first and its display name
                    // second. An entry without a comma is skipped.
                    string[] p = strList[i].Split(new char[] { ',' });

                    if (p.Length > 1)
                    {
                        SymbolLookupData data = new SymbolLookupData(p[0], p[1]);
                        symbolList.Add(data);                        
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Critical, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void ClearSymbolList()
        {
            symbolList.Clear();
        }
    }
}
