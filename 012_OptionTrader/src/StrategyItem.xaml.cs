/*
 * Shows one clickable strategy button and turns a click into order legs for the option trading
 * screen. On first load, the control reads its strategy code from Tag, picks a button style from
 * an app property, and loads a strategy image, falling back to the default image folder when a
 * themed one is missing. A click broadcasts framework messages that collapse other items'
 * selection borders, stores the code in shared Common and StrategyOrder state, marks this item and
 * its container, and then calls the static SetStrategy. SetStrategy combines the code with the
 * strike list, ATM strike and days-left values kept in Common to build text legs of the form
 * side,kind,value. It turns each leg into an OrderData and sends the list as an
 * OptionTrader_AddStrategy message. OnFrameworkMessageEx handles the four message groups
 * registered in the constructor, showing or hiding the selection border and the highlight border.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuasaVan;

namespace OptionTrader
{
    /// <summary>
    /// StrategyItem.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyItem : UserControl
    {
        /// <summary>
        /// Container holding this item. It is not assigned in this class. When it is set and has a
        /// Tag, that Tag is sent with OptionTrader_SelectScenarioContainer, both on a click and
        /// when a matching OptionTrader_SelectScenario message arrives.
        /// </summary>
        public StrategyItemContainer parent;
        /// <summary>
        /// Strategy code copied from Tag in the first Loaded event. It stays empty until then, and
        /// the click handler does nothing while it is empty, so a click before load never reaches
        /// SetStrategy.
        /// </summary>
        string type = "";
        /// <summary>
        /// Tooltip shown beside the item. The constructor sets its content to strategyToolTip and
        /// strips its background, border and shadow, so only the content control is visible.
        /// </summary>
        public ToolTip toolTip = new ToolTip();
        public StrategyItemToolTip strategyToolTip = new StrategyItemToolTip();

        /// <summary>
        /// Sets up event wiring, message subscriptions and the tooltip. No strategy data is read
        /// here, because Tag is only read once the control has loaded.
        /// </summary>
        public StrategyItem()
        {
            InitializeComponent();
            // Loaded, not the constructor, reads Tag and applies the style. Tag set in XAML or by
            // the container is only reliable once the element is in the tree.
            this.Loaded += StrategyItem_Loaded;
            this.MouseMove += ScenarioItem_MouseMove;
            this.MouseLeave += ScenarioItem_MouseLeave;
            // PreviewMouseDown is the tunnelling event, so this handler runs before the button's
            // own handling of the press.
            btn.PreviewMouseDown += btn_PreviewMouseDown;
            // Subscribes this control to the four message groups that OnFrameworkMessageEx tests
            // for. A group that is not registered here would not reach that handler for this item.
            Func.RegisterMessage(this, "OptionTrader_DisableSelectScenario");
            Func.RegisterMessage(this, "OptionTrader_SelectScenario");
            Func.RegisterMessage(this, "OptionTrader_ShowHighlight");
            Func.RegisterMessage(this, "OptionTrader_HideHighlight");
            // Opens the tooltip to the right of the item itself, not at the mouse position.
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            toolTip.PlacementTarget = this;
            toolTip.Content = strategyToolTip;
            toolTip.Background = Brushes.Transparent;
            toolTip.BorderThickness = new Thickness(0);
            // A zero initial delay shows the tooltip as soon as the pointer enters the item.
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetHasDropShadow(toolTip, false);
            this.ToolTip = toolTip;
        }

        /// <summary>
        /// Click path that selects this strategy. It broadcasts the deselect message and a
        /// default-HV message, records the selection in shared state, shows this item's border,
        /// notifies the container, and finally builds and sends the legs through SetStrategy with
        /// no price. Any exception is logged and the click is otherwise ignored.
        /// </summary>
        void btn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An empty type means Loaded has not copied a Tag yet. Without a code, SetStrategy
                // would add no legs. The next call broadcasts OptionTrader_DisableSelectScenario
                // with this code, and receivers collapse their selection border; this item's own
                // border is shown only afterwards, below.
                if (type != "")
                {
                    //2016/4/1 通知ScenarioItemContainer DISABLE
                    Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, this.type, "OptionTrader_DisableSelectScenario"); 
					
                    // The message carries no data; only the group name tells receivers to act.
                    Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, null, "OptionTrader_ChangeDefaultHV");

                    // scenarioType is forced to 1 just before it is tested, so the block below
                    // runs on every click that gets this far.
                    Common.scenarioType = 1;
                    if (Common.scenarioType == 1)
                    {
                        // The selected code is stored both in Common and in StrategyOrder, so code
                        // that reads either one sees the same selection.
                        Common.scenarioSelect = type;
                        StrategyOrder.scenarioSelect = Common.scenarioSelect;
                        // The border is shown after the deselect broadcast above, so this item
                        // ends up marked as the current choice.
                        border.Visibility = Visibility.Visible;
                        // Both the parent and its Tag must be present. A container without a Tag
                        // gets no SelectScenarioContainer message.
                        if (this.parent != null)
                        {
                            if (this.parent.Tag != null)
                            {
                                Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, this.parent.Tag.ToString(), "OptionTrader_SelectScenarioContainer");
                            }
                        }
                    }

                    // No price is passed, so _price keeps its default of -1. For codes 1 to 12
                    // this selects the Common.price_H, price_L and price_S branches instead of an
                    // explicit strike.
                    SetStrategy(this.type);
                }
            }
            catch (Exception x)
            {
                // The stack trace is appended after a line break so the log shows where the click
                // failed.
                Func.SystemLogger(Define.LogStatus.ERROR, null, x.Message + "\r\n" + x.StackTrace);
            }
        }

        void ScenarioItem_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        void ScenarioItem_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Guards the Loaded handler. WPF raises Loaded again whenever the element is re-attached
        /// to the tree, and without this flag the style and image would be reapplied each time.
        /// </summary>
        bool isFirstLoaded = true;
        /// <summary>
        /// Reads the strategy code from Tag, applies one of two button styles, then loads
        /// Strategy{code}.png into the template's NormalImage element. When the theme setting is
        /// Dark, it tries the themed folder first and falls back to the default folder. A missing
        /// file logs a warning and leaves the image unchanged.
        /// </summary>
        void StrategyItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before any work, so an exception further down still stops a
                // later Loaded from retrying.
                if (isFirstLoaded == false)
                    return;
                isFirstLoaded = false;
                if (this.Tag != null)
                {
                    // From here on, type is non-empty whenever Tag's text is non-empty, which
                    // enables the click handler.
                    type = this.Tag.ToString();

                    Style style;
                    // The style depends only on whether the app property "Strategys" contains the
                    // text "2:101". When the property is missing, the default "" makes Contains
                    // false, so ScenarioStyle1 is used.
                    if (Func.GetAppCommonProperty("Strategys", "").ToString().Contains("2:101"))
                    {
                        style = Func.GetResource("ScenarioStyle2", null) as Style;
                        btn.FontSize = 15;
                    }
                    else
                    {
                        style = Func.GetResource("ScenarioStyle1", null) as Style;
                    }
                    // If the resource lookup returned something that is not a Style, the as-cast
                    // yields null and the button falls back to its default style.
                    btn.Style = style;

                    // The template must be applied before Template.FindName can find a named part.
                    // Without this call, FindName can return null on first load and no image would
                    // be set.
                    btn.ApplyTemplate();
                    // The image element is looked up by name in the template. A style without a
                    // "NormalImage" Image skips all image loading.
                    Image img = btn.Template.FindName("NormalImage", btn) as Image;
                    if (img != null)
                    {
                        // Any theme value other than "Dark" uses the default image folder
                        // directly.
                        if (Common.strAppExtendedResources != "Dark")
                        {
                            // Example: with code "5", the file is AppDictionariesAPath followed by
                            // "Images/Strategy5.png".
                            string filePath = Prop.AppDictionariesAPath + "Images/Strategy" + this.type + ".png";
                            if (File.Exists(filePath))
                            {
                                // The framework loader is tried first. When it returns null, the
                                // image is loaded later through Common.GetImageFromFile, queued on
                                // the dispatcher.
                                BitmapImage bitmapImage = Func.GetImageFromFile(this, filePath, ImageFormat.Png, true);
                                if (bitmapImage != null)
                                {
                                    img.Source = bitmapImage;
                                }
                                else
                                {
                                    // ContextIdle priority runs the load after pending layout and
                                    // input work. Its own try/catch is needed because an exception
                                    // inside the queued delegate would escape the outer try.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                img.Source = Common.GetImageFromFile(filePath, ImageFormat.Png);
                                            }
                                            catch (Exception x1)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, x1.Message + "\r\n" + x1.StackTrace);
                                            }
                                        })
                                    );
                                }
                            }
                            else
                            {
                                // A missing default image only logs a warning, and the template's
                                // own image stays in place.
                                Func.SystemLogger(Define.LogStatus.WARNING, this, "image file not found!! " + filePath);
                            }
                        }
                        else
                        {
                            // Dark theme branch, where strAppExtendedResources is "Dark".
                            string path = Prop.AppDictionariesAPath;
                            // Drops the last character of the base path, expected to be the
                            // trailing slash, and inserts the theme name. Example: a base path
                            // "Skin/" becomes "SkinDark/Images/Strategy5.png" for code "5".
                            string filePath = path.Substring(0, path.Length - 1) + Common.strAppExtendedResources + "/Images/Strategy" + this.type + ".png";
                            if (File.Exists(filePath))
                            {
                                BitmapImage bitmapImage = Func.GetImageFromFile(this, filePath, ImageFormat.Png, true);
                                if (bitmapImage != null)
                                {
                                    img.Source = bitmapImage;
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                img.Source = Common.GetImageFromFile(filePath, ImageFormat.Png);
                                            }
                                            catch (Exception x1)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, x1.Message + "\r\n" + x1.StackTrace);
                                            }
                                        })
                                    );
                                }
                            }
                            else
                            {
                                // The themed file is missing, so a warning is logged and the
                                // default folder is tried next with the same loading steps.
                                Func.SystemLogger(Define.LogStatus.WARNING, this, "image file not found!! " + filePath);

                                // Reuses filePath, so any deferred load queued below captures the
                                // fallback path.
                                filePath = Prop.AppDictionariesAPath + "Images/Strategy" + this.type + ".png";
                                if (File.Exists(filePath))
                                {
                                    BitmapImage bitmapImage = Func.GetImageFromFile(this, filePath, ImageFormat.Png, true);
                                    if (bitmapImage != null)
                                    {
                                        img.Source = bitmapImage;
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                            new Action(() =>
                                            {
                                                try
                                                {
                                                    img.Source = Common.GetImageFromFile(filePath, ImageFormat.Png);
                                                }
                                                catch (Exception x1)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, x1.Message + "\r\n" + x1.StackTrace);
                                                }
                                            })
                                        );
                                    }
                                }
                                else
                                {
                                    Func.SystemLogger(Define.LogStatus.WARNING, this, "image file not found!! " + filePath);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception x)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, x.Message + "\r\n" + x.StackTrace);
            }
        }

        /// <summary>
        /// Framework callback for the registered message groups. Group selects the action. For
        /// Select and ShowHighlight, MsgData is compared as text with this item's Tag, so only the
        /// matching item reacts. Deselect and HideHighlight act on every item regardless of
        /// MsgData. Exceptions are logged and swallowed.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Sent by a click on any item, including this one, so every selection border
                // collapses.
                if (Group.ToString() == "OptionTrader_DisableSelectScenario")
                {
                    border.Visibility = Visibility.Collapsed;
                }
                else if (Group.ToString() == "OptionTrader_SelectScenario")
                {
                    // Selects an item by code from outside a click. Unlike a click, this path does
                    // not call SetStrategy and does not change Common.scenarioSelect.
                    if (MsgData.ToString() == this.Tag.ToString())
                    {
                        border.Visibility = Visibility.Visible;

                        if (this.parent != null)
                        {
                            if (this.parent.Tag != null)
                            {
                                Func.SendMessage(this, Define.MessageType.WPF_MESSAGE, this.parent.Tag.ToString(), "OptionTrader_SelectScenarioContainer");
                            }
                        }
                    }
                }
                else if (Group.ToString() == "OptionTrader_ShowHighlight")
                {
                    // The highlight uses border2, separate from the selection border, so an item
                    // can be highlighted and selected independently.
                    if (MsgData.ToString() == this.Tag.ToString())
                    {
                        border2.Visibility = Visibility.Visible;
                    }
                }
                else if (Group.ToString() == "OptionTrader_HideHighlight")
                {
                    // Hides the highlight on every item at once, whatever MsgData holds.
                    border2.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception x)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, x.Message + "\r\n" + x.StackTrace);
            }
        }

        /// <summary>
        /// Builds the legs for a strategy code and sends them as OptionTrader_AddStrategy. It first
        /// writes text legs "side,kind,value", where side is b or s and kind is c for a call, p for
        /// a put or u for the underlying. It then resolves each leg into an OrderData from the
        /// shared option dictionaries and underlying data, and cross-links a two-leg result.
        /// Nothing is sent when the ATM strike is not in the strike list or no leg resolves. On an
        /// exception, OptionTrader_DeleteAllStrategy is sent instead.
        /// </summary>
        public static void SetStrategy(string type, decimal _price = -1)
        {
            try
            {
                // Traces every call at warning level, so the selected code appears in the log.
                Func.SystemLogger(Define.LogStatus.WARNING, null, " SetStrategy type=" + type);

                // These stay 0 unless _price is found in the strike list or a neighbouring strike
                // exists. They are only read in branches taken when _price is not negative.
                decimal price_OTM = 0;
                decimal price_ITM = 0;

                // Finds the neighbour pair for an explicit price. The higher strike becomes
                // price_OTM and the lower becomes price_ITM. Example: with list_price [100, 110,
                // 120], _price 110 has index 1, giving OTM 110 and ITM 100. _price 100 has index
                // 0, so the else branch gives OTM 110 and ITM 100.
                int i = Common.list_price.IndexOf(_price);
                // A price found at index 1 or above pairs with the strike below it.
                if (i - 1 >= 0)
                {
                    price_OTM = _price;
                    price_ITM = Common.list_price[i - 1];
                }
                else
                {
                    // Reached for the first strike, and also when the price is absent (index -1).
                    // In that case price_OTM becomes list_price[0] and price_ITM keeps _price
                    // itself.
                    if (i + 1 <= Common.list_price.Count - 1)
                    {
                        price_OTM = Common.list_price[i + 1];
                        price_ITM = _price;
                    }
                }

                // Every code from 101 onward picks strikes by offset from the ATM close strike.
                // When that strike is missing, the method returns before the switch for all codes,
                // including those with an explicit price.
                int index_ATM = Common.list_price.IndexOf(Common.atm_price_close);
                if (index_ATM < 0)
                    return;

                // Text legs built by the switch. An unmatched code leaves this empty, so nothing
                // is sent.
                List<string> lstOrderData = new List<string>();

                List<OrderData> lstDataObj;
                string[] arrStrat;

                // Codes 1 to 12 use either the shared H, L and S prices (when _price is negative)
                // or the explicit price and its neighbours. Codes 101 to 109 step along list_price
                // from the ATM index. Codes 201 to 210 add underlying legs or strikes next to ATM.
                switch (type)
                {
                    // Single-leg codes 1 to 4 use _price itself when one is given, not the OTM or
                    // ITM neighbours.
                    case "1":   //b,c
                        {
                            if (_price < 0)
                            {//H
                                lstOrderData.Add("b,c," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("b,c," + _price);
                            }
                            break;
                        }
                    case "2":   //b,p
                        {
                            if (_price < 0)
                            {//L
                                lstOrderData.Add("b,p," + Common.price_L);
                            }
                            else
                            {
                                lstOrderData.Add("b,p," + _price);
                            }
                            break;
                        }
                    case "3":   //s,c
                        {
                            if (_price < 0)
                            {//H
                                lstOrderData.Add("s,c," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("s,c," + _price);
                            }
                            break;
                        }
                    case "4":   //s,p
                        {
                            if (_price < 0)
                            {//L
                                lstOrderData.Add("s,p," + Common.price_L);
                            }
                            else
                            {
                                lstOrderData.Add("s,p," + _price);
                            }
                            break;
                        }
                    // Both legs use the same strike, whether that is price_S or the explicit
                    // price.
                    case "5":   //b,c   b,p
                        {
                            if (_price < 0)
                            {//S
                                lstOrderData.Add("b,c," + Common.price_S);
                                lstOrderData.Add("b,p," + Common.price_S);
                            }
                            else
                            {
                                lstOrderData.Add("b,c," + _price);
                                lstOrderData.Add("b,p," + _price);
                            }
                            break;
                        }
                    // With an explicit price, the call leg takes the higher neighbour and the put
                    // leg the lower. Example: list_price [100, 110, 120] and _price 110 give
                    // "s,c,110" and "s,p,100".
                    case "6":   //s,c   s,p
                        {
                            if (_price < 0)
                            {//H    L
                                lstOrderData.Add("s,c," + Common.price_H);
                                lstOrderData.Add("s,p," + Common.price_L);
                            }
                            else
                            {
                                lstOrderData.Add("s,c," + price_OTM);
                                lstOrderData.Add("s,p," + price_ITM);
                            }
                            break;
                        }
                    // Codes 7 to 10 place one leg at the lower strike and one at the higher. With
                    // an explicit price, those are price_ITM and price_OTM.
                    case "7":   //b,c   s,c
                        {
                            if (_price < 0)
                            {//L    H
                                lstOrderData.Add("b,c," + Common.price_L);
                                lstOrderData.Add("s,c," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("b,c," + price_ITM);
                                lstOrderData.Add("s,c," + price_OTM);
                            }
                            break;
                        }
                    case "8":   //s,p  b,p
                        {
                            if (_price < 0)
                            {//L    H
                                lstOrderData.Add("s,p," + Common.price_L);
                                lstOrderData.Add("b,p," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("s,p," + price_ITM);
                                lstOrderData.Add("b,p," + price_OTM);
                            }
                            break;
                        }
                    case "9":   //b,p  s,p
                        {
                            if (_price < 0)
                            {//L    H
                                lstOrderData.Add("b,p," + Common.price_L);
                                lstOrderData.Add("s,p," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("b,p," + price_ITM);
                                lstOrderData.Add("s,p," + price_OTM);
                            }
                            break;
                        }
                    case "10":   //s,c   b,c
                        {
                            if (_price < 0)
                            {//L    H
                                lstOrderData.Add("s,c," + Common.price_L);
                                lstOrderData.Add("b,c," + Common.price_H);
                            }
                            else
                            {
                                lstOrderData.Add("s,c," + price_ITM);
                                lstOrderData.Add("b,c," + price_OTM);
                            }
                            break;
                        }
                    // Same legs as code 5, but here the call goes on the higher price and the put
                    // on the lower, not on one shared strike.
                    case "11":   //b,c   b,p
                        {
                            if (_price < 0)
                            {//H     L
                                lstOrderData.Add("b,c," + Common.price_H);
                                lstOrderData.Add("b,p," + Common.price_L);
                            }
                            else
                            {
                                lstOrderData.Add("b,c," + price_OTM);
                                lstOrderData.Add("b,p," + price_ITM);
                            }
                            break;
                        }
                    case "12":   //s,c   s,p
                        {
                            if (_price < 0)
                            {//S   S
                                lstOrderData.Add("s,c," + Common.price_S);
                                lstOrderData.Add("s,p," + Common.price_S);
                            }
                            else
                            {
                                lstOrderData.Add("s,c," + _price);
                                lstOrderData.Add("s,p," + _price);
                            }
                            break;
                        }
                    // Steps up from ATM by 3 strikes when left_day_option is at least 20,
                    // otherwise by 2. The result is clamped to the last strike. Example: with 10
                    // strikes and ATM at index 5, 25 days gives index 8, since 8 < 9. With ATM at
                    // index 7, index 10 fails the test and list_price[9] is used.
                    case "101":   //b,c
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM + 3 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[index_ATM + 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                            }
                            else
                            {
                                if (index_ATM + 2 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[index_ATM + 2]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                            }
                            break;
                        }
                    // When enough days remain, one strike above ATM. Otherwise, or when ATM+1 is
                    // not below the last index, ATM itself is used, not the last strike.
                    case "102":   //b,c
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM + 1 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[index_ATM + 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,c," + Common.list_price[index_ATM]);
                                }
                            }
                            else
                            {
                                lstOrderData.Add("b,c," + Common.list_price[index_ATM]);
                            }
                            break;
                        }
                    // Steps down 3 strikes with at least 20 days left, otherwise 1. It is clamped
                    // to index 0, the lowest strike.
                    case "103":   //s,p
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM - 3 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            else
                            {
                                if (index_ATM - 1 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            break;
                        }
                    // Both legs at the ATM strike. No days-left or bounds check is needed, because
                    // index_ATM was already found in the list.
                    case "104":   //b,c   b,p
                        {
                            lstOrderData.Add("b,c," + Common.list_price[index_ATM]);
                            lstOrderData.Add("b,p," + Common.list_price[index_ATM]);
                            break;
                        }
                    // A sell call above and a sell put below ATM, 4 strikes away with at least 20
                    // days left, otherwise 3. Each side is clamped on its own, to the last strike
                    // or to index 0. Example: 10 strikes, ATM at index 5, 30 days: the call at
                    // index 9 fails 9 < 9 and uses list_price[9]; the put uses index 1.
                    case "105":   //s,c   s,p
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM + 4 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 4]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                                if (index_ATM - 4 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 4]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            else
                            {
                                if (index_ATM + 3 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                                if (index_ATM - 3 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            break;
                        }
                    // Same pattern as code 105 with narrower offsets: 2 strikes with at least 20
                    // days left, otherwise 1, clamped on each side.
                    case "106":   //s,c   s,p
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM + 2 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 2]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                                if (index_ATM - 2 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 2]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            else
                            {
                                if (index_ATM + 1 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                                if (index_ATM - 1 >= 0)
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[index_ATM - 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,p," + Common.list_price[0]);
                                }
                            }
                            break;
                        }
                    // Buy put 3 strikes below ATM with at least 20 days left, otherwise 2, clamped
                    // to index 0.
                    case "107":   //b,p
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM - 3 >= 0)
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[index_ATM - 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[0]);
                                }
                            }
                            else
                            {
                                if (index_ATM - 2 >= 0)
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[index_ATM - 2]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[0]);
                                }
                            }
                            break;
                        }
                    // Buy put 1 strike below ATM with at least 20 days left, otherwise at ATM
                    // itself.
                    case "108":   //b,p
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM - 1 >= 0)
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[index_ATM - 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("b,p," + Common.list_price[0]);
                                }
                            }
                            else
                            {
                                lstOrderData.Add("b,p," + Common.list_price[index_ATM]);
                            }
                            break;
                        }
                    // Sell call 3 strikes above ATM with at least 20 days left, otherwise 1,
                    // clamped to the last strike.
                    case "109":   //s,c
                        {
                            if (Common.left_day_option >= 20)
                            {
                                if (index_ATM + 3 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 3]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                            }
                            else
                            {
                                if (index_ATM + 1 < Common.list_price.Count() - 1)
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[index_ATM + 1]);
                                }
                                else
                                {
                                    lstOrderData.Add("s,c," + Common.list_price[Common.list_price.Count() - 1]);
                                }
                            }
                            break;
                        }

                    // Underlying legs carry a quantity in the third field instead of a strike.
                    // Codes 201 and 202 use a fixed 10000.
                    case "201":
                        {
                            lstOrderData.Add("b,u,10000");

                            break;
                        }
                    case "202":
                        {
                            lstOrderData.Add("s,u,10000");

                            break;
                        }
                    // The underlying quantity is taken from the PointValue of the put one strike
                    // below ATM, or at index 0. The put's symbol is found through
                    // dict_optionDatas_put.
                    case "203":
                        {
                            // The same clamped strike is used again for the put leg below, so the
                            // quantity and the put refer to one contract.
                            decimal target_price = Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0];
                            OptionData target_od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(target_price))
                            {
                                target_od = Common.dict_optionDatas_put[target_price];
                            }
                            // PointValue arrives as text from the instrument info and is parsed as
                            // a decimal below.
                            String tci = Util.GetInstrumentInfo(target_od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARNING, null, " 203 Symbol=" + target_od.Symbol + " PointValue=" + tci);
                            Decimal tpt = 0m;
                            // If parsing fails, tpt is 0. That gives u = 0, and the loop below
                            // then raises a quantity of 0 or less to 1.
                            Decimal.TryParse(tci, out tpt);
                            // Rounds up to the next multiple of 100. Example: 250 gives 250 % 100
                            // = 50, so (Int64)(2.5) + 1 = 3, and the result is 300. A value of 300
                            // is kept as it is.
                            if ((tpt % 100) != 0m)
                            {
                                tpt = ((Int64)(tpt / 100) + 1) * 100;
                            }
                            int u = (int)tpt;

                            // The underlying leg is added before the option leg, so it is element
                            // 0 when the two legs are cross-linked.
                            lstOrderData.Add("b,u," + u);
                            lstOrderData.Add("b,p," + Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0]);//ATM put

                            break;
                        }
                    // Single buy call one strike above ATM, with no upper bound check.
                    case "204":
                        {
                            lstOrderData.Add("b,c," + Common.list_price[index_ATM + 1]);   //OTM call

                            break;
                        }
                    case "205":
                        {
                            // The quantity is taken from the put at the strike above ATM, through
                            // dict_optionDatas_put, while the option leg below is a call at that
                            // same strike.
                            decimal target_price = Common.list_price[index_ATM + 1];
                            OptionData target_od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(target_price))
                            {
                                target_od = Common.dict_optionDatas_put[target_price];
                            }
                            String tci = Util.GetInstrumentInfo(target_od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARNING, null, " 205 Symbol=" + target_od.Symbol + " PointValue=" + tci);
                            Decimal tpt = 0m;
                            Decimal.TryParse(tci, out tpt);
                            if ((tpt % 100) != 0m)
                            {
                                tpt = ((Int64)(tpt / 100) + 1) * 100;
                            }
                            int u = (int)tpt;

                            lstOrderData.Add("b,u," + u);
                            lstOrderData.Add("s,c," + Common.list_price[index_ATM + 1]);   //OTM call

                            break;
                        }
                    // Codes 206 and 207 use one put leg at the strike below ATM, with the index
                    // clamped to 0.
                    case "206":
                        {
                            lstOrderData.Add("s,p," + Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0]);   //OTM put

                            break;
                        }
                    case "207":
                        {
                            lstOrderData.Add("b,p," + Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0]);   //OTM put

                            break;
                        }
                    // Same quantity steps as code 205, from the put one strike above ATM. Here the
                    // underlying is sold and the call is bought.
                    case "208":
                        {
                            decimal target_price = Common.list_price[index_ATM + 1];
                            OptionData target_od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(target_price))
                            {
                                target_od = Common.dict_optionDatas_put[target_price];
                            }
                            String tci = Util.GetInstrumentInfo(target_od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARNING, null, " 208 Symbol=" + target_od.Symbol + " PointValue=" + tci);
                            Decimal tpt = 0m;
                            Decimal.TryParse(tci, out tpt);
                            if ((tpt % 100) != 0m)
                            {
                                tpt = ((Int64)(tpt / 100) + 1) * 100;
                            }
                            int u = (int)tpt;

                            lstOrderData.Add("s,u," + u);
                            lstOrderData.Add("b,c," + Common.list_price[index_ATM + 1]);   //OTM call

                            break;
                        }
                    case "209":
                        {
                            lstOrderData.Add("s,c," + Common.list_price[index_ATM + 1]);   //OTM call

                            break;
                        }
                    // Same quantity steps as code 203, from the put one strike below ATM. Here
                    // both the underlying and the put are sold.
                    case "210":
                        {
                            decimal target_price = Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0];
                            OptionData target_od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(target_price))
                            {
                                target_od = Common.dict_optionDatas_put[target_price];
                            }
                            String tci = Util.GetInstrumentInfo(target_od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARNING, null, " 210 Symbol=" + target_od.Symbol + " PointValue=" + tci);
                            Decimal tpt = 0m;
                            Decimal.TryParse(tci, out tpt);
                            if ((tpt % 100) != 0m)
                            {
                                tpt = ((Int64)(tpt / 100) + 1) * 100;
                            }
                            int u = (int)tpt;

                            lstOrderData.Add("s,u," + u);
                            lstOrderData.Add("s,p," + Common.list_price[index_ATM - 1 >= 0 ? index_ATM - 1 : 0]);   //ATM put

                            break;
                        }
                }

                // The switch leaves at most two text legs, so at most two OrderData objects are
                // produced.
                lstDataObj = new List<OrderData>();
                // Codes whose legs on a CZCE symbol switch on spread ordering further down.
                arrStrat = new string[] { "5", "11", "12", "6", "104", "105", "106" };

                // Reset on every call, so the flag reflects only the most recent strategy.
                Common.enable_spread_order = false;

                // Each text leg becomes one OrderData. Option legs whose strike is not in the
                // matching dictionary are skipped without a message, so the sent list can be
                // shorter than the text list.
                foreach (string aOrderData in lstOrderData)
                {
                    // Field 0 is the side and field 1 the kind. Field 2 is a quantity for "u" and
                    // a strike for "c" and "p".
                    string[] arraData = aOrderData.Split(',');
                    string orderType = arraData[0];
                    string callPut = arraData[1];

                    // Underlying leg, built from the target instrument data in Common instead of
                    // an option entry.
                    if (callPut == "u")
                    {
                        int qty = 1;
                        if (arraData.Length > 2)
                        {
                            // TryParse sets qty to 0 when field 2 is not a number, and the check
                            // below then turns that into 1.
                            Int32.TryParse(arraData[2], out qty);
                        }
                        // Example: code 203 with an unparseable PointValue produces "b,u,0". The
                        // quantity becomes 1 here, not 0.
                        if (qty <= 0)
                        {
                            qty = 1;
                        }
                        // Only "b" (case-insensitive) means side 1. Any other side text is treated
                        // as 2.
                        int m_side = (orderType.ToLower() == "b") ? 1 : 2;
                        // Option-only fields such as strike and expiry are left empty or 0, and
                        // the Greeks are shown as the "－" placeholder. Price and volume fields
                        // come from the underlying quotes in Common.target.
                        OrderData od = new OrderData(
                                Common.target_symbol_underlying,
                                Util.GetProductShowName(Common.target_symbol_underlying),
                                Common.target.SecurityName_Underlying,
                                m_side,
                                Common.target_price_underlying.ToString(),
                                "",
                                0,
                                "",
                                "",
                                "",
                                Common.target.IV_Underlying,
                                Common.target.BIV_Underlying, Common.target.SIV_Underlying,
                                "－", "－", "－", "－",
                                Common.target.BestBuyPrice_Underlying,
                                Common.target.BestSellPrice_Underlying,
                                Common.target_price_underlying.ToString(),
                                Common.target.BuyVolume_Underlying,
                                Common.target.SellVolume_Underlying,
                                0,
                                Common.target.ReferencePrice_Underlying,
                                true,
                                type,
                                Common.target.HV20_Underlying,
                                Common.target.PIV_Underlying,
                                0);
                        // The order points to itself as its data object.
                        od.dataobj = od;
                        // Both Qty and QtyIncrement take the parsed amount, so the quantity step
                        // equals the initial quantity.
                        od.Qty = qty;
                        od.QtyIncrement = qty;
                        // Called before the trade-preference mapping below, which then overrides
                        // OrderType2 for the four known setting values.
                        od.ChangeOrderTypeByOrderType2();
                        od.TimeInForce = 1;
                        // Maps the per-symbol PRICE preference onto OrderType2: "1" gives 2, "2"
                        // gives 1, "3" gives 3 and "0" gives 4. Any other value keeps whatever
                        // OrderType2 already held.
                        String settingBS = Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                        switch (settingBS)
                        {
                            case "1":
                                od.OrderType2 = 2;
                                break;
                            case "2":
                                od.OrderType2 = 1;
                                break;
                            case "3":
                                od.OrderType2 = 3;
                                break;
                            case "0":
                                od.OrderType2 = 4;
                                break;
                        }
                        lstDataObj.Add(od);
                    }
                    else
                    {
                        // Decimal.Parse throws on text it cannot read. The outer catch then logs
                        // the error and sends OptionTrader_DeleteAllStrategy instead of any legs.
                        decimal strikePrice = Decimal.Parse(arraData[2]);
                        OptionData od2 = null;
                        // The kind letter selects the call or put dictionary, case-insensitively.
                        // Any other letter leaves od2 null, and the leg is dropped.
                        if (callPut.ToLower() == "c")
                        {//call
                            if (Common.dict_optionDatas_call.ContainsKey(strikePrice))
                            {
                                od2 = Common.dict_optionDatas_call[strikePrice];
                            }
                        }
                        else
                        {//put
                            if (callPut.ToLower() == "p")
                            {
                                if (Common.dict_optionDatas_put.ContainsKey(strikePrice))
                                {
                                    od2 = Common.dict_optionDatas_put[strikePrice];
                                }
                            }
                        }
                        // Every option leg in the text list either resolves here or is silently
                        // left out.
                        if (od2 != null)
                        {
                            int m_side = (orderType.ToLower() == "b") ? 1 : 2;
                            string Delta2 = "";
                            string Gamma2 = "";
                            // Under the GALAXY system name, Delta and Gamma pass through as text.
                            // Otherwise they are parsed and divided by target_point_value /
                            // point_value.
                            if (Common.TCSystemName == "GALAXY")
                            {
                                Delta2 = od2.Delta;
                                Gamma2 = od2.Gamma;
                            }
                            else
                            {
                                double d1 = 0;
                                double d0 = 0;
                                double.TryParse(od2.Delta, out d1);
                                // The positive point_value check keeps the division ratio from
                                // dividing by zero. When it is zero or negative, the parsed value
                                // passes through unscaled.
                                if (Common.point_value > 0)
                                {
                                    // Example: Delta "0.5", target_point_value 50 and point_value
                                    // 10 give a ratio of 5, so the delta becomes 0.1. A Delta that
                                    // fails to parse becomes 0 and is shown as "0".
                                    d1 = d1 / (double)(Common.target_point_value / Common.point_value);
                                }
                                double.TryParse(od2.Gamma, out d0);
                                if (Common.point_value > 0)
                                {
                                    d0 = d0 / (double)(Common.target_point_value / Common.point_value);
                                }

                                Delta2 = d1.ToString();
                                Gamma2 = d0.ToString();
                            }

                            string strike_price_display = "";
                            // Looks up the display text for the strike. When no entry exists, the
                            // name passed to the OrderData comes from whatever TryGetValue leaves
                            // in the out value.
                            Common.strike_strikePrice_map.TryGetValue(od2.StrikePrice, out strike_price_display);
                            string PRIADJ_string = "";
                            // The fourth dot-separated part of the symbol is tested against each
                            // suffix in Common.SetPRIADJ. A symbol with fewer than four parts
                            // throws and lands in the outer catch.
                            string[] symbol_parts = od2.Symbol.Split('.');
                            // The first matching suffix wins. With no match, PRIADJ_string stays
                            // empty and is still passed to the show-name lookup.
                            foreach (String it in Common.SetPRIADJ)
                            {
                                if (symbol_parts[3].EndsWith(it))
                                {
                                    PRIADJ_string = it;
                                    break;
                                }
                            }
                            // Builds the option leg from the dictionary entry. The converted Delta
                            // and Gamma go in the Greek slots, and the strategy code is passed so
                            // each leg carries the code that created it.
                            OrderData od = new OrderData(
                                    od2.Symbol,
                                    Util.GetProductShowNameWithSetPRIADJ(od2.Symbol, PRIADJ_string),
                                    od2.SecurityName,
                                    m_side,
                                    od2.TradingPrice,
                                    "",
                                    od2.StrikePrice,
                                    strike_price_display,
                                    od2.CallPut,
                                    od2.EndDate,
                                    od2.IV,
                                    od2.BIV, od2.SIV,
                                    Delta2, Gamma2, od2.Theta, od2.Vega,
                                    od2.Bid,
                                    od2.Ask,
                                    od2.TradingPrice,
                                    od2.BidVolume,
                                    od2.AskVolume,
                                    0,
                                    od2.ReferencePrice,
                                    true,
                                    type,
                                    od2.HV20,
                                    od2.PreIV,
                                    0);
                            // Same ordering as the underlying leg: the order points to itself, and
                            // ChangeOrderTypeByOrderType2 runs before the preference mapping
                            // further down.
                            od.dataobj = od;
                            od.ChangeOrderTypeByOrderType2();
                            od.TimeInForce = 1;

                            // Only code 205 on a symbol starting with "TC.O.SSE." gets
                            // PositionIndex 3. The underlying leg and every other code keep the
                            // constructor's value.
                            if (type == "205" && od2.Symbol.StartsWith("TC.O.SSE."))
                            {
                                od.PositionIndex = 3;
                            }

                            lstDataObj.Add(od);

                            // A CZCE option leg under one of the codes in arrStrat enables spread
                            // ordering for this strategy. One matching leg is enough.
                            if (od2.Symbol.StartsWith("TC.O.CZCE") && arrStrat.Contains(type))
                            {
                                Common.enable_spread_order = true;
                            }

                            // Same PRICE-to-OrderType2 mapping as the underlying leg. The
                            // preference is looked up by the option's own symbol.
                            String settingBS = Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                            switch (settingBS)
                            {
                                case "1":
                                    od.OrderType2 = 2;
                                    break;
                                case "2":
                                    od.OrderType2 = 1;
                                    break;
                                case "3":
                                    od.OrderType2 = 3;
                                    break;
                                case "0":
                                    od.OrderType2 = 4;
                                    break;
                            }
                        }
                    }

                }
                // Two-leg strategies are cross-linked: each leg's dataobj2 holds a one-item list
                // containing the other leg. A single leg stays unlinked, so receivers can find a
                // partner only through dataobj2.
                if (lstDataObj.Count == 2)
                {
                    List<OrderData> lst1 = new List<OrderData>();
                    lst1.Add(lstDataObj[1]);
                    List<OrderData> lst2 = new List<OrderData>();
                    lst2.Add(lstDataObj[0]);

                    lstDataObj[0].dataobj2 = lst1;
                    lstDataObj[1].dataobj2 = lst2;
                }
                // With no resolved legs, nothing is sent and the current strategy display is left
                // as it was.
                if (lstDataObj.Count > 0)
                {
                    Func.SendMessage(null, Define.MessageType.WPF_MESSAGE, lstDataObj, "OptionTrader_AddStrategy");
                }
            }
            catch (Exception x)
            {
                // The message and stack trace are logged before the clear-all message is sent.
                Func.SystemLogger(Define.LogStatus.ERROR, null, x.Message + "\r\n" + x.StackTrace);
                // Any failure while building legs clears all strategies, so a partly built set
                // never stays on screen.
                Func.SendMessage(null, Define.MessageType.WPF_MESSAGE, null, "OptionTrader_DeleteAllStrategy");
            }
        }
    }
}
