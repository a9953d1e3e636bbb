/*
 * Builds the quote grid's right-click menu, carries out its commands, and keeps the call/put
 * column layout, bar values and strike sort in step with shared state held on Common.
 * CreateContextMenu gives each MenuItem a Tag string. item_Click routes every click by that Tag to
 * strategy setup, order, chart, report and RFQ windows, or to workspace messages, taking the
 * symbol and strike from temp_option_data. Settings are persisted in two places: item_Click writes
 * UserSetting.ini, while SaveColumnSetting and ChangeStrikePriceSort write app common properties.
 * JumpToATM and the write in SaveColumnSetting are queued on the Dispatcher at ApplicationIdle, so
 * they run after the current handler returns.
 */
using FastOrderBox;
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Builds a fresh ContextMenu on each call. Every actionable item gets a Tag string and the
        /// shared item_Click handler, so a new entry needs a matching case there. If anything
        /// throws partway, the error is logged and the menu is returned with only the items added
        /// before the failure.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                //即時行情
                MenuItem item0 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0509", "RFQ").ToString(),
                    Tag = "RFQ",
                    FontSize = 14
                };
                // The icon depends on the theme string. Only the exact value "Dark" picks the
                // white variant; any other value, including null, falls to the default image.
                Image img0 = new Image();
                if (Common.strAppExtendedResources == "Dark")
                {
                    img0.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/price_white.png", ImageFormat.Png, true);
                }
                else
                {
                    img0.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/price.png", ImageFormat.Png, true);
                }                
                img0.Height = 16;
                img0.Width = 16;
                item0.Icon = img0;
                item0.Click += item_Click;
                cm.Items.Add(item0);
                // The RFQ item is always added; only its visibility varies. The stored EnableRTQ
                // value defaults to "1", so the item shows unless that value is exactly "0".
                if (Func.GetAppGlobalPermanentData("EnableRTQ", "1", false) == "0")
                    item0.Visibility = Visibility.Collapsed;
                else
                    item0.Visibility = Visibility.Visible;

                //期權計算機
                MenuItem item5 = new MenuItem()
                {
                    Header = Func.GetResource("GreeksCalculator.Title.k00", "期權計算器").ToString(),
                    Tag = "GreeksCalc",
                    FontSize = 14
                };
                item5.Click += item_Click;
                // The calculator item is still added when GreeksList is null or empty, just
                // collapsed, so the positions of later items in cm.Items do not shift with that
                // setting.
                if(string.IsNullOrEmpty(GreeksList))
                {
                    item5.Visibility = Visibility.Collapsed;
                }
                cm.Items.Add(item5);

                //策略圖
                MenuItem item9 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0506", "Long Strategy").ToString(),
                    Tag = "7",
                    FontSize = 14
                };
                cm.Items.Add(item9);

                MenuItem item0901 = new MenuItem();
                // When Common.IsSSE is set, the call and put headers read different resource keys.
                // The Tag stays the same either way, so item_Click needs no exchange check.
                if (Common.IsSSE)
                {
                    item0901.Header = Func.GetResource("OptionTrader.k050611", "Long Call").ToString();
                }
                else
                {
                    item0901.Header = Func.GetResource("OptionTrader.k05061", "Long Call").ToString();
                }
                item0901.Tag = "71";
                item0901.FontSize = 14;
                item0901.Click += item_Click;
                item9.Items.Add(item0901);

                MenuItem item0902 = new MenuItem();
                if (Common.IsSSE)
                {
                    item0902.Header = Func.GetResource("OptionTrader.k050621", "Long Put").ToString();
                }
                else
                {
                    item0902.Header = Func.GetResource("OptionTrader.k05062", "Long Put").ToString();
                }
                item0902.Tag = "72";
                item0902.FontSize = 14;
                item0902.Click += item_Click;
                item9.Items.Add(item0902);

                MenuItem item0903 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05063", "Long Straddle").ToString(),
                    Tag = "73",
                    FontSize = 14
                };
                item0903.Click += item_Click;
                item9.Items.Add(item0903);

                MenuItem item0904 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05064", "Long").ToString(),
                    Tag = "74",
                    FontSize = 14
                };
                item0904.Click += item_Click;
                item9.Items.Add(item0904);

                MenuItem item0905 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05065", "Long Vertical").ToString(),
                    Tag = "75",
                    FontSize = 14
                };
                item0905.Click += item_Click;
                item9.Items.Add(item0905);

                MenuItem item0906 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05065", "Long Vertical").ToString(),
                    Tag = "76",
                    FontSize = 14
                };
                item0906.Click += item_Click;
                item9.Items.Add(item0906);

                // Mirrors the Long Strategy submenu, with Tags in the 81–86 range routed by the
                // same handler.
                MenuItem item10 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0507", "Short Strategy").ToString(),
                    Tag = "8",
                    FontSize = 14
                };
                cm.Items.Add(item10);

                MenuItem item1001 = new MenuItem();
                if (Common.IsSSE)
                {
                    item1001.Header = Func.GetResource("OptionTrader.k050711", "Short Call").ToString();
                }
                else
                {
                    item1001.Header = Func.GetResource("OptionTrader.k05071", "Short Call").ToString();
                }
                item1001.Tag = "81";
                item1001.FontSize = 14;
                item1001.Click += item_Click;
                item10.Items.Add(item1001);

                MenuItem item1002 = new MenuItem();
                if(Common.IsSSE)
                {
                    item1002.Header = Func.GetResource("OptionTrader.k050721", "Short Put").ToString();
                }
                else
                {
                    item1002.Header = Func.GetResource("OptionTrader.k05072", "Short Put").ToString();
                }
                item1002.Tag = "82";
                item1002.FontSize = 14;
                item1002.Click += item_Click;
                item10.Items.Add(item1002);

                MenuItem item1003 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05073", "Short Straddle").ToString(),
                    Tag = "83",
                    FontSize = 14
                };
                item1003.Click += item_Click;
                item10.Items.Add(item1003);

                MenuItem item1004 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05074", "Short").ToString(),
                    Tag = "84",
                    FontSize = 14
                };
                item1004.Click += item_Click;
                item10.Items.Add(item1004);

                MenuItem item1005 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05075", "Short Vertical").ToString(),
                    Tag = "85",
                    FontSize = 14
                };
                item1005.Click += item_Click;
                item10.Items.Add(item1005);

                MenuItem item1006 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k05075", "Short Vertical").ToString(),
                    Tag = "86",
                    FontSize = 14
                };
                item1006.Click += item_Click;
                item10.Items.Add(item1006);

                cm.Items.Add(new Separator());

                // Under Common.IsM2 the Tech Chart and Flash items are left out entirely, while
                // the Chart item between them is always added.
                if (!Common.IsM2)
                {
                    //分鐘圖
                    MenuItem item2 = new MenuItem()
                    {
                        Header = Func.GetResource("OptionTrader.k0503", "Tech Chart").ToString(),
                        Tag = "4",
                        FontSize = 14
                    };
                    Image img2 = new Image();
                    img2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/A00007.png", ImageFormat.Png, true);
                    img2.Height = 16;
                    img2.Width = 16;
                    item2.Icon = img2;
                    item2.Click += item_Click;
                    cm.Items.Add(item2);
                }

                //動態圖
                MenuItem item3 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0504", "Chart").ToString(),
                    Tag = "5",
                    FontSize = 14
                };
                Image img3 = new Image();
                img3.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/chart.png", ImageFormat.Png, true);
                img3.Height = 16;
                img3.Width = 16;
                item3.Icon = img3;
                item3.Click += item_Click;
                cm.Items.Add(item3);

                if (!Common.IsM2)
                {
                    MenuItem item4 = new MenuItem()
                    {
                        Header = Func.GetResource("OptionTrader.k0508", "Flash").ToString(),
                        Tag = "Flash",
                        FontSize = 14
                    };
                    Image img4 = new Image();
                    img4.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/A00026.png", ImageFormat.Png, true);
                    img4.Height = 16;
                    img4.Width = 16;
                    item4.Icon = img4;
                    item4.Click += item_Click;
                    cm.Items.Add(item4);
                }

                //台灣ZJ報表
                if (Func.GetAppGlobalPermanentData("EnableZJOptionReport", "", false) == "1")
                {
                    MenuItem item7 = new MenuItem()
                    {
                        Header = Func.GetResource("OptionTrader.k0510", "ZJ Option Report").ToString(),
                        Tag = "ZJOptionReport",
                        FontSize = 14
                    };
                    Image img7 = new Image();
                    img7.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/A00137.png", ImageFormat.Png, true);
                    img7.Height = 16;
                    img7.Width = 16;
                    item7.Icon = img7;
                    item7.Click += item_Click;
                    cm.Items.Add(item7);
                }
                cm.Items.Add(new Separator());

                //回到ATM
                MenuItem item1 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0501", "Go ATM").ToString(),
                    Tag = "2",
                    FontSize = 14
                };
                Image img1 = new Image();
                img1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/backtocenter.png", ImageFormat.Png, true);
                img1.Height = 16;
                img1.Width = 16;
                item1.Icon = img1;
                item1.Click += item_Click;
                cm.Items.Add(item1);

                //欄位設定
                MenuItem item0000 = new MenuItem()
                {
                    Header = Func.GetResource("OptionTrader.k0500", "Column Setting").ToString(),
                    Tag = "1",
                    FontSize = 14
                };
                Image img00 = new Image();
                img00.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/table.png", ImageFormat.Png, true);
                img00.Height = 16;
                img00.Width = 16;
                item0000.Icon = img00;
                item0000.Click += item_Click;
                cm.Items.Add(item0000);
                cm.Items.Add(new Separator());

                // For a checkable MenuItem, WPF flips IsChecked before raising Click, so
                // item_Click reads the new state. The initial state mirrors Common.ShowSetPRIADJ,
                // which counts as on only when it is "1".
                MenuItem item0002 = new MenuItem();
                item0002.IsCheckable = true;
                if (Common.ShowSetPRIADJ == "1")
                {
                    item0002.IsChecked = true;
                }
                else
                {
                    item0002.IsChecked = false;
                }
                item0002.Header = Func.GetResource("OptionTrader.k0511", "Show SetPriADJ").ToString();
                item0002.Tag = "SetPriADJ";
                item0002.FontSize = 14;
                item0002.Click += item_Click;
                cm.Items.Add(item0002);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
            return cm;
        }

        /// <summary>
        /// Centres the price grid on the at-the-money row. The work is queued at ApplicationIdle,
        /// so it runs after the click handler returns and after higher-priority dispatcher work
        /// such as layout and render.
        /// </summary>
        void JumpToATM()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(
                delegate
                {
            try
            {
                decimal atmPrice = 0;
                // ATMPriceType 0 uses only the underlying price. Any other value tries
                // target_price first and falls back to target_price_future. A zero price counts as
                // missing, leaving atmPrice at 0 and sending control to the middle-row branch
                // below.
                if (Common.ATMPriceType == 0)
                {
                    if (Common.target_price_underlying != 0)
                    {
                        atmPrice = Common.target_price_underlying;
                    }
                }
                else
                {
                    if (Common.target_price != 0)
                    {
                        atmPrice = Common.target_price;
                    }
                    else if (Common.target_price_future != 0)
                    {
                        atmPrice = Common.target_price_future;
                    }
                }

                if (atmPrice != 0)
                {
                    // Assumes list_price is sorted ascending. The loop pairs each price with the
                    // next and stops at the first exact hit or the first pair that brackets
                    // atmPrice. Example: prices 100, 105, 110 with atmPrice 107 reach i = 1, where
                    // 105 < 107 < 110, so the 105 row is centred. A price below the first entry
                    // matches nothing, and the grid is not moved.
                    for (int i = 0; i < Common.list_price.Count - 1; i++)
                    {
                        decimal price1 = Common.list_price[i];
                        decimal price2 = Common.list_price[i + 1];
                        if (price1 == atmPrice)
                        {
                            // Each price taken from list_price must be a key in dict_priceDatas. A
                            // missing key throws, and the catch below logs it.
                            PriceData pd = Common.dict_priceDatas[price1];
                            dataGrid_Price.ScrollToCenterOfView(pd);
                            break;
                        }
                        else if (price1 < atmPrice && price2 > atmPrice)
                        {
                            PriceData pd = Common.dict_priceDatas[price1];
                            // Only the bracketed case sets Common.isScrollIntoView; an exact match
                            // scrolls without touching the flag.
                            Common.isScrollIntoView = true;
                            dataGrid_Price.ScrollToCenterOfView(pd);
                            break;
                        }
                    }
                }
                else
                {
                    // With no usable price, the middle entry is used. Count / 2 picks index 2 for
                    // five prices, and also index 2 for four, the upper of the two middle ones. An
                    // empty list makes the index lookup throw, which the catch logs.
                    PriceData pd = null;
                    decimal price = Common.list_price[Common.list_price.Count / 2];
                    pd = Common.dict_priceDatas[price];
                    self.dataGrid_Price.ScrollToCenterOfView(pd);
                    self.dataGrid_Price.ScrollToCenterOfView(pd);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
                }));
        }

        /// <summary>
        /// Re-applies the adjusted-price display by re-running the option selector's month handler
        /// with null sender and args. Nothing is redone while Common.SetPRIADJ holds no entries.
        /// </summary>
        void ShowSetPriADJ()
        {
            try
            {
                if (Common.SetPRIADJ.Count == 0) return;
                OptionSelector.self.combobox_month_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// The one Click handler for every menu item. It switches on the Tag string, so the Tag set
        /// in CreateContextMenu and the case label must match exactly. A sender that is not a
        /// MenuItem, or one with no Tag, is ignored. Any exception from a case is logged, and the
        /// action simply stops.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                if (item == null || item.Tag == null) return;
                switch (item.Tag.ToString())
                {
                    // The new check state is stored in Common.ShowSetPRIADJ, which
                    // CreateContextMenu reads for the initial check. It is also written as "1" or
                    // "0" to UserSetting.ini under Prop.AppRootPath (section OptionTrader, UTF-8)
                    // before the display is refreshed.
                    case "SetPriADJ":
                        if (item.IsChecked)
                        {
                            Common.ShowSetPRIADJ = "1";
                        }
                        else
                        {
                            Common.ShowSetPRIADJ = "0";
                        }
                        string s = Prop.AppRootPath + "UserSetting.ini";
                        Util.WriteString("OptionTrader", "ShowSetPRIADJ", Common.ShowSetPRIADJ, s, "utf-8");
                        ShowSetPriADJ();
                        break;

                    // RFQ and GreeksCalc use the symbol in temp_option_data and do nothing when it
                    // is null. The RFQ window opens with ShowDialog, so this handler does not
                    // return until that window closes.
                    case "RFQ":
                        if (temp_option_data == null) break;
                        RFQWindow rfqWin = new RFQWindow(temp_option_data.Symbol);
                        rfqWin.ShowDialog();
                        break;

                    case "GreeksCalc":
                        if (temp_option_data == null) break;
                        GreeksCalculators.MultiControl.SetData(temp_option_data.Symbol);
                        break;

                    // When a symbol is known, it is first sent in an I4_AddSymbol workspace
                    // message. The I4_ExecApp message is sent either way. Its argument is the app
                    // code, a '?' and the symbol, which leaves only the code and '?' when no
                    // symbol is known.
                    case "Flash":
                        string symbol = "";
                        if(temp_option_data != null)
                        {
                            symbol = temp_option_data.Symbol;
                        }
                        if(symbol != "")
                        {
                            QuasaVan.DataObject dataObj1 = new QuasaVan.DataObject();
                            dataObj1.Symbol = symbol;
                            Func.SendMessage(this, Define.MessageType.WorkSpaceMessage, dataObj1, "I4_AddSymbol");
                        }
                        Func.SendMessage(Application.Current, Define.MessageType.WorkSpaceMessage, "A00026?"+symbol, "I4_ExecApp");
                        break;

                    // The report is launched by an I4_ExecApp message to Application.Current that
                    // carries no symbol, so it does not depend on temp_option_data.
                    case "ZJOptionReport":
                        Func.SendMessage(Application.Current, Define.MessageType.WorkSpaceMessage, "A00137", "I4_ExecApp");
                        break;

                    case "1":
                        ShowSettingWindow();
                        break;

                    case "2":
                        JumpToATM();
                        break;

                    // The order box variant comes from the UseLastFiveOrderBox common property,
                    // which defaults to "0". Only "1" selects ShowOrderBox2.
                    case "3":
                        if (temp_option_data == null) break;
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ShowOrderBox2(temp_option_data.Symbol,1);
                        }
                        else
                        {
                            Common.ShowOrderBox(temp_option_data.Symbol, 1);
                        }
                        break;

                    // Opens the tech window, then sends two workspace messages about the same
                    // symbol: a DataObject with symbol and name under ChangeSymbol1, and the bare
                    // symbol string under MatchList.ChangeSymbol.
                    case "4":
                        if (temp_option_data == null) break;
                        Common.ShowTechWindow(temp_option_data.Symbol, temp_option_data.SecurityName);
                        #region 發送走勢圖
                        QuasaVan.DataObject dataObj = new QuasaVan.DataObject();
                        dataObj.Symbol = temp_option_data.Symbol;
                        dataObj.SecurityName = temp_option_data.SecurityName;
                        Func.SendMessage(this, Define.MessageType.WorkSpaceMessage, dataObj, "ChangeSymbol1");
                        Func.SendMessage(this, Define.MessageType.WorkSpaceMessage, temp_option_data.Symbol, "MatchList.ChangeSymbol");//區分個股與期貨
                        #endregion 發送走勢圖
                        break;

                    // Opens the day trend chart through TargetQuote2 with the symbol and security
                    // name. A null temp_option_data is skipped, as in the other symbol-based
                    // cases.
                    case "5":
                        if (temp_option_data == null) break;
                        TargetQuote2.ShowDayTrendChart(temp_option_data.Symbol, temp_option_data.SecurityName);
                        break;

                    case "6":
                        if (temp_option_data == null)
                            break;
                        AddDeleteOrder(temp_option_data, (1).ToString(), "Add");
                        break;

                    // Menu tags map to strategy codes that differ from them: 71 gives "1", 73
                    // gives "5", 74 gives "11", and so on. This table is the only place the
                    // pairing lives. Each strategy case passes the strike price of
                    // temp_option_data.
                    case "71":
                        StrategyItem.SetStrategy("1", temp_option_data.StrikePrice);
                        break;
                    case "72":
                        StrategyItem.SetStrategy("2", temp_option_data.StrikePrice);
                        break;
                    case "73":
                        StrategyItem.SetStrategy("5", temp_option_data.StrikePrice);
                        break;
                    case "74":
                        StrategyItem.SetStrategy("11", temp_option_data.StrikePrice);
                        break;
                    case "75":
                        StrategyItem.SetStrategy("7", temp_option_data.StrikePrice);
                        break;
                    case "76":
                        StrategyItem.SetStrategy("9", temp_option_data.StrikePrice);
                        break;

                    case "81":
                        StrategyItem.SetStrategy("3", temp_option_data.StrikePrice);
                        break;
                    case "82":
                        StrategyItem.SetStrategy("4", temp_option_data.StrikePrice);
                        break;
                    case "83":
                        StrategyItem.SetStrategy("12", temp_option_data.StrikePrice);
                        break;
                    case "84":
                        StrategyItem.SetStrategy("6", temp_option_data.StrikePrice);
                        break;
                    case "85":
                        StrategyItem.SetStrategy("10", temp_option_data.StrikePrice);
                        break;
                    case "86":
                        StrategyItem.SetStrategy("8", temp_option_data.StrikePrice);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// Stores the current column layout of both grids as comma-joined lists, with one entry per
        /// column in Columns order: visibility as 1 or 0, and the column's DisplayIndex. Example:
        /// three call columns where the second is hidden and the first two have swapped places give
        /// ColumnVisibleCall "1,0,1" and ColumnOrderCall "1,0,2".
        /// </summary>
        void SaveColumnSetting()
        {
            try
            {
                List<int> visible_call = new List<int>();
                List<int> order_call = new List<int>();
                // The foreach casts each column to DataGridTextColumn. A column of any other type
                // throws, the outer catch logs it, and nothing is saved.
                foreach(DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    visible_call.Add(col.Visibility == Visibility.Visible ? 1 : 0);
                    order_call.Add(col.DisplayIndex);
                }

                List<int> visible_put = new List<int>();
                List<int> order_put = new List<int>();
                foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    visible_put.Add(col.Visibility == Visibility.Visible ? 1 : 0);
                    order_put.Add(col.DisplayIndex);
                }

                // Only the call grid's font size is recorded; it is saved as the single
                // ColumnFontSize value for both grids.
                string fontsize = dataGrid_Call.FontSize.ToString();

                // The lists and font size are captured now and written later at ApplicationIdle,
                // so the saved layout is the one at the time of the call. ColumnSync and
                // ColumnSymmetry, however, are read only when the queued delegate runs.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(
                delegate
                {
                    try
                    {
                        Func.SetAppCommonProperty("ColumnVisibleCall", string.Join(",", visible_call.ToArray()));
                        Func.SetAppCommonProperty("ColumnVisiblePut", string.Join(",", visible_put.ToArray()));
                        Func.SetAppCommonProperty("ColumnOrderCall", string.Join(",", order_call.ToArray()));
                        Func.SetAppCommonProperty("ColumnOrderPut", string.Join(",", order_put.ToArray()));
                        Func.SetAppCommonProperty("ColumnFontSize", fontsize);
                        Func.SetAppCommonProperty("ColumnSync", ColumnSync);
                        Func.SetAppCommonProperty("ColumnSymmetry", ColumnSymmetry);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// Derives a signed bar value for every call and put from the text of the property named by
        /// Common.BarValuePropertyName. It then gives every option the same MaxBarValue, so call
        /// and put bars share one scale. The property name is saved as a common property before any
        /// parsing.
        /// </summary>
        void ChangeBarValue()
        {
            try
            {
                // Reset first, so a failure partway through leaves the shared scale at 0 rather
                // than an old maximum.
                Common.max_barValue = 0;
                Func.SetAppCommonProperty("BarValuePropertyName", Common.BarValuePropertyName);

                double max_barValue_call = 0;
                double max_barValue_put = 0;
                //對 max 分開開再最大值
                foreach (OptionData data in Common.optionDatasCall)
                {
                    // Reflection reads the property by name. If the type has no such property,
                    // GetProperty returns null and this call throws, so the catch skips the rest.
                    object value = data.GetType().GetProperty(Common.BarValuePropertyName).GetValue(data, null);
                    // Direction arrows and the percent sign are stripped before parsing, and a
                    // down arrow in the original text makes the number negative. Example: "▼1.25%"
                    // becomes "1.25", BarValue becomes -1.25, and 1.25 is compared against the
                    // running maximum. Text that does not parse gives BarValue 0; since TryParse
                    // sets d to 0, it cannot raise the maximum.
                    string v = value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                    double d = 0;
                    if (double.TryParse(v, out d))
                    {
                        if (value.ToString().Contains("▼"))
                        {
                            d = -d;
                        }
                        data.BarValue = d;
                    }
                    else
                    {
                        data.BarValue = 0;
                    }
                    if (max_barValue_call < Math.Abs(d))
                    {
                        max_barValue_call = Math.Abs(d);
                    }
                }

                // Same parsing as the call loop, feeding the separate put maximum.
                foreach (OptionData data in Common.optionDatasPut)
                {
                    object value = data.GetType().GetProperty(Common.BarValuePropertyName).GetValue(data, null);
                    string v = value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                    double d = 0;
                    if (double.TryParse(v, out d))
                    {
                        if (value.ToString().Contains("▼"))
                        {
                            d = -d;
                        }
                        data.BarValue = d;
                    }
                    else
                    {
                        data.BarValue = 0;
                    }
                    if (max_barValue_put < Math.Abs(d))
                    {
                        max_barValue_put = Math.Abs(d);
                    }
                }

                // The larger of the two maxima becomes the shared scale. Example: a call maximum
                // of 3.2 and a put maximum of 4.5 give 4.5 to every option below.
                Common.max_barValue = Math.Max(max_barValue_call, max_barValue_put);

                //但要計算兩個max通通都要相同
                foreach(OptionData data in Common.dict_optionDatas_call.Values)
                {
                    data.MaxBarValue = Common.max_barValue;
                }
                foreach (OptionData data in Common.dict_optionDatas_put.Values)
                {
                    data.MaxBarValue = Common.max_barValue;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// Sorts the price view and both option views together, ascending for "1" and descending
        /// for "2", and stores the choice as StrikePriceSortType. Any other value leaves the sort
        /// and the stored setting unchanged, but the column layout is still saved.
        /// </summary>
        void ChangeStrikePriceSort(string sort_type)
        {
            try
            {
                if (sort_type == "1")
                {
                    Func.SetAppCommonProperty("StrikePriceSortType", "1");
                    // Each view's sort list is cleared before the new description is added, so a
                    // view never holds two sort keys at once. view1 sorts on Price, while view2
                    // and view3 sort on StrikePrice.
                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Ascending));
                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Ascending));
                }
                else if (sort_type == "2")
                {
                    Func.SetAppCommonProperty("StrikePriceSortType", "2");
                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new SortDescription("Price", ListSortDirection.Descending));
                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new SortDescription("StrikePrice", ListSortDirection.Descending));
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        /// <summary>
        /// Applies the Call and Put flags of ColumnSettingWindow.colDatas to column visibility,
        /// matching each column's header text against the entry names. The first matching entry
        /// wins, and a column with no matching entry keeps its current visibility.
        /// </summary>
        void ChangeColumnShowHide(string ColumnSync, string ColumnSymmetry)
        {
            try
            {
                int cols_call_count = 0;
                int cols_put_count = 0;
                foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                {
                    foreach (ColumnData data in ColumnSettingWindow.colDatas)
                    {
                        // The combined "CIV/PIV" entry controls both the column headed CIV and the
                        // one headed PIV. For any other header, the continue moves on to the next
                        // entry, so this entry never ends the search for unrelated columns.
                        if (data.Name == "CIV/PIV")
                        {
                            if (col.Header.ToString() != "CIV" && col.Header.ToString() != "PIV")
                                continue;
                            if (data.Call)
                            {
                                cols_call_count++;
                            }
                            col.Visibility = data.Call ? Visibility.Visible : Visibility.Collapsed;
                            break; //結束foreach
                        }
                        else if (col.Header.ToString() == data.Name)
                        {
                            if (data.Call)
                            {
                                cols_call_count++;
                            }
                            col.Visibility = data.Call ? Visibility.Visible : Visibility.Collapsed;
                            break; //結束foreach
                        }
                    }
                }

                // Same matching for the put grid, using each entry's Put flag instead of Call.
                foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                {
                    foreach (ColumnData data in ColumnSettingWindow.colDatas)
                    {
                        if (data.Name == "CIV/PIV")
                        {
                            if (col.Header.ToString() != "CIV" && col.Header.ToString() != "PIV")
                                continue;
                            if (data.Put)
                            {
                                cols_put_count++;
                            }
                            col.Visibility = data.Put ? Visibility.Visible : Visibility.Collapsed;
                            break; //結束foreach
                        }
                        else if (col.Header.ToString() == data.Name)
                        {
                            if (data.Put)
                            {
                                cols_put_count++;
                            }
                            col.Visibility = data.Put ? Visibility.Visible : Visibility.Collapsed;
                            break; //結束foreach
                        }
                    }
                }
                // These calls run only after both loops, so they see the final visibility of every
                // column in both grids.
                SetColumnOrderFromCall();
                SetScrollBarVisibility();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[]{ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }
    }
}
