/*
 * Shows a compact floating bar that stands in for the main window: a left strip with the login ID,
 * status lights and times, and a right strip whose tooltip summarizes order and fill counts. The
 * constructor binds these parts to shared data, builds the right-click menu through
 * CreateContentMenu, and then fills its workspace submenu with ImportLayouts, which needs the
 * submenu built just before. Hovering over the left strip opens a popup that SetAppList fills with
 * copies of the app entries held by AppManagement2, and a 500 ms timer closes it once the pointer
 * has left both the strip and the popup. Subitem_Click routes menu clicks by tag, mostly to
 * MainContent's own menu handler. A double-click or the first menu entry returns control to the
 * full window through RestoreToFullSize.
 */
using Newtonsoft.Json;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using I4Framework;
using QuasaVan;
using System.Windows.Threading;
using APPManager.SystemManager;

namespace APPManager
{
    /// <summary>
    /// 浮動模式專用的 UserControl。
    /// </summary>
    public partial class FloatingModeUserControl : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance so other code can reach it statically;
        /// each new instance overwrites it.
        /// </summary>
        public static FloatingModeUserControl self = null;
        /// <summary>
        /// Shared data object bound as the DataContext of the right strip; because it is static,
        /// every instance binds to the same object.
        /// </summary>
        public static FloatingModeData floatingModeData = new FloatingModeData();


        /// <summary>
        /// Workspace submenu; stays null unless the EnableLayout setting is "1" when
        /// CreateContentMenu runs, and ImportLayouts does nothing while it is null.
        /// </summary>
        private System.Windows.Controls.MenuItem menu_layout = null;
        /// <summary>
        /// Fixed workspace settings entry; ImportLayouts keeps it while removing the other layout
        /// entries, and it must stay last in menu_layout for the insert index there to work.
        /// </summary>
        private System.Windows.Controls.MenuItem menu_layout_setting = null;

        /// <summary>
        /// Divider between the layout entries and the settings entry; ImportLayouts collapses it
        /// and shows it again only when at least one layout entry exists.
        /// </summary>
        private System.Windows.Controls.Separator separator_layout = null;


        /// <summary>
        /// One-shot timer that closes the app popup after the pointer leaves; StartTimer replaces
        /// any running instance, and the tick sets the field back to null.
        /// </summary>
        private DispatcherTimer hideTimer;
        /// <summary>
        /// True while the pointer is over the left strip or the popup; the hide timer closes the
        /// popup only if this is still false when it fires.
        /// </summary>
        private bool keepOpen = false;
        /// <summary>
        /// Popup copies of AppManagement2's app entries, keyed by appId and reused across
        /// SetAppList calls so each app keeps one element; entries for apps that disappear stay
        /// cached but are no longer shown.
        /// </summary>
        Dictionary<string, AppListItemSmall> dict_appItem = new Dictionary<string, AppListItemSmall>();
        /// <summary>
        /// Popup copies of AppManagement2's stackPanel_mc images, keyed by their Tag string and
        /// reused the same way as dict_appItem.
        /// </summary>
        Dictionary<string,Image> dict_appItem_mc = new Dictionary<string, Image>();
        public FloatingModeUserControl()
        {
            InitializeComponent();
            self = this;
            // Double-clicks anywhere on the control restore the full window; see
            // FloatingModeUserControl_MouseLeftButtonDown.
            this.MouseLeftButtonDown += FloatingModeUserControl_MouseLeftButtonDown;
            this.Loaded += FloatingModeUserControl_Loaded;

            this.border_right.DataContext = floatingModeData;
            // The menu must be built before ImportLayouts below, which fills the menu_layout
            // submenu created here.
            border_left.ContextMenu = CreateContentMenu();
            // Both status lights bind to the same StatusBar data object.
            border_light.DataContext = StatusBar.statusLightData;
            border_light2.DataContext = StatusBar.statusLightData;
            // Server and local time share one data object; the two click handlers below switch
            // which text is visible.
            this.text_serverTime.DataContext = MainContent.serverTimeData;
            this.text_localTime.DataContext = MainContent.serverTimeData;
            ImportLayouts();
            floatingTip1.MouseDown += FloatingTip1_MouseDown;


            // The popup opens just below the left strip, shifted two units right and down.
            floatingTip1.PlacementTarget = this.border_left;
            floatingTip1.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            floatingTip1.VerticalOffset = 2;
            floatingTip1.HorizontalOffset = 2;


            // Subscribes this control to the "UpdateAppCountText" message group, which arrives
            // through OnFrameworkMessageEx and drives the count badge.
            Func.RegisterMessage(this, "UpdateAppCountText");

            // Under the dark theme, the XAML colors are replaced with fixed color strings, the
            // right strip takes the DataGridBG resource, and the app store image switches to the
            // alternate style in this control's resources; other themes keep the XAML values.
            if (MainContent.AppExtendedResources == "Dark")
            { 
                border_left.Background = (new System.Windows.Media.BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush);
                border_right.Background = Func.GetResource("DataGridBG") as SolidColorBrush;


                floatingBorder.Background = (new System.Windows.Media.BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush);
                floatingBorder.BorderBrush = (new System.Windows.Media.BrushConverter().ConvertFromString("#474747") as SolidColorBrush);

                line.Stroke = (new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush);
                line2.Stroke = (new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush);
                line3.Stroke = (new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush);
                image_appstore.Style = this.Resources["AppStoreImageStyle1"] as Style;

                // The context menu already exists here, so this replaces the background that
                // CreateContentMenu gave it.
                border_left.ContextMenu.Background = (new System.Windows.Media.BrushConverter().ConvertFromString("#151515") as SolidColorBrush);
            }
        }

