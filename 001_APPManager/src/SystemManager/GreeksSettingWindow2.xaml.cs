/*
 * Shows and edits the greeks calculation parameters of the quote service, one row per contract
 * month of the chosen product. Loading the window connects or reuses a shared quote connection and
 * walks its symbol classification tree. That walk fills category buttons, then a product list,
 * then for each month a product key built from one call option's symbol. GetGreeksSetting fetches
 * each key's parameters on a worker thread into dict_product_greeksParam and the grid rows, and
 * the grid's edit handlers change those dictionary entries. Apply sends every changed entry back,
 * and Restore fetches them again.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Threading;
using System.Linq;
using System.Collections.ObjectModel;
using QuasaVan;
using TCQuoteAdvAPILib;

namespace APPManager.SystemManager
{
    public partial class GreeksSettingWindow2 : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares one quote connection; only the first
        /// Loaded with no connection creates it, on a worker thread.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Set once the connection reports its classifications; a later window's Loaded then builds
        /// its buttons at once instead of waiting for the event.
        /// </summary>
        public static bool symbolClassisifationsReady;
        /// <summary>
        /// Symbol type used in every greeks get and set: 1 for a future, 2 for a stock and 3 for an
        /// index category, decided in ChangeType. Being static, it keeps the last value when a
        /// category matches none of these.
        /// </summary>
        public static int m_symbolType;

        /// <summary>
        /// Rows bound to the grid, one per month of the selected product; rebuilt on each load and
        /// filled from the worker thread through the dispatcher.
        /// </summary>
        public ObservableCollection<GreeksSettingData> settingDatas = new ObservableCollection<GreeksSettingData>();
        private List<String> list_month = new List<string>();
        /// <summary>
        /// Month key to product key, rebuilt for each selected product and read by GetGreeksSetting
        /// and Apply.
        /// </summary>
        private Dictionary<string, string> dict_month_product = new Dictionary<string, string>();
        /// <summary>
        /// Greeks parameters by product key, plus one base entry keyed by the symbol type as a
        /// string (for example "2"). That base entry fills months whose own values are missing.
        /// </summary>
        private Dictionary<string, GreeksParameters> dict_product_greeksParam = new Dictionary<string, GreeksParameters>();

        /// <summary>
        /// First argument of every classification query; if empty, GetSymbolClassifications builds
        /// nothing.
        /// </summary>
        string m_param1 = "TCOREGREEKS";
        /// <summary>
        /// Key of the category button last chosen, passed as the second query level in ChangeType
        /// and ListBox_SelectionChanged.
        /// </summary>
        string m_param2 = "";

        public GreeksSettingWindow2()
        {
            InitializeComponent();
            if (Prop.MainWindow != null)
            {
                // Borrow the main window's icon; the logo file is used only when that leaves Icon
                // null.
                Icon = Prop.MainWindow.Icon;
            }
            if (Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(iconUri);
            }
            // Hooks the close button and title bar of the window template. The null checks let
            // this call run even when those parts are not found.
            OnApplyTemplate();
            // Binding the grid to the observable collection means later Add and Clear calls on
            // settingDatas update the grid without further code.
            dataGrid.ItemsSource = settingDatas;
            KeyDown += GreeksSettingWindow2_KeyDown;
            Loaded += GreeksSettingWindow2_Loaded;
            listBox.SelectionChanged += ListBox_SelectionChanged;

            // Dark theme swaps the window style and recolours the title line and text; the light
            // look is the default.
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                text_title.Foreground = Brushes.White;
            }
        }

        private void GreeksSettingWindow2_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Both Escape and Enter only close the window; neither one applies pending edits.
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void GetSymbolClassifications()
        {
            // Queued to the window's dispatcher because the buttons are UI elements, and this
            // method is also reached from the connection's update event.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (m_param1 == "")
                    {
                        return;
                    }

                    // Empty second to fifth arguments ask for the top level of the tree, answered
                    // as "key,value" pairs joined by '|'.
                    string symbolClass = QuoteAPI.GetSymbolClassifications(m_param1, "", "", "", "");
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[GetSymbolClassifications] m_param1=" + m_param1 + " s=" + symbolClass });
                    if (symbolClass == "")
                    {
                        return;
                    }
                    // Each pair becomes one clickable button, with the key kept in Tag for
                    // ChangeType and the value shown. A pair without a comma throws, and the catch
                    // ends the whole build.
                    foreach (string key_value2 in symbolClass.Split('|'))
                    {
                        string[] key_value3 = key_value2.Split(',');
                        string key = key_value3[0];
                        string value = key_value3[1];

                        Border border = new Border();
                        border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                        border.Tag = key;
                        border.Cursor = Cursors.Hand;
                        border.Width = 100;
                        border.Height = 30;

                        TextBlock textBlock = new TextBlock();
                        textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                        textBlock.Text = value;
                        // The text block ignores hits so a click anywhere on the button reaches
                        // the Border's handler and its sender is the Border.
                        textBlock.IsHitTestVisible = false;
                        border.Child = textBlock;

                        // The first button starts highlighted, which matches the automatic
                        // ChangeType call made for it after the loop.
                        if (stackPanel.Children.Count == 0)
                        {
                            border.Background = new BrushConverter().ConvertFromString("#3399FF") as SolidColorBrush;
                            textBlock.Foreground = Brushes.White;
                        }
                        else
                        {
                            border.Background = Brushes.Transparent;
                            if (MainContent.AppExtendedResources == "Dark")
                            {
                                textBlock.Foreground = Brushes.White;
                            }
                            else
                            {
                                textBlock.Foreground = Brushes.Black;
                            }
                        }

                        stackPanel.Children.Add(border);
                    }

                    // Opens the first category at once, so the product list is filled without a
                    // click.
                    if (stackPanel.Children.Count > 0)
                    {
                        Border border = stackPanel.Children[0] as Border;
                        if (border.Tag != null)
                        {
                            ChangeType(border.Tag.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Loads the product list for one category key and resets what depended on the previous
        /// category.
        /// </summary>
        private void ChangeType(string param2)
        {
            try
            {
                dict_month_product.Clear();
                m_param2 = param2;
                // Lower-cased substring tests in this order, so a key holding both "future" and
                // "index" gives 1; for example "StockOptions" gives 2.
                if (param2.ToLower().Contains("future"))
                {
                    m_symbolType = 1;
                }
                else if (param2.ToLower().Contains("stock"))
                {
                    m_symbolType = 2;
                }
                else if (param2.ToLower().Contains("index"))
                {
                    m_symbolType = 3;
                }

                // Clearing the list fires its selection event with no item, which
                // ListBox_SelectionChanged ignores; the grid rows are cleared here too.
                listBox.Items.Clear();
                settingDatas.Clear();

                // Second level of the tree: the products of this category, again as '|'-joined
                // "key,value" pairs.
                string symbolClass = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, "", "", "");
                if (symbolClass == "")
                {
                    return;
                }
                foreach (string key_value in symbolClass.Split('|'))
                {
                    string[] key_value2 = key_value.Split(',');
                    string key = key_value2[0];
                    string value = key_value2[1];

                    ListBoxItem listBoxItem = new ListBoxItem();
                    listBoxItem.Content = value;
                    listBoxItem.Tag = key;
                    listBox.Items.Add(listBoxItem);
                }
                if (listBox.Items.Count > 0)
                {
                    // Selecting the first product runs ListBox_SelectionChanged, which loads that
                    // product's months and settings.
                    listBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Switches category when a top button is clicked, then moves the highlight to that button.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                // The list is reloaded before the highlight changes, so a failure in ChangeType
                // leaves the old highlight in place.
                ChangeType(border.Tag.ToString());

                border.Background = new BrushConverter().ConvertFromString("#3399FF") as SolidColorBrush;
                (border.Child as TextBlock).Foreground = Brushes.White;
                // Every other button loses its highlight; in the light theme the text colour is
                // reset to black as well.
                foreach (var item in stackPanel.Children)
                {
                    Border border2 = item as Border;
                    if (border2 != border)
                    {
                        border2.Background = Brushes.Transparent;
                    }
                    if (MainContent.AppExtendedResources != "Dark")
                    {
                        (border2.Child as TextBlock).Foreground = Brushes.Black;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// For the selected product, works out one product key per contract month and then starts
        /// GetGreeksSetting for them.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox.SelectedItem == null)
                {
                    return;
                }
                string key = (listBox.SelectedItem as ListBoxItem).Tag.ToString();
                // Third level of the tree: the months of this product, whose keys become the month
                // keys of dict_month_product.
                string symbols = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, key, "", "");

                // Cleared before the empty check, so a product with no months ends with no rows
                // and no fetch.
                dict_month_product.Clear();
                if (symbols == "")
                {
                    return;
                }
                foreach (string key_value in symbols.Split('|'))
                {
                    string[] key_value2 = key_value.Split(',');
                    string key2 = key_value2[0];
                    string value2 = key_value2[1];
                    string month = key2;

                    // Fourth level: the call strikes of that month. A month with no calls gets no
                    // entry and therefore no row.
                    string strike = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, key, key2, "Call");
                    if (strike == "")
                    {
                        continue;
                    }
                    // Only the first strike whose symbol has at least five dot-separated parts is
                    // used; the break leaves the strike loop after it.
                    foreach (string key_value3 in strike.Split('|'))
                    {
                        string[] key_value4 = key_value3.Split(',');
                        string key_value5 = key_value4[0];
                        // The display value of the strike is not needed; only its symbol is.
                        _ = key_value4[1];

                        string[] key_value6 = key_value5.Split('.');
                        if (key_value6.Length > 4)
                        {
                            // Key is parts two to four of the symbol, so "A.B.C.D.E" gives
                            // "C.D.E".
                            string new_param3 = key_value6[2] + "." + key_value6[3] + "." + key_value6[4];
                            string prodType = Util.GetInstrumentInfo(key_value5).SetPRIADJ;
                            // When part three ends with the instrument's SetPRIADJ text, that text
                            // is removed from it. For example, "D7" with "7" gives "C.D.E", so the
                            // key stays the same for adjusted symbols.
                            if (prodType != "" && key_value6[3].EndsWith(prodType))
                            {
                                new_param3 = key_value6[2] + "." + key_value6[3].Replace(prodType, "") + "." + key_value6[4];
                            }
                            dict_month_product[month] = new_param3;
                            break;
                        }
                    }
                }
                GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reloads all parameters for the current months: the base entry for the symbol type first,
        /// then one entry per month, each fetched off the UI thread.
        /// </summary>
        private void GetGreeksSetting()
        {
            // Category and product changes are blocked while the worker runs, because it reads
            // dict_month_product and m_symbolType. They are unblocked in the final dispatcher post
            // or in the catch.
            stackPanel.IsEnabled = false;
            listBox.IsHitTestVisible = false;
            dict_product_greeksParam.Clear();
            settingDatas.Clear();

            new Thread(new ThreadStart(() =>
            {
                try
                {
                    // With no symbol type yet (0) no base entry is fetched, so a month that needs
                    // the fallback finds no base entry, throws, and the catch ends the load.
                    if (m_symbolType > 0)
                    {
                        // The base entry is fetched under the default greeks ID alone, with no
                        // product suffix.
                        GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                        MainContent.QuoteAdvAPI.GetGreeksOptions(QuoteAccountEX.default_greeksID, m_symbolType, greeksParam);
                        // When the service leaves GreeksName empty, the default greeks ID is
                        // written into it.
                        if (string.IsNullOrEmpty(greeksParam.GreeksName))
                        {
                            greeksParam.GreeksName = QuoteAccountEX.default_greeksID;
                        }

                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "===========GetGreeksOptions " + QuoteAccountEX.default_greeksID });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "Model=" + greeksParam.Model.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnderlyingType=" + greeksParam.UnderlyingType.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "AveragedVolatility=" + greeksParam.AveragedVolatility.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "VolatilityForCalculation=" + greeksParam.VolatilityForCalculation.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "InterestRate=" + greeksParam.InterestRate.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "ExtCommands=" + greeksParam.ExtCommands });

                        // Dictionary writes go through the UI thread because the edit handlers
                        // read the same dictionary there.
                        Dispatcher.Invoke(new Action(() => dict_product_greeksParam[m_symbolType.ToString()] = greeksParam));
                    }

                    foreach (string key in dict_month_product.Keys)
                    {
                        string new_param3 = dict_month_product[key];

                        GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                        // Per-month entries are addressed as "defaultID:productKey", the same form
                        // SetGreeksSetting writes back.
                        MainContent.QuoteAdvAPI.GetGreeksOptions(QuoteAccountEX.default_greeksID + ":" + new_param3, m_symbolType, greeksParam);
                        if (string.IsNullOrEmpty(greeksParam.GreeksName))
                        {
                            greeksParam.GreeksName = QuoteAccountEX.default_greeksID;
                        }

                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "===========GetGreeksOptions " + QuoteAccountEX.default_greeksID + ":" + new_param3 });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "Model=" + greeksParam.Model.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnderlyingType=" + greeksParam.UnderlyingType.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "AveragedVolatility=" + greeksParam.AveragedVolatility.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "VolatilityForCalculation=" + greeksParam.VolatilityForCalculation.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "InterestRate=" + greeksParam.InterestRate.ToString() });
                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "ExtCommands=" + greeksParam.ExtCommands });

                        // The month entry is stored before the fallback below, so the stored entry
                        // and the row both end up with the same values.
                        Dispatcher.Invoke(new Action(() => dict_product_greeksParam[new_param3] = greeksParam));

                        // If any of the four model fields is zero, the month is treated as unset,
                        // and all six values are copied from the base entry, including rate and
                        // auto-rate.
                        if (greeksParam.Model == 0 || greeksParam.UnderlyingType == 0 || greeksParam.AveragedVolatility == 0 || greeksParam.VolatilityForCalculation == 0)
                        {
                            greeksParam.Model = dict_product_greeksParam[m_symbolType.ToString()].Model;
                            greeksParam.UnderlyingType = dict_product_greeksParam[m_symbolType.ToString()].UnderlyingType;
                            greeksParam.AveragedVolatility = dict_product_greeksParam[m_symbolType.ToString()].AveragedVolatility;
                            greeksParam.VolatilityForCalculation = dict_product_greeksParam[m_symbolType.ToString()].VolatilityForCalculation;
                            greeksParam.InterestRate = dict_product_greeksParam[m_symbolType.ToString()].InterestRate;
                            greeksParam.ExtCommands = dict_product_greeksParam[m_symbolType.ToString()].ExtCommands;
                        }

                        // Row keyed by month and product key; the product key lets the edit
                        // handlers find the dictionary entry again.
                        GreeksSettingData greeksSettingData = new GreeksSettingData(key, dict_month_product[key]);
                        greeksSettingData.Model = greeksParam.Model;
                        greeksSettingData.UnderlyingType = greeksParam.UnderlyingType;
                        greeksSettingData.AveragedVolatility = greeksParam.AveragedVolatility;
                        greeksSettingData.VolatilityForCalculation = greeksParam.VolatilityForCalculation;
                        // The service holds the rate scaled by 10000000000; for example 150000000
                        // becomes 0.015 in the grid. doubleUpDown_rate_ValueChanged reverses this.
                        greeksSettingData.InterestRate = (greeksParam.InterestRate / 10000000000.0);
                        // ExtCommands "1" shows as auto-rate on; any other text, including empty,
                        // shows as off.
                        if (greeksParam.ExtCommands == "1")
                        {
                            greeksSettingData.AutoRate = 1;
                        }
                        else
                        {
                            greeksSettingData.AutoRate = 0;
                        }

                        // Rows are added on the UI thread at ContextIdle, one post per month in
                        // month order.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                settingDatas.Add(greeksSettingData);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    }

                    // Posted at the same priority after all row posts, so it runs after every row
                    // is in the grid. Apply and Restore start off because nothing has been edited
                    // yet.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            btn_apply.IsEnabled = false;
                            btn_restore.IsEnabled = false;
                            stackPanel.IsEnabled = true;
                            listBox.IsHitTestVisible = true;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    // Even after a failure the selectors are unblocked, but Apply and Restore keep
                    // their current state.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        stackPanel.IsEnabled = true;
                        listBox.IsHitTestVisible = true;
                    }));
                }
            })).Start();
        }

        /// <summary>
        /// Shows the greek engine state, then either starts the shared connection or builds the
        /// buttons from a connection that is already ready.
        /// </summary>
        private void GreeksSettingWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stored on QuoteInfoPageEX as well as shown; 0 means disabled and any other value
                // enabled.
                QuoteInfoPageEX.GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
                if (QuoteInfoPageEX.GreekEngineStatus == 0)
                {
                    text_status.Text = Func.GetResource("APPM.k30012", "Disabled").ToString();
                    border_status.Background = Brushes.Gray;
                }
                else
                {
                    text_status.Text = Func.GetResource("APPM.k30011", "Enabled").ToString();
                    border_status.Background = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
                }

                if (QuoteAPI == null)
                {
                    // The connection is created on a worker thread; the buttons are built later,
                    // from QuoteAPI_OnSymbolClassificationsUpdate.
                    new Thread(new ThreadStart(GetSymbol)).Start();
                }
                else
                {
                    if (symbolClassisifationsReady)
                    {
                        GetSymbolClassifications();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Raised by the connection once classifications are available. It marks them ready for any
        /// later window and builds this window's buttons through the dispatcher.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate]" });
                symbolClassisifationsReady = true;
                GetSymbolClassifications();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>Connects this window's quote API; the core tells it when the classifications are ready.</summary>
        private void GetSymbol()
        {
            try
            {
                // The handlers are attached before QuoteAPI is published and before Connect, so
                // the first update cannot arrive with nothing listening.
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI = api;
                // The product key reads the instruments' attributes through Util, over this connection.
                if (Util.QuoteAPI == null)
                {
                    Util.QuoteAPI = api;
                }
                // Host address comes from the app's permanent global data, with "." as its
                // default, and the system name comes from MainContent.
                api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            
        }

        /// <summary>
        /// Looks up the named template parts by name; a template without them leaves close and drag
        /// unhooked, and nothing fails.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += btn_close_Click;
            }
            Border border = GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Drags the window by its custom title bar. The try guards DragMove, which throws
                // if the left button is no longer pressed.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes one product's parameters on its own worker thread, under "defaultID:product" and
        /// the current symbol type. Several calls from Apply therefore run at the same time, in no
        /// fixed order.
        /// </summary>
        private void SetGreeksSetting(GreeksParameters greeksParam, string product)
        {
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    MainContent.QuoteAdvAPI.SetGreeksOptions(QuoteAccountEX.default_greeksID + ":" + product, m_symbolType, greeksParam);

                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "===========SetGreeksOptions " + QuoteAccountEX.default_greeksID + ":" + product });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "Model=" + greeksParam.Model.ToString() });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnderlyingType=" + greeksParam.UnderlyingType.ToString() });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "AveragedVolatility=" + greeksParam.AveragedVolatility.ToString() });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "VolatilityForCalculation=" + greeksParam.VolatilityForCalculation.ToString() });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "InterestRate=" + greeksParam.InterestRate.ToString() });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            })).Start();
        }

        /// <summary>
        /// Every combo handler below follows one rule: the Tag holds the row's GreeksSettingData,
        /// whose Product finds the dictionary entry. The item's position is stored as the numeric
        /// value, so list order must match the service's numbering.
        /// </summary>
        private void comboBox_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(greeksSettingData.Product))
                {
                    return;
                }
                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                // A change is marked only when the value really differs, so the grid setting a
                // row's initial selection does not turn on Apply.
                if (greeksParam.Model != comboBox.SelectedIndex)
                {
                    greeksParam.Model = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same as the model handler, for the underlying type; position 0 stores 0.
        /// </summary>
        private void comboBox_underlyingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(greeksSettingData.Product))
                {
                    return;
                }
                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                if (greeksParam.UnderlyingType != comboBox.SelectedIndex)
                {
                    greeksParam.UnderlyingType = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same pattern for averaged volatility, stored as the selected position.
        /// </summary>
        private void comboBox_averagedVolatility_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(greeksSettingData.Product))
                {
                    return;
                }
                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                if (greeksParam.AveragedVolatility != comboBox.SelectedIndex)
                {
                    greeksParam.AveragedVolatility = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same pattern for the volatility used in calculation, stored as the selected position.
        /// </summary>
        private void comboBox_volatilityForCalculation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(greeksSettingData.Product))
                {
                    return;
                }
                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                if (greeksParam.VolatilityForCalculation != comboBox.SelectedIndex)
                {
                    greeksParam.VolatilityForCalculation = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Turns the grid rate back into the service's integer form; for example 0.015 becomes
        /// 150000000. The cast truncates, and a cleared box has a null Value, which throws into the
        /// catch.
        /// </summary>
        private void doubleUpDown_rate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                Xceed.Wpf.Toolkit.DoubleUpDown doubleUpDown = sender as Xceed.Wpf.Toolkit.DoubleUpDown;
                if (doubleUpDown.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = doubleUpDown.Tag as GreeksSettingData;

                // Unlike the combo handlers, there is no ContainsKey check here; a missing product
                // throws and is only logged.
                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                if (greeksParam.InterestRate != (long)(doubleUpDown.Value * 10000000000.0))
                {
                    greeksParam.InterestRate = (long)(doubleUpDown.Value * 10000000000.0);
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Stores the check state as ExtCommands text, "1" when checked and "0" otherwise, the same
        /// form GetGreeksSetting reads.
        /// </summary>
        private void checkBox_autoRate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.Tag == null)
                {
                    return;
                }
                GreeksSettingData greeksSettingData = checkBox.Tag as GreeksSettingData;

                GreeksParameters greeksParam = dict_product_greeksParam[greeksSettingData.Product];
                string newValue = (checkBox.IsChecked == true ? "1" : "0");
                if (greeksParam.ExtCommands != newValue)
                {
                    greeksParam.ExtCommands = newValue;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Drops local edits by fetching every entry again from the service; GetGreeksSetting
        /// clears both the dictionary and the rows first.
        /// </summary>
        private void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;
                GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends only the per-month entries of the current product, one write each; the base
        /// symbol-type entry is never written.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;
                foreach (var key in dict_month_product.Keys)
                {
                    string new_param3 = dict_month_product[key];
                    // A month whose fetch failed has no entry and is skipped.
                    if (dict_product_greeksParam.ContainsKey(new_param3))
                    {
                        SetGreeksSetting(dict_product_greeksParam[new_param3], new_param3);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Success, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears any selection at once, so grid rows never stay highlighted while their cells
            // are edited.
            dataGrid.SelectedIndex = -1;
        }
    }
}
