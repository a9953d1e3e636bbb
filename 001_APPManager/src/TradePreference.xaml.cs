/*
 * Lets the user set, for each product type, five trade-automation preferences and stores them in
 * TradePreference.ini. These are PL_PRICE_TYPE, STRATEGY_PRICE, PRICE, ORDER_QTY and CHANGE_QTY.
 * Two dictionaries hold parsed INI sections keyed by product type: ReadINI refills
 * dict_product_setting from TradePreference.ini on every call, and ReadDefaultINI fills
 * dict_product_setting_default from TradePreference_default.ini once. Picking a list item sets
 * select_product_type and the quantity steps, then fills the controls from the saved section
 * through LoadSetting, or from the default section through LoadDefaultSetting when nothing is
 * saved yet. Changing a control calls SaveSetting, which writes all five values through
 * ConfirmChange and rereads the INI; PL_PRICE_TYPE is also pushed to MainContent.TradeAdvAPI as
 * MiddlePrice.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// TradePreference.xaml 的互動邏輯
    ///</summary>
    public partial class TradePreference : UserControl
    {
       
        /// <summary>
        /// 交易自動化設定值
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_product_setting = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 交易自動化預設值
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_product_setting_default = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 被選取的商品類型。futrue stock option
        /// </summary>
        string select_product_type = "";

        /// <summary>
        /// Cleared by the first Loaded event. WPF can raise Loaded again each time the control
        /// re-enters a visual tree, and later raises must not reread the INI or reset the product
        /// selection.
        /// </summary>
        private bool fistLoaded = true;

        /// <summary>
        /// Cleared at the end of any ReadDefaultINI call that neither returns early on a null
        /// section list nor throws, including when the default file is absent. From then on
        /// ReadDefaultINI reads nothing, so defaults are loaded at most once per instance.
        /// </summary>
        private bool firstReadDefaultINI = true;

        /// <summary>
        /// True until ReadINI first gets through its whole try block under the same rules as
        /// firstReadDefaultINI. Only during that pass does ReadINI push each saved PL_PRICE_TYPE to
        /// the trade API as MiddlePrice.
        /// </summary>
        private bool firstReadINI = true;
        ///
        /// 建構式。
        /// 
        public TradePreference()
        {
            // Must come first, because every later step in the constructor touches controls that
            // InitializeComponent creates.
            this.InitializeComponent();
            // No INI file is read in the constructor. The saved file is first read when Loaded
            // fires (through Reload) or when RestoreTradeCustom runs, whichever comes first.
            this.Loaded += TradePreference_Loaded;

            // The strategy order price label and combo start visible only for system names
            // beginning with "Algo". listBox_productType_SelectionChanged can hide them again for
            // BOND and the two exchange option types.
            if (MainContent.TCSystemName.StartsWith("Algo"))
            {
                this.text_strategyOrderPrice.Visibility = Visibility.Visible;
                this.comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
            }
            else
            {
                this.text_strategyOrderPrice.Visibility = Visibility.Hidden;
                this.comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
            }

            // Attached before SelectedIndex is set below, so that the initial selection already
            // runs the handler and sets select_product_type.
            this.listBox_productType.SelectionChanged += listBox_productType_SelectionChanged;



            // All five control handlers end in SaveSetting. They stay attached except while a
            // loader detaches them to fill the controls, which keeps programmatic filling from
            // being saved.
            this.comboBox_plPriceType.SelectionChanged += comboBox_plPriceType_SelectionChanged;
            this.comboBox_strategyOrderPrice.SelectionChanged += comboBox_strategyOrderPrice_SelectionChanged;
            this.comboBox_price.SelectionChanged += comboBox_price_SelectionChanged;
            this.intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
            this.intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;





            // If this changes the selection, the list handler runs synchronously here. Both
            // dictionaries are still empty, so it only sets the quantity minimums and steps. The
            // LoadDefaultSetting it queues finds no default section and leaves the control values
            // as the XAML set them.
            this.listBox_productType.SelectedIndex = 0;
            //設置背景
            try
            {
                // Restyles the right-hand border only when MainWindowPostfix is "4" and the theme
                // resource is not "Dark". Any exception from the styling is swallowed, so
                // construction continues with the XAML appearance.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    this.border_right.Background = Brushes.White;
                    this.border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    this.border_right.CornerRadius = new CornerRadius(3);
                }
            }
            catch (Exception)
            {

            }

            //JALRELOR或台灣版不顯示股票類商品。

            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
            {
                //股票
                this.listBox_productType.Items.Remove(this.listBoxItem_stock);

                //債券
                this.listBox_productType.Items.Remove(this.listBoxItem_bond);

                //滬市期權
                this.listBox_productType.Items.Remove(this.listBoxItem_sse204);

                //深市期權
                this.listBox_productType.Items.Remove(this.listBoxItem_szse131);
            }
        }

        ///
        /// 設定交易自動化預設參數值
        /// 
        public void SetDefaultTradeCustom()
        {
            // LoadSetting applies a saved section at once with the change handlers detached, so
            // these passes write nothing back to the INI. A type with no saved section gets a
            // queued default load instead. If an exception interrupts a pass, the later types and
            // the final reselect are skipped and the catch only logs it.
            try
            {
                // Each product type is loaded in turn by pointing select_product_type at it first,
                // because LoadSetting and LoadDefaultSetting read that field rather than take a
                // parameter. LoadDefaultSetting queues its work on the dispatcher, and a queued
                // delegate whose type is no longer selected when it runs does nothing.
                select_product_type = "FUTURE";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    // For a type already in dict_product_setting, the saved values win even when
                    // TradePreference_default.ini holds different ones for it.
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }
                select_product_type = "OPTION";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "STOCK";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "BOND";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                // These two section names are the same strings that
                // listBox_productType_SelectionChanged matches to set the 1000 and 10 quantity
                // steps.
                select_product_type = "TC.S.SSE.204";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "TC.S.SZSE.131";
                //判斷之前是否有存擋過
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                // Setting -1 first makes the following 0 a real change, because WPF raises
                // SelectionChanged only when the index changes. The handler skips the -1 pass
                // because no item is selected. Setting 0 then sets select_product_type to the
                // first item's tag and reloads its values, and any default loads still queued for
                // other types find the newer type and do nothing.
                this.listBox_productType.SelectedIndex = -1;
                this.listBox_productType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Errors are written to the system log with message and stack trace and are not
                // rethrown. Callers therefore continue as if the call had completed.
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 解構子
        /// </summary>
        ~TradePreference()
        {

        }

        /// <summary>
        /// Rebuilds both dictionaries from disk and reapplies them to the controls through
        /// SetDefaultTradeCustom. Then, only on non-"Algo" systems with an existing
        /// TradePreference.ini, it hands ConfirmChange a null STRATEGY_PRICE.
        /// </summary>
        public void RestoreTradeCustom()
        {
            try
            {
                // This reads the default file only if no earlier call has cleared
                // firstReadDefaultINI. Otherwise the defaults already in memory are kept.
                this.ReadDefaultINI();
                // Runs before SetDefaultTradeCustom so that its ContainsKey checks see every
                // section now present in TradePreference.ini. If this is the first completed read,
                // the saved PL_PRICE_TYPE values are also synced to the trade API here.
                this.ReadINI();

                SetDefaultTradeCustom();

                if (System.IO.File.Exists(Prop.AppRootPath + "TradePreference.ini"))
                {
                    // At this point select_product_type is the first list item's tag, set by
                    // SetDefaultTradeCustom's closing reselect. Common.WriteString therefore
                    // receives null for STRATEGY_PRICE in that section. The PL_PRICE_TYPE branch
                    // of ConfirmChange does not run for this key.
                    if (!MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        ConfirmChange("STRATEGY_PRICE", null);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///
        /// 載入事件。
        /// 
        ///事件傳遞物件。
        ///傳遞的事件參數。
        private void TradePreference_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first Loaded event does any work; later ones fall through and change
                // nothing.
                if (fistLoaded)
                {
                    fistLoaded = false;
                    // Reload reads only TradePreference.ini. The default dictionary stays empty
                    // unless ReadDefaultINI already ran through RestoreTradeCustom or
                    // ConfirmChange, so an unsaved type then gets no values from the default file.
                    Reload();
                    // The -1 then 0 pair forces SelectionChanged even when item 0 is already
                    // selected. The controls are then refilled from the dictionary that Reload has
                    // just rebuilt.
                    this.listBox_productType.SelectedIndex = -1;
                    this.listBox_productType.SelectedIndex = 0;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///
        /// 開啟商品選擇視窗事件。
        /// 
        /// 控制項的點選事件。
        /// 傳遞的事件參數。

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                APPManager.SystemManager.RiskSettingProductSelectWindow r = null;
                // Reuses the dialog held in RiskSettingProductSelectWindow.self when that is set,
                // and otherwise constructs a new one with argument 1. Both paths are configured
                // the same way below before being shown.
                if (APPManager.SystemManager.RiskSettingProductSelectWindow.self == null)
                {
                    r = new APPManager.SystemManager.RiskSettingProductSelectWindow(1);
                }
                else
                {
                    r = APPManager.SystemManager.RiskSettingProductSelectWindow.self;
                }

                
                r.m_type = 2;//預設顯示可交易的商品

                // Window.GetWindow returns the window that hosts this control. That window becomes
                // the dialog's Owner and is also stored in parent_win. ShowDialog blocks this
                // handler until the dialog closes.
                Window win = Window.GetWindow(this);
                r.parent_win = win;
                r.Owner = win;
                r.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///
        /// 重新讀取設定值。
        /// 

        public void Reload()
        {
            try
            {
                // Rebuilds dict_product_setting only and does not touch the controls. A caller
                // must reselect a product to show the new values, as TradePreference_Loaded does
                // right after calling this.
                this.ReadINI();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        ///
        /// 儲存目前設定值。
        /// 
        private void SaveSetting()
        {
            try
            {
                // All five controls are written for the current select_product_type even when only
                // one changed, and each ConfirmChange call rereads the whole INI. Combo values are
                // stored as their SelectedIndex, so a cleared combo stores "-1". The loaders later
                // map that to their fallback, for example PRICE "-1" loads as index 0.
                ConfirmChange("PL_PRICE_TYPE", comboBox_plPriceType.SelectedIndex.ToString());
                // Written even when this combo is hidden, whether on non-"Algo" systems or for
                // BOND and the exchange option types. The loaders read STRATEGY_PRICE back only on
                // "Algo" systems.
                ConfirmChange("STRATEGY_PRICE", comboBox_strategyOrderPrice.SelectedIndex.ToString());
                ConfirmChange("PRICE", comboBox_price.SelectedIndex.ToString());
                
                // Value is a nullable int here. On an empty box, reading .Value throws and the
                // catch logs the error, so a key written after it in this method (CHANGE_QTY after
                // ORDER_QTY) is not saved.
                ConfirmChange("ORDER_QTY", intUpDown_orderQty.Value.Value.ToString());
                ConfirmChange("CHANGE_QTY", intUpDown_changeQty.Value.Value.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///
        /// 寫入單一設定值。
        /// 
        /// 設定鍵值。
        /// 設定值。
        private void ConfirmChange(string key, String value)
        {
            try
            {
                // The INI section written is select_product_type, so the caller must set that
                // field before calling. After the write, both INI readers run so that
                // dict_product_setting matches the file.
                String iniPath = Prop.AppRootPath + "TradePreference.ini";

                if (key == "PL_PRICE_TYPE")
                {
                    // The type's current trade-custom JSON is fetched for scope "ALL" so that only
                    // MiddlePrice changes and any other properties are written back as they were.
                    string str_data = MainContent.TradeAdvAPI.GetTradeCustom("ALL", this.select_product_type, "");
                    JObject j_data = null;
                    // Any parse failure leaves j_data null, including a null string or JSON that
                    // is not an object. An empty object replaces it below, so the write-back then
                    // carries MiddlePrice alone.
                    try
                    {
                        j_data = JObject.Parse(str_data);
                    }
                    catch (Exception)
                    {

                    }

                    if (null == j_data)
                    {
                        j_data = new JObject();
                    }

                    // When MiddlePrice already equals the new value, this returns before both the
                    // API call and the INI write, so the PL_PRICE_TYPE key in the file is not
                    // rewritten. For example, API "1" and value "1" writes nothing. If the key was
                    // never written, LoadSetting uses its fallback: 1 for OPTION, 0 otherwise.
                    if (null != (j_data["MiddlePrice"]) && ((j_data["MiddlePrice"]).ToString() == value))
                    {
                        return;
                    }
                    j_data["MiddlePrice"] = value;
                    // Formatting.None sends the JSON as one compact line, for example
                    // {"MiddlePrice":"1"} when the API returned nothing parseable.
                    MainContent.TradeAdvAPI.SetTradeCustom("ALL", this.select_product_type, j_data.ToString(Formatting.None));

                    Func.SystemLogger(Define.LogStatus.TRADE_LOG, System.Windows.Application.Current, "[ReadINI] SetTradeCustom ALL " + this.select_product_type + " MiddlePrice=" + value);
                }
                // Writes the key into the section named by select_product_type, using UTF-8.
                Common.WriteString(this.select_product_type, key, value, iniPath, "utf-8");

                // ReadDefaultINI does nothing after its first completed run. ReadINI then rebuilds
                // this type's entry in dict_product_setting, so from now on selecting the type
                // uses LoadSetting instead of LoadDefaultSetting.
                ReadDefaultINI();
                this.ReadINI();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the five controls from dict_product_setting_default for the selected type. It uses
        /// the same value mapping and fallbacks as LoadSetting, except that the two exchange option
        /// types are matched with StartsWith rather than exact equality.
        /// </summary>
        private void LoadDefaultSetting()
        {
            // The body runs later through the dispatcher, at Normal priority. If
            // select_product_type has changed to another type by then, the body does nothing.
            string queued_product_type = select_product_type;
            // BeginInvoke returns at once, so a caller such as SetDefaultTradeCustom or the list
            // handler carries on before any control changes. The delegate runs once control
            // returns to the dispatcher loop.
            this.Dispatcher.BeginInvoke(
                          System.Windows.Threading.DispatcherPriority.Normal,
                          (System.Threading.ThreadStart)delegate ()
                          {
                              try
                              {
                                  if (queued_product_type != this.select_product_type)
                                  {
                                      return;
                                  }
                                  // Detached so that setting controls does not reach SaveSetting.
                                  // Otherwise loading defaults would write them into
                                  // TradePreference.ini and, through ReadINI, make the type count
                                  // as saved.
                                  this.comboBox_plPriceType.SelectionChanged -= comboBox_plPriceType_SelectionChanged;
                                  this.comboBox_strategyOrderPrice.SelectionChanged -= comboBox_strategyOrderPrice_SelectionChanged;
                                  this.comboBox_price.SelectionChanged -= comboBox_price_SelectionChanged;

                                  this.intUpDown_orderQty.ValueChanged -= intUpDown_orderQty_ValueChanged;
                                  this.intUpDown_changeQty.ValueChanged -= intUpDown_changeQty_ValueChanged;
                                  // With no default section for the type, no control value
                                  // changes, and the controls keep whatever the previously shown
                                  // type left in them.
                                  if (this.dict_product_setting_default.ContainsKey(select_product_type))
                                  {
                                      Dictionary<string, string> product_setting = this.dict_product_setting_default[select_product_type];
                                      string value = "";
                                      // Only "0" and "1" are taken as given. A missing key or any
                                      // other text gives 1 for OPTION and 0 for every other type,
                                      // so "-1" for FUTURE selects index 0.
                                      if (product_setting.TryGetValue("PL_PRICE_TYPE", out value))
                                      {
                                          if (value == "0")
                                          {
                                              this.comboBox_plPriceType.SelectedIndex = 0;
                                          }
                                          else if (value == "1")
                                          {
                                              this.comboBox_plPriceType.SelectedIndex = 1;
                                          }
                                          else
                                          {
                                              if (this.select_product_type == "OPTION")
                                              {
                                                  this.comboBox_plPriceType.SelectedIndex = 1;
                                              }
                                              else
                                              {
                                                  this.comboBox_plPriceType.SelectedIndex = 0;
                                              }
                                          }
                                      }
                                      else
                                      {
                                          if (this.select_product_type == "OPTION")
                                          {
                                              this.comboBox_plPriceType.SelectedIndex = 1;
                                          }
                                          else
                                          {
                                              this.comboBox_plPriceType.SelectedIndex = 0;
                                          }
                                      }
                                      // STRATEGY_PRICE is applied only on "Algo" systems, where
                                      // its combo can be visible. "0" to "4" select the matching
                                      // index, and any other text or a missing key selects 0.
                                      if (MainContent.TCSystemName.StartsWith("Algo"))
                                      {
                                          if (product_setting.TryGetValue("STRATEGY_PRICE", out value))
                                          {
                                              if (value == "0")
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                                              }
                                              else if (value == "1")
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 1;
                                              }
                                              else if (value == "2")
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 2;
                                              }
                                              else if (value == "3")
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 3;
                                              }
                                              else if (value == "4")
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 4;
                                              }
                                              else
                                              {
                                                  this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                                              }
                                          }
                                          else
                                          {
                                              this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                                          }
                                      }
                                      // PRICE "0" to "3" select the matching index; any other text
                                      // or a missing key selects 0.
                                      if (product_setting.TryGetValue("PRICE", out value))
                                      {
                                          if (value == "0")
                                          {
                                              this.comboBox_price.SelectedIndex = 0;
                                          }
                                          else if (value == "1")
                                          {
                                              this.comboBox_price.SelectedIndex = 1;
                                          }
                                          else if (value == "2")
                                          {
                                              this.comboBox_price.SelectedIndex = 2;
                                          }
                                          else if (value == "3")
                                          {
                                              this.comboBox_price.SelectedIndex = 3;
                                          }
                                          else
                                          {
                                              this.comboBox_price.SelectedIndex = 0;
                                          }
                                      }
                                      else
                                      {
                                          this.comboBox_price.SelectedIndex = 0;
                                      }
                                      
                                      // Any text that int.TryParse accepts is used as is, such as
                                      // " 5" or "-5", without checking it against the type's step.
                                      // Otherwise the fallback is 1 for FUTURE and OPTION, 100 for
                                      // STOCK, 10 for BOND, 1000 for TC.S.SSE.204 and 10 for
                                      // TC.S.SZSE.131; a type matching none of these leaves the
                                      // box unchanged.
                                      if (product_setting.TryGetValue("ORDER_QTY", out value))
                                      {
                                          int int_value = 0;
                                          if (int.TryParse(value, out int_value))
                                          {
                                              this.intUpDown_orderQty.Value = int_value;
                                          }
                                          else
                                          {
                                              if (this.select_product_type == "FUTURE")
                                              {
                                                  this.intUpDown_orderQty.Value = 1;
                                              }
                                              else if (this.select_product_type == "OPTION")
                                              {
                                                  this.intUpDown_orderQty.Value = 1;
                                              }
                                              else if (this.select_product_type == "STOCK")
                                              {
                                                  this.intUpDown_orderQty.Value = 100;
                                              }
                                              else if (this.select_product_type == "BOND")
                                              {
                                                  this.intUpDown_orderQty.Value = 10;
                                              }
                                              else if (this.select_product_type.StartsWith("TC.S.SSE.204"))
                                              {
                                                  // StartsWith, unlike LoadSetting's exact match, also
                                                  // gives this fallback to any type string that merely
                                                  // begins with the exchange prefix.
                                                  this.intUpDown_orderQty.Value = 1000;
                                              }
                                              else if (this.select_product_type.StartsWith("TC.S.SZSE.131"))
                                              {
                                                  this.intUpDown_orderQty.Value = 10;
                                              }
                                          }
                                      }
                                      else
                                      {
                                          if (this.select_product_type == "FUTURE")
                                          {
                                              this.intUpDown_orderQty.Value = 1;
                                          }
                                          else if (this.select_product_type == "OPTION")
                                          {
                                              this.intUpDown_orderQty.Value = 1;
                                          }
                                          else if (this.select_product_type == "STOCK")
                                          {
                                              this.intUpDown_orderQty.Value = 100;
                                          }
                                          else if (this.select_product_type == "BOND")
                                          {
                                              this.intUpDown_orderQty.Value = 10;
                                          }
                                          else if (this.select_product_type.StartsWith("TC.S.SSE.204"))
                                          {
                                              this.intUpDown_orderQty.Value = 1000;
                                          }
                                          else if (this.select_product_type.StartsWith("TC.S.SZSE.131"))
                                          {
                                              this.intUpDown_orderQty.Value = 10;
                                          }
                                      }

                                      // CHANGE_QTY follows the same parse and per-type fallback
                                      // rules as ORDER_QTY.
                                      if (product_setting.TryGetValue("CHANGE_QTY", out value))
                                      {
                                          int int_value = 0;
                                          if (int.TryParse(value, out int_value))
                                          {
                                              this.intUpDown_changeQty.Value = int_value;
                                          }
                                          else
                                          {
                                              if (this.select_product_type == "FUTURE")
                                              {
                                                  this.intUpDown_changeQty.Value = 1;
                                              }
                                              else if (this.select_product_type == "OPTION")
                                              {
                                                  this.intUpDown_changeQty.Value = 1;
                                              }
                                              else if (this.select_product_type == "STOCK")
                                              {
                                                  this.intUpDown_changeQty.Value = 100;
                                              }
                                              else if (this.select_product_type == "BOND")
                                              {
                                                  this.intUpDown_changeQty.Value = 10;
                                              }
                                              else if (this.select_product_type.StartsWith("TC.S.SSE.204"))
                                              {
                                                  this.intUpDown_changeQty.Value = 1000;
                                              }
                                              else if (this.select_product_type.StartsWith("TC.S.SZSE.131"))
                                              {
                                                  this.intUpDown_changeQty.Value = 10;
                                              }
                                          }
                                      }
                                      else
                                      {
                                          if (this.select_product_type == "FUTURE")
                                          {
                                              this.intUpDown_changeQty.Value = 1;
                                          }
                                          else if (this.select_product_type == "OPTION")
                                          {
                                              this.intUpDown_changeQty.Value = 1;
                                          }
                                          else if (this.select_product_type == "STOCK")
                                          {
                                              this.intUpDown_changeQty.Value = 100;
                                          }
                                          else if (this.select_product_type == "BOND")
                                          {
                                              this.intUpDown_changeQty.Value = 10;
                                          }
                                          else if (this.select_product_type.StartsWith("TC.S.SSE.204"))
                                          {
                                              this.intUpDown_changeQty.Value = 1000;
                                          }
                                          else if (this.select_product_type.StartsWith("TC.S.SZSE.131"))
                                          {
                                              this.intUpDown_changeQty.Value = 10;
                                          }
                                      }
                                  }
                                  // Reattached whether or not a default section was found. Each
                                  // handler is then subscribed once again, as before the detach.
                                  this.comboBox_plPriceType.SelectionChanged += comboBox_plPriceType_SelectionChanged;
                                  this.comboBox_strategyOrderPrice.SelectionChanged += comboBox_strategyOrderPrice_SelectionChanged;
                                  this.comboBox_price.SelectionChanged += comboBox_price_SelectionChanged;
                                  this.intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
                                  this.intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;
                              }
                              catch (Exception ex)
                              {
                                  Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                              }
                          });
        }

        /// <summary>
        /// The synchronous counterpart of LoadDefaultSetting, reading dict_product_setting instead.
        /// When it returns, the controls already show the saved values, which SetDefaultTradeCustom
        /// and the list handler rely on.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                // Detached for the same reason as in LoadDefaultSetting: values set during loading
                // must not be written back as a save.
                this.comboBox_plPriceType.SelectionChanged -= comboBox_plPriceType_SelectionChanged;
                this.comboBox_strategyOrderPrice.SelectionChanged -= comboBox_strategyOrderPrice_SelectionChanged;
                this.comboBox_price.SelectionChanged -= comboBox_price_SelectionChanged;

                this.intUpDown_orderQty.ValueChanged -= intUpDown_orderQty_ValueChanged;
                this.intUpDown_changeQty.ValueChanged -= intUpDown_changeQty_ValueChanged;
                // A saved section may hold only some keys. Each missing key takes the hard-coded
                // fallback below, not the value from TradePreference_default.ini. For example, a
                // STOCK section with only PRICE=2 shows PRICE index 2, PL_PRICE_TYPE index 0 and
                // both quantities 100.
                if (this.dict_product_setting.ContainsKey(select_product_type))
                {
                    Dictionary<string, string> product_setting = this.dict_product_setting[select_product_type];
                    string value = "";
                    // Same mapping as the default loader: "0" and "1" are used directly, and
                    // anything else gives 1 for OPTION and 0 for other types.
                    if (product_setting.TryGetValue("PL_PRICE_TYPE", out value))
                    {
                        if (value == "0")
                        {
                            this.comboBox_plPriceType.SelectedIndex = 0;
                        }
                        else if (value == "1")
                        {
                            this.comboBox_plPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            if (this.select_product_type == "OPTION")
                            {
                                this.comboBox_plPriceType.SelectedIndex = 1;
                            }
                            else
                            {
                                this.comboBox_plPriceType.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        if (this.select_product_type == "OPTION")
                        {
                            this.comboBox_plPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            this.comboBox_plPriceType.SelectedIndex = 0;
                        }
                    }
                    // STRATEGY_PRICE is read only on "Algo" systems. On other systems the combo
                    // keeps its current index.
                    if (MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        if (product_setting.TryGetValue("STRATEGY_PRICE", out value))
                        {
                            if (value == "0")
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                            else if (value == "1")
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 1;
                            }
                            else if (value == "2")
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 2;
                            }
                            else if (value == "3")
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 3;
                            }
                            else if (value == "4")
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 4;
                            }
                            else
                            {
                                this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            this.comboBox_strategyOrderPrice.SelectedIndex = 0;
                        }
                    }

                        
                    // PRICE "0" to "3" select the matching index; other text or no key selects 0.
                    if (product_setting.TryGetValue("PRICE", out value))
                    {
                        if (value == "0")
                        {
                            this.comboBox_price.SelectedIndex = 0;
                        }
                        else if (value == "1")
                        {
                            this.comboBox_price.SelectedIndex = 1;
                        }
                        else if (value == "2")
                        {
                            this.comboBox_price.SelectedIndex = 2;
                        }
                        else if (value == "3")
                        {
                            this.comboBox_price.SelectedIndex = 3;
                        }
                        else
                        {
                            this.comboBox_price.SelectedIndex = 0;

                        }
                    }
                    else
                    {
                        this.comboBox_price.SelectedIndex = 0;
                    }

                    // The quantity fallbacks match LoadDefaultSetting, but here the exchange
                    // option types need an exact match. A type that only begins with those strings
                    // therefore keeps the box's current value.
                    if (product_setting.TryGetValue("ORDER_QTY", out value))
                    {
                        int int_value = 0;
                        if (int.TryParse(value, out int_value))
                        {
                            this.intUpDown_orderQty.Value = int_value;

                        }
                        else
                        {
                            if (this.select_product_type == "FUTURE")
                            {
                                this.intUpDown_orderQty.Value = 1;
                            }
                            else if (this.select_product_type == "OPTION")
                            {
                                this.intUpDown_orderQty.Value = 1;
                            }
                            else if (this.select_product_type == "STOCK")
                            {
                                this.intUpDown_orderQty.Value = 100;
                            }
                            else if (this.select_product_type == "BOND")
                            {
                                this.intUpDown_orderQty.Value = 10;
                            }
                            else if (this.select_product_type== "TC.S.SSE.204")
                            {
                                this.intUpDown_orderQty.Value = 1000;
                            }
                            else if (this.select_product_type == "TC.S.SZSE.131")
                            {
                                this.intUpDown_orderQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (this.select_product_type == "FUTURE")
                        {
                            this.intUpDown_orderQty.Value = 1;
                        }
                        else if (this.select_product_type == "OPTION")
                        {
                            this.intUpDown_orderQty.Value = 1;
                        }
                        else if (this.select_product_type == "STOCK")
                        {
                            this.intUpDown_orderQty.Value = 100;
                        }
                        else if (this.select_product_type == "BOND")
                        {
                            this.intUpDown_orderQty.Value = 10;
                        }
                        else if (this.select_product_type == "TC.S.SSE.204")
                        {
                            this.intUpDown_orderQty.Value = 1000;
                        }
                        else if (this.select_product_type == "TC.S.SZSE.131")
                        {
                            this.intUpDown_orderQty.Value = 10;
                        }
                    }

                    // CHANGE_QTY uses the same parse and exact-match fallback rules as ORDER_QTY
                    // just above.
                    if (product_setting.TryGetValue("CHANGE_QTY", out value))
                    {
                        int int_value = 0;
                        if (int.TryParse(value, out int_value))
                        {
                            this.intUpDown_changeQty.Value = int_value;
                        }
                        else
                        {
                            if (this.select_product_type == "FUTURE")
                            {
                                this.intUpDown_changeQty.Value = 1;
                            }
                            else if (this.select_product_type == "OPTION")
                            {
                                this.intUpDown_changeQty.Value = 1;
                            }
                            else if (this.select_product_type == "STOCK")
                            {
                                this.intUpDown_changeQty.Value = 100;
                            }
                            else if (this.select_product_type == "BOND")
                            {
                                this.intUpDown_changeQty.Value = 10;
                            }
                            else if (this.select_product_type == "TC.S.SSE.204")
                            {
                                this.intUpDown_changeQty.Value = 1000;
                            }
                            else if (this.select_product_type == "TC.S.SZSE.131")
                            {
                                this.intUpDown_changeQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (this.select_product_type == "FUTURE")
                        {
                            this.intUpDown_changeQty.Value = 1;
                        }
                        else if (this.select_product_type == "OPTION")
                        {
                            this.intUpDown_changeQty.Value = 1;
                        }
                        else if (this.select_product_type == "STOCK")
                        {
                            this.intUpDown_changeQty.Value = 100;
                        }
                        else if (this.select_product_type == "BOND")
                        {
                            this.intUpDown_changeQty.Value = 10;
                        }
                        else if (this.select_product_type == "TC.S.SSE.204")
                        {
                            this.intUpDown_changeQty.Value = 1000;
                        }
                        else if (this.select_product_type == "TC.S.SZSE.131")
                        {
                            this.intUpDown_changeQty.Value = 10;
                        }
                    }
                }
                // Reattached even when the type had no saved section, restoring the single
                // subscription made in the constructor.
                this.comboBox_plPriceType.SelectionChanged += comboBox_plPriceType_SelectionChanged;
                this.comboBox_strategyOrderPrice.SelectionChanged += comboBox_strategyOrderPrice_SelectionChanged;
                this.comboBox_price.SelectionChanged += comboBox_price_SelectionChanged;
                this.intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
                this.intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///
        /// 讀取INI檔的內容值。
        /// 
        private void ReadDefaultINI()
        {
            try
            {
                // Parses TradePreference_default.ini into dict_product_setting_default, one inner
                // dictionary per section, and only while firstReadDefaultINI is still set.
                if (firstReadDefaultINI)
                {
                    string iniFilePath = Prop.AppRootPath + "TradePreference_default.ini";
                    // A missing file still lets the flag be cleared below, so a default file
                    // created later is never read by this instance.
                    if (System.IO.File.Exists(iniFilePath))
                    {
                        string[] sections = Common.ReadSections(iniFilePath);

                        if (null == sections)
                        {
                            // Returning here skips the flag reset, so the next call tries to read
                            // the file again.
                            return;
                        }

                        for (int i = 0; i < sections.Length; i++)
                        {
                            string product_type = sections[i];
                            Dictionary<string, string> dict = new Dictionary<string, string>();

                            string[] keyValuePairs = Common.ReadKeyValuePairs(product_type, iniFilePath);

                            if (keyValuePairs != null)
                            {
                                foreach (string keyValuePair in keyValuePairs)
                                {
                                    // Each entry is split on every '=' and only the first two
                                    // parts are kept, so "A=B=C" stores B under A. An entry with
                                    // no '=' throws on splitPair[1]; the catch ends the whole
                                    // read, and the flag stays set.
                                    string[] splitPair = keyValuePair.Split('=');
                                    string key = splitPair[0];
                                    string value = splitPair[1];
                                    // Indexer assignment means a repeated key keeps its last value
                                    // instead of throwing, as Add would.
                                    dict[key] = value;
                                }
                                // Each section replaces any earlier entry whole. A section whose
                                // pair list comes back null adds nothing and leaves an older entry
                                // in place.
                                this.dict_product_setting_default[product_type] = dict;
                            }
                        }
                    }
                }
                firstReadDefaultINI=false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void ReadINI()
        {
            // Rebuilds dict_product_setting from TradePreference.ini on every call, which every
            // ConfirmChange triggers. Entries are replaced per section but never removed, so a
            // section deleted from the file keeps its old values in memory.
            try
            {
                string iniFilePath = Prop.AppRootPath + "TradePreference.ini";
                // With no file, nothing is loaded, and every type is shown through
                // LoadDefaultSetting.
                if (System.IO.File.Exists(iniFilePath))
                {

                    string[] sections = Common.ReadSections(iniFilePath);

                    if(null == sections)
                    {
                        return;
                    }

                    for (int i = 0; i < sections.Length; i++)
                    {
                        string product_type = sections[i];
                        Dictionary<string, string> dict = new Dictionary<string, string>();

                        string[] keyValuePairs = Common.ReadKeyValuePairs(product_type, iniFilePath);

                        if(keyValuePairs != null)
                        {
                            foreach (string keyValuePair in keyValuePairs)
                            {
                                string[] splitPair = keyValuePair.Split('=');
                                string key = splitPair[0];
                                string value = splitPair[1];
                                dict[key] = value;

                                // Only during the first completed read is each section's
                                // PL_PRICE_TYPE pushed to the trade API. Later reads rely on
                                // ConfirmChange to keep MiddlePrice in step.
                                if(firstReadINI && key == "PL_PRICE_TYPE")
                                {
                                    // Uses the section name rather than select_product_type, so
                                    // every saved type is synced on this first read, not just the
                                    // selected one.
                                    string str_data = MainContent.TradeAdvAPI.GetTradeCustom("ALL", product_type, "");
                                    JObject j_data = null;
                                    try
                                    {
                                        j_data = JObject.Parse(str_data);
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    if (null == j_data)
                                    {
                                        j_data = new JObject();
                                    }

                                    // Unlike ConfirmChange, this writes when MiddlePrice is
                                    // missing or differs. For example, API {"MiddlePrice":"0"}
                                    // with INI value 1 sends {"MiddlePrice":"1"}, and equal values
                                    // send nothing.
                                    if (null == (j_data["MiddlePrice"]) || ((j_data["MiddlePrice"]).ToString() != value))
                                    {
                                        j_data["MiddlePrice"] = value;
                                        MainContent.TradeAdvAPI.SetTradeCustom("ALL", product_type, j_data.ToString(Formatting.None));

                                        Func.SystemLogger(Define.LogStatus.TRADE_LOG, System.Windows.Application.Current, "[ReadINI] SetTradeCustom ALL " + product_type + " MiddlePrice=" + value);
                                    }
                                    
                                }

                            }
                            // The new dictionary replaces the type's old one whole, so a key
                            // removed from a section also disappears from memory.
                            this.dict_product_setting[product_type] = dict;
                        }

                    }
                }
                // Cleared once a read gets this far, including when the file is missing. A null
                // section list or an exception keeps it set, so the API sync is tried again on the
                // next call.
                firstReadINI = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// 收到AP訊息
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {

        }
        #region 商品
        ///
        /// 商品event
        /// 
        private void listBox_productType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A change to no selection, as with SelectedIndex -1, does nothing. The -1 then 0
                // reselect pattern used elsewhere in this class relies on that.
                if(this.listBox_productType.SelectedItem != null)
                {
                    // The item's Tag becomes the key for both dictionaries, the INI section name
                    // and the trade API type. A selected item that is not a ListBoxItem, or has a
                    // null Tag, throws here and is only logged.
                    ListBoxItem selected = this.listBox_productType.SelectedItem as ListBoxItem;
                    select_product_type = (selected.Tag).ToString();

                    // select_product_type already names the new type at this point. If a quantity
                    // change were raised while the limits below change, SaveSetting would write
                    // the previous type's displayed values into the new type's section.
                    this.intUpDown_orderQty.ValueChanged -= intUpDown_orderQty_ValueChanged;
                    this.intUpDown_changeQty.ValueChanged -= intUpDown_changeQty_ValueChanged;
                    // Sets Minimum and Increment to 1 for FUTURE and OPTION, 100 for STOCK, 10 for
                    // BOND and TC.S.SZSE.131, and 1000 for TC.S.SSE.204. An unknown tag keeps the
                    // previous type's limits.
                    switch (select_product_type)
                    {
                        case "FUTURE":
                            {
                                //期貨從1 開始跳1
                                this.intUpDown_orderQty.Minimum = 1;
                                this.intUpDown_orderQty.Increment = 1;
                                this.intUpDown_changeQty.Minimum = 1;
                                this.intUpDown_changeQty.Increment = 1;

                            }
                            break;

                        case "OPTION":
                            {
                                //選擇權從1 開始跳1
                                this.intUpDown_orderQty.Minimum = 1;
                                this.intUpDown_orderQty.Increment = 1;
                                this.intUpDown_changeQty.Minimum = 1;
                                this.intUpDown_changeQty.Increment = 1;
                            }
                            break;

                        case "STOCK":
                            {
                                //股票從100開始跳100
                                this.intUpDown_orderQty.Minimum = 100;
                                this.intUpDown_orderQty.Increment = 100;
                                this.intUpDown_changeQty.Minimum = 100;
                                this.intUpDown_changeQty.Increment = 100;
                            }
                            break;

                        case "BOND":
                            {
                                //債券從10開始跳10
                                this.intUpDown_orderQty.Minimum = 10;
                                this.intUpDown_orderQty.Increment = 10;
                                this.intUpDown_changeQty.Minimum = 10;
                                this.intUpDown_changeQty.Increment = 10;
                            }
                            break;

                        case "TC.S.SSE.204":
                            {
                                //滬市期權從1000開始跳1000
                                this.intUpDown_orderQty.Minimum = 1000;
                                this.intUpDown_orderQty.Increment = 1000;
                                this.intUpDown_changeQty.Minimum = 1000;
                                this.intUpDown_changeQty.Increment = 1000;
                            }
                            break;

                        case "TC.S.SZSE.131":
                            {
                                //深市期權從10開始跳10
                                this.intUpDown_orderQty.Minimum = 10;
                                this.intUpDown_orderQty.Increment = 10;
                                this.intUpDown_changeQty.Minimum = 10;
                                this.intUpDown_changeQty.Increment = 10;
                            }
                            break;
                    }

                    // Repeats the exchange option limits with StartsWith so that tags extending
                    // those prefixes get the same 1000 or 10 step. For the exact tags, it sets the
                    // same values the switch just set.
                    if(select_product_type.StartsWith("TC.S.SSE.204"))
                    {
                        //滬市期權從1000開始跳1000
                        this.intUpDown_orderQty.Minimum = 1000;
                        this.intUpDown_orderQty.Increment = 1000;
                        this.intUpDown_changeQty.Minimum = 1000;
                        this.intUpDown_changeQty.Increment = 1000;
                    }
                    else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        //深市期權從10開始跳10
                        this.intUpDown_orderQty.Minimum = 10;
                        this.intUpDown_orderQty.Increment = 10;
                        this.intUpDown_changeQty.Minimum = 10;
                        this.intUpDown_changeQty.Increment = 10;
                    }



                    // Hides the strategy order price controls for BOND and both exchange option
                    // types. For other types they are shown only on "Algo" systems, and elsewhere
                    // they stay as the constructor left them.
                    if (select_product_type == "BOND" || select_product_type.StartsWith("TC.S.SSE.204") || select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        this.text_strategyOrderPrice.Visibility = Visibility.Hidden;
                        this.comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
                    }
                    else if (MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        this.text_strategyOrderPrice.Visibility = Visibility.Visible;
                        this.comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
                    }

                    // Reattached before loading, because each loader detaches and reattaches all
                    // five handlers itself.
                    this.intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
                    this.intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;
                    //判斷之前是否有存擋過
                    if (this.dict_product_setting.ContainsKey(select_product_type))
                    {
                        LoadSetting();
                    }
                    else
                    {
                        LoadDefaultSetting();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Any selection change in this combo saves all five values for the current type. That
        /// includes "-1" when the selection is cleared.
        /// </summary>
        private void comboBox_plPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raised by the strategy order price combo. It writes the same five keys as every other
        /// control handler, even while the combo is hidden.
        /// </summary>
        private void comboBox_strategyOrderPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves all five controls, so changing only the order price also rewrites both quantities
        /// and, when MiddlePrice differs, calls the trade API.
        /// </summary>
        private void comboBox_price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same body as the other value handlers: any change re-saves all five controls for the
        /// current select_product_type.
        /// </summary>
        private void intUpDown_strategyOrder_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Re-saves all five controls, and their INI section is whichever type is selected when the
        /// event fires.
        /// </summary>
        private void intUpDown_strategyOrder_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each spinner step changes Value and raises this handler once, so each step costs a full
        /// save and five INI rereads.
        /// </summary>
        private void intUpDown_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Like the order quantity handler, it reads all five controls again rather than only the
        /// changed quantity.
        /// </summary>
        private void intUpDown_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same body as the other value handlers. Its save goes to the section named by
        /// select_product_type at the time it fires.
        /// </summary>
        private void intUpDown_fastOrderBox_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Re-saves all five controls for the current type, exactly as the other value handlers do.
        /// </summary>
        private void intUpDown_fastOrderBox_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SaveSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

    }
}