        /// <summary>
        /// Marks mouse presses inside the popup as handled so they stop routing to ancestor
        /// handlers.
        /// </summary>
        private void FloatingTip1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;//2024/04/15 optimize
        }

        private void FloatingModeUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Builds the right-click menu for the left strip. Each item carries a Tag that
        /// Subitem_Click maps to an action. Optional items appear only when their global setting
        /// equals "1" at build time, so changing a setting later has no effect on a menu that
        /// already exists. If any step throws, the error is logged and the menu is returned with
        /// the items added so far.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cmenu = new ContextMenu();
            cmenu.Background = (new System.Windows.Media.BrushConverter().ConvertFromString("#E3E2E0") as SolidColorBrush);//2022/08/23 hardcode
            try
            {
                // Each flag falls back to its default when the setting is absent: the layout and
                // adjusted price entries are off by default, the others on.
                string enableLayoutSetting = Func.GetAppGlobalPermanentData("EnableLayout", "0");
                string enableInvestGroupSetting = Func.GetAppGlobalPermanentData("InvestGroupSetting", "1");//2021/12/19 add
                string enableSlicedSetting = Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1");//2022/06/14 add
                string enableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1");//2022/08/17 add
                string enableAdjustedPriceSetting = Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0");
                string enableTradePreference = Func.GetAppGlobalPermanentData("EnableTradePreference", "1");



                MenuItem cmenu_item;

                //創建「面板」目錄
                cmenu_item = new MenuItem();
                // Tag 1 restores the full window through RestoreToFullSize.
                cmenu_item.Header = Func.GetResource("FloatingModeUserControl.k10", "Change Panel").ToString();
                cmenu_item.Tag = 1;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                cmenu.Items.Add(cmenu_item);

                //創建「個人化設定」目錄
                cmenu.Items.Add(new Separator());
                // The Setting parent (tag 2) has no case in Subitem_Click; it only opens its
                // submenu, and clicks from its children bubble up to it without effect.
                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("AllSettingWindow.k01", "Setting").ToString();
                cmenu_item.Tag = 2;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;

                {
                    System.Windows.Controls.Image cmenu_icon = new System.Windows.Controls.Image();
                    cmenu_icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_setting.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    cmenu_icon.Height = 18;
                    cmenu_icon.Width = 18;
                    cmenu_item.Icon = cmenu_icon;
                }
                cmenu.Items.Add(cmenu_item);//加進右鍵選單

                //創見個人化設定內 ====================
                MenuItem cmenu_item_Subitem;
                // The trade connection, trade group and quote connection entries (tags 25, 26, 27)
                // are always present; the optional ones below follow their flags.
                cmenu_item_Subitem = new MenuItem();
                cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.01", "Trade Connections").ToString();
                cmenu_item_Subitem.Tag = 25;
                cmenu_item_Subitem.FontSize = 14;
                cmenu_item_Subitem.Click += Subitem_Click;
                cmenu_item.Items.Add(cmenu_item_Subitem);

                cmenu_item_Subitem = new MenuItem();
                cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.02", "Trade Group").ToString();
                cmenu_item_Subitem.Tag = 26;
                cmenu_item_Subitem.FontSize = 14;
                cmenu_item_Subitem.Click += Subitem_Click;
                cmenu_item.Items.Add(cmenu_item_Subitem);

                cmenu_item_Subitem = new MenuItem();
                cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.11", "Quote Connections").ToString();
                cmenu_item_Subitem.Tag = 27;
                cmenu_item_Subitem.FontSize = 14;
                cmenu_item_Subitem.Click += Subitem_Click;
                cmenu_item.Items.Add(cmenu_item_Subitem);
                cmenu_item.Items.Add(new Separator());

                // Optional entries follow in this order, each only when its flag is "1": risk
                // (21), sliced (22), invest group (23), trade preference (24), adjusted price
                // (28).
                if (enableRiskSetting == "1")
                {
                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.14", "Risk Setting").ToString();
                    cmenu_item_Subitem.Tag = 21;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                if (enableSlicedSetting == "1")
                {
                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.16", "Sliced Setting").ToString();
                    cmenu_item_Subitem.Tag = 22;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                if (enableInvestGroupSetting == "1")
                {
                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.17", "Sliced Setting").ToString();
                    cmenu_item_Subitem.Tag = 23;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                if (enableTradePreference == "1")
                {
                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.18", "Trade Preference").ToString();
                    cmenu_item_Subitem.Tag = 24;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                if (enableAdjustedPriceSetting == "1")
                {
                    cmenu_item_Subitem = new MenuItem(); //2022/12/30 add
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.19", "Adjusted Price Setting").ToString();
                    cmenu_item_Subitem.Tag = 28;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                // MC entries exist only for the MCTrader version type; alert topic (30) and change
                // hot (31) always appear there, while MC go (29) also needs EnableMCgoSetting set
                // to "1".
                if (Common.version_type == Common.VersionType.MCTrader)
                {
                    cmenu_item.Items.Add(new Separator());
                    if (Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0") == "1")
                    {
                        cmenu_item_Subitem = new MenuItem();
                        cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.15", "MC go Setting").ToString();
                        cmenu_item_Subitem.Tag = 29;
                        cmenu_item_Subitem.FontSize = 14;
                        cmenu_item_Subitem.Click += Subitem_Click;
                        cmenu_item.Items.Add(cmenu_item_Subitem);
                    }

                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.12", "MC Alert Topic").ToString();
                    cmenu_item_Subitem.Tag = 30;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);//加進右鍵選單

                    cmenu_item_Subitem = new MenuItem();
                    cmenu_item_Subitem.Header = Func.GetResource("APPM.k3202.13", "MC Change Hot").ToString();
                    cmenu_item_Subitem.Tag = 31;
                    cmenu_item_Subitem.FontSize = 14;
                    cmenu_item_Subitem.Click += Subitem_Click;
                    cmenu_item.Items.Add(cmenu_item_Subitem);
                }

                //==================
                cmenu_item = new MenuItem();
                // System setting (tag 9) sits at the top level, outside the Setting submenu.
                cmenu_item.Header = Func.GetResource("APPM.k3209", "System Setting").ToString();
                cmenu_item.Tag = 9;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                cmenu.Items.Add(cmenu_item);//加進右鍵選單


                //[選單] ===== 子選單 開始

                //面板選單
                if (enableLayoutSetting == "1")
                {
                    // The workspace submenu starts with only a separator and the settings entry;
                    // ImportLayouts later inserts one entry per layout file above the separator.
                    menu_layout = new MenuItem();
                    menu_layout.Header = Func.GetResource("APPM.k3208", "Work Space").ToString();
                    menu_layout.Tag = 3;
                    menu_layout.FontSize = 14;
                    menu_layout.Click += Subitem_Click;
                    cmenu.Items.Add(menu_layout);//加進右鍵選單

                    separator_layout = new Separator();
                    menu_layout.Items.Add(separator_layout);

                    menu_layout_setting = new MenuItem();
                    menu_layout_setting.Header = Func.GetResource("APPM.k3208.01", "Work Space Setting").ToString();
                    // A string tag rather than a number, matched in Subitem_Click as
                    // "layout_setting".
                    menu_layout_setting.Tag = "layout_setting";
                    menu_layout_setting.FontSize = 14;
                    menu_layout_setting.Click += Subitem_Click;

                    menu_layout.Items.Add(menu_layout_setting);
                }

                //[選單]  ====== 子選單 結束
                cmenu.Items.Add(new Separator());


                //創建「app商店」目錄
                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("APPM.k3203.01", "APP Store").ToString();
                // Tags 4 to 8 forward to the matching top-level menu items of MainContent.
                cmenu_item.Tag = 4;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                {
                    System.Windows.Controls.Image cmenu_icon = new System.Windows.Controls.Image();
                    cmenu_icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_apps.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    cmenu_icon.Height = 18;
                    cmenu_icon.Width = 18;
                    cmenu_item.Icon = cmenu_icon;
                }
                cmenu.Items.Add(cmenu_item);//加進右鍵選單

                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("APPM.k3204", "Help").ToString();
                cmenu_item.Tag = 5;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                cmenu.Items.Add(cmenu_item);//加進右鍵選單

                cmenu.Items.Add(new Separator());

                //創建「關閉所有交易軟體」目錄
                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("APPM.k3201.07", "Close All APPs").ToString();
                cmenu_item.Tag = 6;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                cmenu.Items.Add(cmenu_item);//加進右鍵選單

                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("APPM.k3201.06", "Log out").ToString();
                cmenu_item.Tag = 7;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                {
                    System.Windows.Controls.Image cmenu_icon = new System.Windows.Controls.Image();
                    cmenu_icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_account.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    cmenu_icon.Height = 18;
                    cmenu_icon.Width = 18;
                    cmenu_item.Icon = cmenu_icon;
                }
                cmenu.Items.Add(cmenu_item);//加進右鍵選單

                cmenu_item = new MenuItem();
                cmenu_item.Header = Func.GetResource("APPM.k3201.08", "Close System").ToString();
                cmenu_item.Tag = 8;
                cmenu_item.FontSize = 14;
                cmenu_item.Click += Subitem_Click;
                {
                    System.Windows.Controls.Image cmenu_icon = new System.Windows.Controls.Image();
                    cmenu_icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_exit.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    cmenu_icon.Height = 18;
                    cmenu_icon.Width = 18;
                    cmenu_item.Icon = cmenu_icon;
                }
                cmenu.Items.Add(cmenu_item);//加進右鍵選單
            }
            catch (Exception ex)
            {
                // A logged failure leaves cmenu partly filled, but it is still returned, so the
                // caller gets a usable menu.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cmenu;
        }
        /// <summary>
        /// 選單選項觸發
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // MenuItem.Click bubbles, so a click on a submenu entry also runs this handler for
                // each ancestor item that subscribed, with that ancestor as sender; tags without a
                // case, such as 2, and the empty case "3" let those extra passes end without
                // action.
                MenuItem mi = (sender as MenuItem);
                // Numeric tags set as ints become strings here, so both kinds are matched as text;
                // a null Tag throws and is logged by the catch.
                string tag = mi.Tag.ToString();
                switch (tag)
                {
                    case "1": //還原視窗
                        RestoreToFullSize();
                        break;
                    case "3"://面板
                        break;
                    case "4"://應用程式
                        // Most cases reuse MainContent's menu handler and pass the matching
                        // MainContent menu item as sender, so the result matches the full window's
                        // menu.
                        MainContent.self.menu_Click(MainContent.self.menu_appstore, null);
                        break;
                    case "5"://說明
                        MainContent.self.menu_Click(MainContent.self.menu_help, null);
                        break;
                    case "6":
                        MainContent.self.menu_Click(MainContent.self.menu_killapps, null);
                        break;
                    case "7":
                        MainContent.self.menu_Click(MainContent.self.menu_logout, null);
                        break;
                    case "8":
                        MainContent.self.menu_Click(MainContent.self.menu_exit, null);
                        break;
                    case "9":
                        MainContent.self.menu_Click(MainContent.self.menu_systemSetting, null);
                        break;

                    #region V2347以後新做的 2022/02/09
                    case "21":
                        MainContent.self.menu_Click(MainContent.self.menuItem_risk_setting, null);
                        break;
                    case "22":
                        MainContent.self.menu_Click(MainContent.self.menu_sliced, null);
                        break;
                    case "23":
                        MainContent.self.menu_Click(MainContent.self.menuItem_invest_setting, null);
                        break;
                    case "24":
                        MainContent.self.menu_Click(MainContent.self.menuItem_trade_preference, null);
                        break;
                    case "25":
                        MainContent.self.menu_Click(MainContent.self.menu_connections, null);
                        break;
                    case "26":
                        MainContent.self.menu_Click(MainContent.self.menu_account_group, null);
                        break;
                    case "27":
                        MainContent.self.menu_Click(MainContent.self.menu_quote, null);
                        break;
                    case "28":
                        MainContent.self.menu_Click(MainContent.self.menuItem_adjusted_price_setting, null);//2022/12/30 add
                        break;
                    case "29":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mcgo_setting, null);
                        break;
                    case "30":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mc_alertTopic, null);
                        break;
                    case "31":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mc_changeHot, null);
                        break;
                    #endregion
                    case "layout_setting":

                        MainContent.self.menu_Click(MainContent.self.menu_layout_setting, null);

                        break;
                    // Entries added by ImportLayouts carry this tag and hold the layout name in
                    // their Header.
                    case "layout":
                        if (mi.Header != null)
                        {
                            // run_as_appid is cleared and logged before any layout is loaded.
                            MainContent.run_as_appid = "";
                            Func.SystemLogger(Define.LogStatus.SUCCESS, this, "清空 run_as_appid 變數");
                            string layoutname = mi.Header.ToString();
                            // EnableLayout is read again at click time, so a layout entry left in
                            // the menu does nothing once the setting is off.
                            if (Func.GetAppGlobalPermanentData("EnableLayout", "0") == "1")
                            {
                                // Running apps are stopped and both layout collections are cleared
                                // before loading, so the new layout starts from an empty state.
                                MainContent.KillProcess("Apps", false);
                                MainContent.hash_layout_appid.Clear();
                                MainContent.layout_list_app.Clear();

                                // An open LayoutSetting instance loads the layout itself;
                                // otherwise the WorkSpace instance does.
                                if (LayoutSetting.self == null)
                                {
                                    SystemManager.WorkSpace.self.LoadLayout(layoutname);
                                }
                                else
                                {
                                    LayoutSetting.self.LoadLayout(layoutname);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        //選單 Layout(hard code {) ----

        public void ImportLayouts()
        {
            try
            {
                // Without the workspace submenu (EnableLayout was not "1" when the menu was
                // built), there is nothing to fill.
                if (menu_layout == null)
                {
                    return;//2024/06/18 add
                }
                
                // Layout entries are refreshed only when MainWindowPostfix is "4"; in other cases
                // the submenu keeps whatever it already had.
                if(MainContent.MainWindowPostfix=="4")
                {
                    // Iterates over a copy of Items because removing from the live collection
                    // during enumeration would throw. Old layout entries are removed, the settings
                    // entry is kept, and the separator is kept but collapsed.
                    foreach (object io in menu_layout.Items.Cast<object>().ToList())
                    {
                        MenuItem subitem = io as MenuItem;
                        if (subitem != null && subitem != menu_layout_setting)
                        {
                            menu_layout.Items.Remove(subitem);
                        }
                        Separator sp = io as Separator;
                        if (sp != null)
                        {
                            sp.Visibility = Visibility.Collapsed;
                        }
                    }

                    #region layout
                    // Each file in the app root whose name starts with "AppLayout_" becomes one
                    // entry.
                    DirectoryInfo dio = new DirectoryInfo(Prop.AppRootPath);
                    foreach (FileInfo fio in dio.GetFiles("AppLayout_*"))
                    {
                        // Strips the 10-character prefix "AppLayout_" and then the last four
                        // characters, so "AppLayout_Desk1.xml" becomes "Desk1"; a name shorter
                        // than 14 characters throws, and the catch logs it and skips the remaining
                        // files.
                        string layoutname = fio.Name.Substring(10);
                        layoutname = layoutname.Substring(0, layoutname.Length - 4);

                        MenuItem cmenu_item = new MenuItem();
                        cmenu_item.Header = layoutname;
                        cmenu_item.Tag = "layout";
                        cmenu_item.Click += Subitem_Click;

                        // Inserting at Count - 2 keeps the separator and the settings entry last:
                        // the first file goes to index 0, the second to index 1, and so on, in the
                        // order GetFiles returns them.
                        menu_layout.Items.Insert(menu_layout.Items.Count - 2, cmenu_item);
                    }
                    // More than the two fixed items means at least one layout was added, so the
                    // divider is shown again.
                    if (menu_layout.Items.Count > 2)
                    {
                        separator_layout.Visibility = Visibility.Visible;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void FloatingModeUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a double-click restores; the popup is closed and keepOpen is reset before
                // switching to the full window.
                if (e.ClickCount == 2)
                {
                    floatingTip1.IsOpen = false;
                    keepOpen = false;
                    RestoreToFullSize();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches from floating mode back to the full window by hiding this control and showing
        /// the main window's border. If no element named I4F_MainWindowBorder is found, nothing
        /// changes. Otherwise the window's minimum width is set to 425, the app manager width is
        /// recalculated, and Topmost follows the MainWindowTopmost property, where only "1" makes
        /// the window topmost.
        /// </summary>
        private void RestoreToFullSize()
        {
            try
            {
                Border brd = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                if (brd != null)
                {
                    this.Visibility = Visibility.Collapsed;
                    brd.Visibility = Visibility.Visible;
                    System.Windows.Application.Current.MainWindow.MinWidth = 425; //2023/01/04 add

                    AppManagement2.self.UpdateAppManagerWidth();
                    if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                    {
                        System.Windows.Application.Current.MainWindow.Topmost = true;
                    }
                    else
                    {
                        System.Windows.Application.Current.MainWindow.Topmost = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user drag the whole main window by this grid; DragMove throws when the left
        /// button is no longer pressed, and the catch logs that.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Application.Current.MainWindow.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking either time text hides it and shows the other, so the two alternate.
        /// </summary>
        private void text_serverTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                text_serverTime.Visibility = Visibility.Collapsed;
                text_localTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_localTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                text_localTime.Visibility = Visibility.Collapsed;
                text_serverTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restarts the 500 ms hide delay: any pending timer is stopped and dropped, so only the
        /// latest leave event counts. When it fires, it closes the popup unless keepOpen was set
        /// again in the meantime, then stops and clears itself.
        /// </summary>
        private void StartTimer()
        {
            if (hideTimer != null)
            {
                hideTimer.Stop();
                hideTimer = null;
            }

            hideTimer = new DispatcherTimer();
            hideTimer.Interval = TimeSpan.FromMilliseconds(500);
            // Setting IsEnabled starts the timer; attaching the Tick handler after that still
            // works because the first tick only comes after the interval.
            hideTimer.IsEnabled = true;

            hideTimer.Tick += (timerSender, timerArgs) =>
            {
                if (keepOpen == false)
                {
                    floatingTip1.IsOpen = false;
                    keepOpen = false;
                }
                // Stopping inside the first tick makes the timer fire once only.
                if (hideTimer != null)
                {
                    hideTimer.Stop();
                    hideTimer = null;
                }
            };
        }

        /// <summary>
        /// Leaving the strip does not close the popup at once; the delay lets the pointer move into
        /// the popup, whose MouseMove sets keepOpen again.
        /// </summary>
        private void border_left_MouseLeave(object sender, MouseEventArgs e)
        {
            keepOpen = false;
            StartTimer();
        }

        private void floatingTip1_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The popup content is rebuilt only when the popup goes from closed to open, not on every
        /// mouse move.
        /// </summary>
        private void border_left_MouseMove(object sender, MouseEventArgs e)
        {
            if (floatingTip1.IsOpen == false)
            {
                SetAppList();
            }

            floatingTip1.IsOpen = true;
            keepOpen = true;
        }

        /// <summary>
        /// Same delayed close as leaving the left strip, so moving back onto the strip within 500
        /// ms keeps the popup open.
        /// </summary>
        private void floatingTip1_MouseLeave(object sender, MouseEventArgs e)
        {
            keepOpen = false;
            StartTimer();
        }

        /// <summary>
        /// Any movement inside the popup cancels a pending close by setting keepOpen.
        /// </summary>
        private void floatingTip1_MouseMove(object sender, MouseEventArgs e)
        {
            keepOpen = true;
        }

        public void ChangeLoginID(string loginid)
        {
            text_loginid.Text = loginid;
        }

        #region APP react
        /// <summary>
        /// Rebuilds the popup's app row from AppManagement2's two panels: first the app entries,
        /// then the images of stackPanel_mc. The work is posted to the dispatcher, so it runs later
        /// on the UI thread and callers return before the panel changes. Copies are shown instead
        /// of the originals because a WPF element can have only one parent, and the originals stay
        /// in AppManagement2's panels.
        /// </summary>
        public void SetAppList()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    // Clearing first detaches the cached copies, which are added again below;
                    // adding an element that is still a child of this panel would throw.
                    stackPanel.Children.Clear();

                    // Without an AppManagement2 instance, the popup is left empty.
                    if (AppManagement2.self == null)
                    {
                        return;
                    }
                    foreach (object io in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                    {
                        AppListItemSmall item = io as AppListItemSmall;
                        if (item == null)
                        {
                            continue;
                        }
                        AppListItemSmall item_new = null;
                        // An existing copy for this appId is reused and refreshed from the source;
                        // otherwise a new copy is built from the same fields and cached.
                        if (dict_appItem.ContainsKey(item.appId))
                        {
                            item_new = dict_appItem[item.appId];
                        }
                        if (item_new == null)
                        {
                            item_new = new AppListItemSmall(item.appId, item.appName, item.appNewVersion, item.statusCode, item.cate, item.forceUpdate);
                            dict_appItem[item_new.appId] = item_new;
                        }
                        else
                        {
                            item_new.appName = item.appName;
                            item_new.appNewVersion = item.appNewVersion;
                            item_new.statusCode = item.statusCode;
                            item_new.cate = item.cate;
                            item_new.forceUpdate = item.forceUpdate;

                            // A reused copy also gets its image tooltip set to the current name
                            // and its picture reloaded.
                            item_new.image.ToolTip = item_new.appName;//2025/02/20 add
                            item_new.LoadExistImage();
                        }
                        stackPanel.Children.Add(item_new);
                    }
                    foreach (object io in AppManagement2.self.stackPanel_mc.Children.Cast<object>().ToList())
                    {
                        Image item = io as Image;
                        if (item == null)
                        {
                            continue;
                        }
                        Image image_item = null;
                        // Images are keyed by their Tag string; a null Tag or ToolTip throws and
                        // is logged, which ends the rebuild with the panel partly filled.
                        if (dict_appItem_mc.ContainsKey(item.Tag.ToString()))
                        {
                            image_item = dict_appItem_mc[item.Tag.ToString()];
                        }
                        if (image_item == null)
                        {
                            image_item = new Image();
                            dict_appItem_mc[item.Tag.ToString()] = image_item;
                        }

                        // The copy takes its tooltip, tag and picture from the source image on
                        // every rebuild, so the popup mirrors the current source.
                        image_item.Style = Func.GetResource("AppItemImageStyle") as Style;
                        image_item.ToolTip = item.ToolTip.ToString();
                        image_item.Tag = item.Tag.ToString();
                        image_item.VerticalAlignment = VerticalAlignment.Center;
                        image_item.Margin = new Thickness(5, 0, 5, 0);//2022/08/26 調整成對稱空間
                        image_item.UseLayoutRounding = true;//2021/10/14 add
                        image_item.Source = item.Source;
                        // Removing before adding keeps exactly one click handler on a reused
                        // image, however often the list is rebuilt.
                        image_item.MouseLeftButtonUp -= Item_new_MouseLeftButtonUp;
                        image_item.MouseLeftButtonUp += Item_new_MouseLeftButtonUp;

                        stackPanel.Children.Add(image_item);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Launches the program behind a clicked MC image: SetAppList copied the source image's
        /// ToolTip and Tag, which are passed to ExecMCApp as path and file name, with 0 as the
        /// final argument.
        /// </summary>
        private void Item_new_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image item = sender as Image;

                // If the tag is null, nothing runs; the ToolTip is read as the path.
                if (item.Tag != null)
                {
                    string filePath = item.ToolTip.ToString();
                    string filename = item.Tag.ToString();

                    MainContent.self.ExecMCApp(filePath, filename,0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// The horizontal scrollbar is shown only while the pointer is inside the app row.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The app store window gets its page only on the first open, while its content is still
        /// null; that first time also shows btn1 and hides btn1_2 on MenuBar2. Every click then
        /// shows and activates the window.
        /// </summary>
        private void image_appstore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.appStoreWin.Context.Content == null)
                {
                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;//2024/04/09 appstore
                    MenuBar2.self.btn1.Visibility = Visibility.Visible;//2024/04/24 add
                    MenuBar2.self.btn1_2.Visibility = Visibility.Collapsed;
                }
                MainContent.appStoreWin.Show();
                MainContent.appStoreWin.Activate();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the right strip's tooltip each time it opens: one block per key in
        /// MainContent.dict_orderCount, listing its order count and fill count, each indented by a
        /// full-width space. A key missing from dict_fillCount shows 0 fills, so key "A" with 3
        /// orders gives "A", then "Order Count：3", then "Filled Count：0" with the default labels.
        /// </summary>
        private void border_right_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                string tiptext = "";

                // Enumerates a copy of the keys rather than the live key collection.
                foreach (string key in MainContent.dict_orderCount.Keys.ToList())
                {
                    int value = MainContent.dict_orderCount[key];
                    int value_fill = 0;
                    if (MainContent.dict_fillCount.ContainsKey(key)) //2020/09/04 add
                    {
                        value_fill = MainContent.dict_fillCount[key];
                    }

                    // Each block after the first starts on a new line.
                    if (tiptext.Length > 0)
                    {
                        tiptext += Environment.NewLine;
                    }
                    tiptext += key;
                    tiptext += Environment.NewLine;
                    tiptext += "　" + Func.GetResource("FloatingModeUserControl.k05", "Order Count：").ToString() + value.ToString();
                    tiptext += Environment.NewLine;
                    tiptext += "　" + Func.GetResource("FloatingModeUserControl.k06", "Filled Count：").ToString() + value_fill.ToString();
                }

                // With no keys at all, a single zero summary is shown instead, including a
                // marketing count line that the per-key blocks do not have.
                if (tiptext == "")
                {
                    tiptext += Func.GetResource("FloatingModeUserControl.k04", "Marketing Count：").ToString() + "0";
                    tiptext += Environment.NewLine;
                    tiptext += Func.GetResource("FloatingModeUserControl.k05", "Order Count：").ToString() + "0";
                    tiptext += Environment.NewLine;
                    tiptext += Func.GetResource("FloatingModeUserControl.k06", "Filled Count：").ToString() + "0";
                }

                border_right.ToolTip = tiptext;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region Framework Abstract Interface
        /// <summary>
        /// Handles framework messages for the group registered in the constructor; only
        /// "UpdateAppCountText" is acted on. An empty or "0" payload hides the count badge and
        /// clears its text; any other payload is shown as is, so "5" shows a badge with 5. A null
        /// Group or MsgData throws and is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateAppCountText")
                {
                    if (MsgData.ToString() == ""|| MsgData.ToString() == "0")
                    {
                        border_count.Visibility = Visibility.Collapsed;
                        text_count.Text = "";
                    }
                    else
                    {
                        border_count.Visibility = Visibility.Visible;
                        text_count.Text = MsgData.ToString();
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
