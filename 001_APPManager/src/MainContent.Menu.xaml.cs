/*
 * Keeps the app entries in the main content's app menus in step with app ids and handles clicks on
 * menu entries. AddAppMenuItem and RemoveAppMenuItem match entries by the app id string held in
 * each MenuItem's Tag. Common.version_type picks the menu: TW uses menu_apps2 and the other types
 * use menu_apps. New entries are placed by their position in AppItemOrder, ahead of the first
 * untagged entry. Entries created here are wired to item_Click, which opens an installed app
 * through its matching small list item or falls back to the store page. menu_Click switches on the
 * Tag string of fixed menu entries to open or reuse tool and setting windows, publish topics
 * through memberAPI, manage layouts or shut down, and each of the four methods catches and logs
 * its own exceptions instead of rethrowing.
 */
using APPManager.SystemManager;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Removes the first MenuItem whose Tag text equals appid and then returns, so a second
        /// entry with the same id would stay. menu_apps is searched first, and menu_apps2 is
        /// searched only in the TW version. When nothing matches, both menus are left unchanged.
        /// </summary>
        public void RemoveAppMenuItem(string appid)
        {
            try
            {
                // The loop walks a copied array rather than the live ItemCollection, so removing
                // an item cannot invalidate the enumerator, even though the loop returns right
                // after the removal anyway.
                foreach (object o in menu_apps.Items.Cast<object>().ToArray())
                {
                    var item = o as MenuItem;
                    // MenuItems with a null Tag, such as system entries, are skipped. Entries
                    // that are not MenuItems, such as
                    // separators, are skipped by the null check.
                    if (item != null && item.Tag != null && item.Tag.ToString() == appid)
                    {
                        menu_apps.Items.Remove(item);
                        return;
                    }
                }

                // The search limits menu_apps2 to TW. AddAppMenuItem checks menu_apps2 for
                // duplicates under every version type.
                if (Common.version_type == Common.VersionType.TW)
                {
                    foreach (object o in menu_apps2.Items.Cast<object>().ToArray())
                    {
                        var item = o as MenuItem;
                        if (item != null && item.Tag != null && item.Tag.ToString() == appid)
                        {
                            menu_apps2.Items.Remove(item);
                            return;
                        }
                    }
                }

            }
            catch (Exception ee)
            {
                // Unlike the other handlers, this log line appends the current json_appIdList so
                // the failure can be matched against the app list data.
                Func.SystemLogger(LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace + " app list data = " + json_appIdList);
            }
        }

        /// <summary>
        /// Adds one app entry, or does nothing if either menu already holds a MenuItem tagged with
        /// appid, so repeated calls for the same id are harmless. The entry shows appname, carries
        /// appid in its Tag for item_Click, and takes its icon from the matching small list item if
        /// there is one. It then goes into menu_apps2 for TW or menu_apps otherwise. Placement
        /// follows AppItemOrder when that list is not empty, and otherwise the entry is appended at
        /// the end.
        /// </summary>
        public void AddAppMenuItem(string appid, string appname)
        {
            try
            {
                foreach (object o in menu_apps.Items.Cast<object>().ToArray())
                {
                    var item = o as MenuItem;
                    if (item != null && item.Tag != null && item.Tag.ToString() == appid)
                        return;
                }
                // Duplicates are checked in both menus whatever the version type, so an id already
                // present in the menu of the other type also blocks the add.
                foreach (object o in menu_apps2.Items.Cast<object>().ToArray())
                {
                    var item = o as MenuItem;
                    if (item != null && item.Tag != null && item.Tag.ToString() == appid)
                        return;
                }
                var addItem = new MenuItem();
                addItem.Header = appname;
                addItem.Tag = appid;
                addItem.Click += item_Click;

                // Only the first small list item with the same appId supplies the icon, and with
                // no match the entry has none. A new Image element is built because a WPF element
                // can have only one visual parent. Only the ImageSource is shared, scaled to 16 by
                // 16.
                foreach (var appListItemSmall2 in list_appListItemSmall2)
                {
                    if (appListItemSmall2.appId == appid)
                    {
                        var image = new System.Windows.Controls.Image();
                        image.Source = appListItemSmall2.image.Source;
                        image.Height = 16;
                        image.Width = 16;
                        addItem.Icon = image;
                        break;
                    }
                }

                if (Common.version_type == Common.VersionType.TW)
                {
                    // With an empty AppItemOrder there is no ordering to respect, so the entry is
                    // simply appended.
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps2.Items.Count == 0)
                        {
                            menu_apps2.Items.Add(addItem);
                        }
                        else
                        {
                            bool hasAdd = false;
                            // Walks the existing entries in order and inserts the new one before
                            // the first entry that meets one of three conditions. The entry has no
                            // Tag or is not a MenuItem. The entry's id is missing from
                            // AppItemOrder while the new id is present. Both ids are listed and
                            // the new one comes earlier. If no entry meets any of them, the new
                            // entry is appended. Example: AppItemOrder is [A, B, C] and the menu
                            // is [A, C, separator]. Adding B passes A (index 0 is not after 1) and
                            // stops at C (1 < 2), giving [A, B, C, separator].
                            foreach (object o in menu_apps2.Items.Cast<object>().ToArray())
                            {
                                var item = o as MenuItem;
                                //sequence
                                if (item == null || item.Tag == null) //System 開頭不處理
                                {
                                    // An untagged entry at position 0 does not put the new entry
                                    // at the top of menu_apps2. Because pos is not greater than 0,
                                    // the entry is appended at the end. Example: [separator, X]
                                    // becomes [separator, X, new].
                                    int pos = menu_apps2.Items.IndexOf(o);
                                    if (pos > 0)
                                        menu_apps2.Items.Insert(pos, addItem);
                                    else
                                        menu_apps2.Items.Add(addItem);

                                    hasAdd = true;
                                    break;
                                }

                                // An id missing from AppItemOrder gives -1. A new id that is not
                                // listed therefore never meets either ordering condition and lands
                                // before the first untagged entry or at the end.
                                int index = AppItemOrder.IndexOf(addItem.Tag.ToString());
                                int index2 = AppItemOrder.IndexOf(item.Tag.ToString());

                                // Listed apps are kept ahead of unlisted ones. The first existing
                                // entry whose id is not in AppItemOrder is where a listed newcomer
                                // goes.
                                if (index2 < 0 && index >= 0)
                                {
                                    int add = menu_apps2.Items.IndexOf(item);
                                    // The same rule as above applies: an insertion point at index
                                    // 0 turns into an append rather than an insert at the top.
                                    if (add > 0)
                                        menu_apps2.Items.Insert(add, addItem);
                                    else
                                        menu_apps2.Items.Add(addItem);

                                    hasAdd = true;
                                    break;
                                }

                                // Both ids are in AppItemOrder, and the new one has the smaller
                                // index, so it belongs in front of this entry.
                                if (index >= 0 && index2 >= 0 && index < index2) //我的順序在前
                                {
                                    int add = menu_apps2.Items.IndexOf(item);
                                    if (add > 0)
                                        menu_apps2.Items.Insert(add, addItem);
                                    else
                                        menu_apps2.Items.Add(addItem);

                                    hasAdd = true;
                                    break;
                                }
                            }
                            // The walk found no entry to go before, which happens when every entry
                            // is tagged and ordered ahead of the new id, so the entry goes last.
                            if (!hasAdd)
                                menu_apps2.Items.Add(addItem);
                        }
                    }
                    else
                    {
                        menu_apps2.Items.Add(addItem);
                    }
                }
                else
                {
                    // The same ordering rules are applied to menu_apps for every version type
                    // other than TW.
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps.Items.Count == 0)
                        {
                            menu_apps.Items.Add(addItem);
                        }
                        else
                        {
                            bool hasAdd = false;
                            foreach (object o in menu_apps.Items.Cast<object>().ToArray())
                            {
                                var item = o as MenuItem;
                                //sequence
                                if (item == null || item.Tag == null) //System 開頭不處理
                                {
                                    int pos = menu_apps.Items.IndexOf(o);
                                    // Unlike the menu_apps2 branch, this inserts at pos even when
                                    // pos is 0. An untagged first entry therefore puts the new app
                                    // at the very top of menu_apps.
                                    menu_apps.Items.Insert(pos, addItem);
                                    hasAdd = true;
                                    break;
                                }

                                int index = AppItemOrder.IndexOf(addItem.Tag.ToString());
                                int index2 = AppItemOrder.IndexOf(item.Tag.ToString());

                                if (index2 < 0 && index >= 0)
                                {
                                    int add = menu_apps.Items.IndexOf(item);
                                    // menu_apps inserts directly at the found index, including
                                    // index 0, so a newcomer can become the first entry.
                                    menu_apps.Items.Insert(add, addItem);
                                    hasAdd = true;
                                    break;
                                }

                                if (index >= 0 && index2 >= 0 && index < index2) //我的順序在前
                                {
                                    int add = menu_apps.Items.IndexOf(item);
                                    menu_apps.Items.Insert(add, addItem);
                                    hasAdd = true;
                                    break;
                                }
                            }
                            // No entry qualified as an insertion point, so the new app is appended
                            // after all existing entries.
                            if (!hasAdd)
                                menu_apps.Items.Add(addItem);
                        }
                    }
                    else
                    {
                        menu_apps.Items.Add(addItem);
                    }
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Handles clicks on the app entries built by AddAppMenuItem. The appid from the Tag is
        /// treated as installed when AppInfo.xml exists in the folder made by joining AppFilesPath
        /// and appid, so AppFilesPath is expected to end with a directory separator. An installed
        /// app is opened through its small list item. Any other id opens the store page instead.
        /// Entries with a null Tag do nothing.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a MenuItem leaves item null. The exception raised on the
                // next line is then caught and logged below.
                var item = sender as MenuItem;
                if (item.Tag == null) //System 開頭不處理
                    return;
                string appid = item.Tag.ToString();

                //載入app (已安裝)
                if (File.Exists(MainContent.AppFilesPath + appid + "\\" + "AppInfo.xml"))
                {
                    // Only the first small list item with the same appId is used. If none matches,
                    // clicking an installed app does nothing.
                    foreach (var item2 in list_appListItemSmall2)
                    {
                        if (item2.appId == appid)
                        {
                            // The small list item's own left-button-up handler is called directly,
                            // with its image as sender and a null event argument, so the menu
                            // click behaves like a click on that image.
                            item2.image_MouseLeftButtonUp(item2.image, null);
                            break;
                        }
                    }
                }
                else //App商店
                {
                    // For the EvviViaOEM version type, when the system name does not start with
                    // "DalneLia", the app's info page is also opened in the store list.
                    ShowPage(1, 1, "", "");
                    // stackPanel2 is searched for the first AppListItem with the same id. When
                    // none is found, only the store page from ShowPage stays on screen.
                    if (Common.version_type == Common.VersionType.EvviViaOEM && !MainContent.TCSystemName.StartsWith("DalneLia"))
                    {
                        foreach (var o in AppList.self.stackPanel2.Children)
                        {
                            var appItem = o as AppListItem;
                            if (appItem != null && appItem.appId == appid)
                            {
                                appItem.GoToInfoPage();
                                break;
                            }
                        }
                    }                    
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches the fixed menu entries by the text of their Tag. A tag that matches no case
        /// does nothing. A MenuItem with a null Tag throws at ToString, and the error is caught and
        /// logged. The same handler also serves an Image sender, which is checked after the switch.
        /// </summary>
        public void menu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item != null)
                {
                    switch (item.Tag.ToString())
                    {
                        case "test":
                            // Starts a background thread that waits 10 ms and then calls
                            // memberAPI_OnSetTopic directly with a fixed topic, a fixed value, a
                            // fixed name and the string "ERROR:-300" passed by ref. Exceptions on
                            // that thread are outside the surrounding try block.
                            new Thread(() =>
                            {
                                Thread.Sleep(10);

                                object queryResult = "ERROR:-300";
                                this.memberAPI_OnSetTopic("GENERAL.QUERY.RETURN", 1, "QueryExecEtfOptExercise", ref queryResult);
                            }).Start();
                            break;
                        case "kill_apps":
                            // JALRELOR systems pass false as the third KillProcess argument, and
                            // all others pass true.
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                KillProcess("Apps", false, false);
                            else
                                KillProcess("Apps", false, true);

                            break;
                        case "logout":

                            // Logout reuses the exit button's click handler and passes null for
                            // both sender and event arguments.
                            btn_exit_Click(null, null);

                            break;
                        case "exit":
                            // Unlike logout, exit goes straight to CloseSystem with all three
                            // flags set to true.
                            CloseSystem(true,true,true);
                            break;
                        case "connections":

                            // connWin is shown as it is. It is not checked for null or IsLoaded,
                            // and it is not recreated the way the windows below are.
                            connWin.Show();
                            connWin.Activate();

                            break;
                        case "app_store":

                            // The store window's content is chosen only the first time, while
                            // Content is still null, so later opens keep whatever page it already
                            // holds. The choice of page1 or page1_3 uses the same version type and
                            // system name test as item_Click.
                            if (MainContent.appStoreWin.Context.Content == null)
                            {
                                if (Common.version_type == Common.VersionType.EvviViaOEM && !MainContent.TCSystemName.StartsWith("DalneLia"))
                                    MainContent.appStoreWin.Context.Content = MainContent.page1;
                                else
                                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;
                            }
                            appStoreWin.Show();
                            appStoreWin.Activate();

                            break;
                        case "help":
                            // The reuse pattern here repeats for most windows below. A reference
                            // is kept while the window is still loaded. Once it has been closed,
                            // IsLoaded is false and a new instance is created, because WPF cannot
                            // show a closed window again. Show followed by Activate also brings an
                            // already open window to the front.
                            if (helpWin == null || !helpWin.IsLoaded)
                            {
                                helpWin = new HelpWindow();
                            }
                            helpWin.Show();
                            helpWin.Activate();
                            break;
                        case "system_setting":
                            // When DoNotShowMainWindow is "1", the standalone SettingWindow is
                            // used. Otherwise the combined AllSettingWindow opens at the section
                            // given by the arguments (2, -1).
                            if (MainContent.DoNotShowMainWindow == "1")
                            {
                                if (settingWin == null || !settingWin.IsLoaded)
                                {
                                    settingWin = new SettingWindow();
                                }
                                settingWin.Show();
                                settingWin.Activate();
                            }
                            else
                            {
                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                {
                                    allSettingWin = new AllSettingWindow();
                                }
                                allSettingWin.ChangeSettingSection(2, -1);
                                allSettingWin.Show();
                                allSettingWin.Activate();
                            }
                            break;
                        case "system_update":
                            {
                                {
                                    // UpdateConfirmDialogCount is raised before the dialog opens.
                                    // ShowDialog then blocks this handler until the dialog closes.
                                    MainContent.self.UpdateConfirmDialogCount++;
                                    DialogWindow win7 = new DialogWindow(1, true, "", "", true);
                                    // The dialog is owned by the main window only when the main
                                    // window is in use and loaded, which keeps the dialog above
                                    // it. Without an owner the dialog is still centred on the
                                    // screen.
                                    if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                    {
                                        win7.Owner = System.Windows.Application.Current.MainWindow;
                                        System.Windows.Application.Current.MainWindow.Activate();
                                    }
                                    win7.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win7.ShowDialog();
                                }
                            }
                            break;
                        case "trace_account_group":
                            // TW always opens the standalone account group window. The other types
                            // use it only when DoNotShowMainWindow is "1", and otherwise open
                            // AllSettingWindow at section (1, 0). The same split is used by the
                            // risk, layout, sliced and invest cases below.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                {
                                    tradeAccountGroupWin = new TradeAccountGroupWindow();
                                }
                                tradeAccountGroupWin.Show();
                                tradeAccountGroupWin.Activate();
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                    {
                                        tradeAccountGroupWin = new TradeAccountGroupWindow();
                                    }
                                    tradeAccountGroupWin.Show();
                                    tradeAccountGroupWin.Activate();
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    allSettingWin.ChangeSettingSection(1, 0);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                }
                            }
                            break;
                        case "quote":
                            if (quoteWin == null || !quoteWin.IsLoaded)
                            {
                                quoteWin = new QuoteAccountWindow();
                            }
                            quoteWin.Show();
                            quoteWin.Activate();

                            break;
                        case "price_display":
                            if (priceWin == null || !priceWin.IsLoaded)
                            {
                                priceWin = new PriceDisplayWindow();
                            }
                            priceWin.Show();
                            priceWin.Activate();

                            break;
                        case "mc_alertTopic":
                            object TopicPublishReturn3 = null;
                            // The topic is published with value 0. The by-ref return object is not
                            // read, and only an INFO log line records the call.
                            memberAPI.TopicPublish("ALERT_TOPIC", 0, "MCTraderTrade", ref TopicPublishReturn3);
                            I4Framework.Func.SystemLogger(LogStatus.INFO, this, "TopicPublish ALERT_TOPIC 0");
                            break;
                        case "mc_changeHot":
                            // A confirmation dialog guards the MCCHANGEHOT publish. Setting the
                            // owner touches Application.Current.MainWindow, so that step sits in
                            // its own try block. If it throws, the catch turns the dialog into a
                            // standalone window: centred, shown in the taskbar and titled from the
                            // login window resource text plus the culture-specific postfix.
                            var win5 = new DialogWindow(49, true, "", "", true);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                                {
                                    win5.Owner = System.Windows.Application.Current.MainWindow;
                                }
                                // With MainWindowPostfix "4", the owned dialog is centred on the
                                // screen instead of using its default startup location.
                                if (MainWindowPostfix == "4")
                                {
                                    win5.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception)
                            {
                                win5.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win5.ShowInTaskbar = true;
                                win5.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                            }

                            win5.ShowDialog();
                            // DialogResult is a nullable bool, so closing the dialog without a
                            // choice leaves it null. The topic is published with value 1 only on
                            // an explicit true.
                            if (win5.DialogResult != null && (bool)win5.DialogResult == true)
                            {
                                object TopicPublishReturn5 = null;
                                memberAPI.TopicPublish("MCCHANGEHOT", 1, "", ref TopicPublishReturn5);
                                I4Framework.Func.SystemLogger(LogStatus.INFO, this, "TopicPublish MCCHANGEHOT 1");
                            }
                            break;
                        case "general_setting":
                            {
                                // The general settings section is reachable only through
                                // AllSettingWindow. When DoNotShowMainWindow is "1", this entry
                                // does nothing.
                                if (MainContent.DoNotShowMainWindow != "1")
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    allSettingWin.ChangeSettingSection(1, 8);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                }
                            }
                            break;
                        case "risk_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                // A new window gets no Reload call. An open window has the shared
                                // riskSetting reloaded before it is shown again, so it shows
                                // current values.
                                if (riskWin == null || !riskWin.IsLoaded)
                                {
                                    riskWin = new RiskSettingWindow();
                                }
                                else
                                    riskSetting.Reload();
                                riskWin.Show();
                                riskWin.Activate();

                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (riskWin == null || !riskWin.IsLoaded)
                                    {
                                        riskWin = new RiskSettingWindow();
                                    }
                                    else
                                        riskSetting.Reload();
                                    riskWin.Show();
                                    riskWin.Activate();
                                }
                                else
                                {
                                    // When AllSettingWindow is still loaded, riskSetting is
                                    // reloaded before the window jumps to section (1, 1). A
                                    // freshly created AllSettingWindow is not reloaded.
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                        riskSetting.Reload();
                                    allSettingWin.ChangeSettingSection(1, 1);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                }
                            }
                            break;
                        case "mcgo_setting":
                            // mcgo settings use a standalone window under every version type.
                            // Unlike the other setting cases, Reload is called on the window
                            // itself rather than on a shared settings object.
                            if (mcgoWin == null || !mcgoWin.IsLoaded)
                            {
                                mcgoWin = new MCgoSettingWindow();
                            }
                            else
                                mcgoWin.Reload();
                            mcgoWin.Show();
                            mcgoWin.Activate();

                            break;
                        case "layout_setting":
                            {
                                // Layout settings follow the same split: TW and
                                // DoNotShowMainWindow "1" use the standalone window, and the rest
                                // use AllSettingWindow section (3, -1). No Reload is done on
                                // reuse.
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    if (layoutSettingWin == null || !layoutSettingWin.IsLoaded)
                                    {
                                        layoutSettingWin = new LayoutSettingWindow();
                                    }
                                    layoutSettingWin.Show();
                                    layoutSettingWin.Activate();
                                }
                                else
                                {
                                    if (MainContent.DoNotShowMainWindow == "1")
                                    {
                                        if (layoutSettingWin == null || !layoutSettingWin.IsLoaded)
                                        {
                                            layoutSettingWin = new LayoutSettingWindow();
                                        }
                                        layoutSettingWin.Show();
                                        layoutSettingWin.Activate();
                                    }
                                    else
                                    {
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                        {
                                            allSettingWin = new AllSettingWindow();
                                        }
                                        allSettingWin.ChangeSettingSection(3, -1);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                    }
                                }
                            }
                            break;
                        case "layout":
                            {
                                // The header text of the clicked entry is used as the layout name,
                                // so an entry with no header ends the case at once.
                                if (item.Header == null)
                                    break;
                                // run_as_appid is cleared, and the clearing is logged, even when
                                // layouts turn out to be disabled below.
                                MainContent.run_as_appid = "";
                                Func.SystemLogger(LogStatus.INFO, this, "清空 run_as_appid 變數");
                                string layoutName = item.Header.ToString();
                                // Nothing is loaded unless the global setting EnableLayout is "1".
                                // When it is, apps are killed and both layout collections are
                                // emptied before loading, so the new layout does not start with
                                // entries left over from the previous one.
                                if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) == "1")
                                {
                                    MainContent.KillProcess("Apps", false, true);
                                    MainContent.hash_layout_appid.Clear();
                                    MainContent.layout_list_app.Clear();
                                    // LoadLayout goes through LayoutSetting.self when that
                                    // instance exists. Otherwise WorkSpace.self loads the layout.
                                    if (LayoutSetting.self == null)
                                    {
                                        WorkSpace.self.LoadLayout(layoutName);
                                    }
                                    else
                                    {
                                        LayoutSetting.self.LoadLayout(layoutName);
                                    }
                                }
                            }
                            break;
                        case "sliced_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (slicedWin == null || !slicedWin.IsLoaded)
                                {
                                    // A newly created sliced setting window hosts the shared
                                    // slicedSetting control in its border. A window that is still
                                    // loaded keeps the control and reloads it instead.
                                    slicedWin = new SlicedSettingWindow();
                                    slicedWin.border.Child = (UIElement)slicedSetting;
                                }
                                else
                                {
                                    slicedSetting.Reload();
                                }
                                slicedWin.Show();
                                slicedWin.Activate();
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (slicedWin == null || !slicedWin.IsLoaded)
                                    {
                                        slicedWin = new SlicedSettingWindow();
                                        slicedWin.border.Child = (UIElement)slicedSetting;
                                    }
                                    else
                                    {
                                        slicedSetting.Reload();
                                    }
                                    slicedWin.Show();
                                    slicedWin.Activate();
                                }
                                else
                                {
                                    // In the combined window, slicedSetting is reloaded only when
                                    // AllSettingWindow is already loaded, and the window then
                                    // moves to section (1, 2).
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        slicedSetting.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection(1, 2);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                }
                            }
                            break;
                        case "invest_setting":
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                // Invest group settings follow the same pattern. On reuse, the
                                // shared investGropuSetting is reloaded instead of the window
                                // being rebuilt, and the combined window uses section (1, 3).
                                if (investWin == null || !investWin.IsLoaded)
                                {
                                    investWin = new InvestGroupSettingWindow();
                                }
                                else
                                {
                                    investGropuSetting.Reload();
                                }
                                investWin.Show();
                                investWin.Activate();
                            }
                            else
                            {
                                if (MainContent.DoNotShowMainWindow == "1")
                                {
                                    if (investWin == null || !investWin.IsLoaded)
                                    {
                                        investWin = new InvestGroupSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    investWin.Show();
                                    investWin.Activate();
                                }
                                else
                                {
                                    if (allSettingWin == null || !allSettingWin.IsLoaded)
                                    {
                                        allSettingWin = new AllSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    allSettingWin.ChangeSettingSection(1, 3);
                                    allSettingWin.Show();
                                    allSettingWin.Activate();
                                }
                            }
                            break;
                        case "trade_preference":
                            {
                                // Trade preference opens only for non-TW types with the main
                                // window in use, at section (1, 4). Under any other combination
                                // the entry does nothing.
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (MainContent.DoNotShowMainWindow != "1")
                                    {
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                        {
                                            allSettingWin = new AllSettingWindow();
                                        }
                                        else
                                        {
                                            tradePreference.Reload();
                                        }
                                        allSettingWin.ChangeSettingSection(1, 4);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                    }
                                }
                            }
                            break;
                        case "adjusted_price_setting":
                            {
                                // This case uses the same conditions as trade preference and opens
                                // section (1, 7). When the window is reused it reloads
                                // tradePreference, not a separate settings object.
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (MainContent.DoNotShowMainWindow != "1")
                                    {
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                        {
                                            allSettingWin = new AllSettingWindow();
                                        }
                                        else
                                        {
                                            tradePreference.Reload();
                                        }
                                        allSettingWin.ChangeSettingSection(1, 7);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                    }
                                }
                            }
                            break;

                        case "market_convert_setting":
                            {
                                // This case also reloads tradePreference on reuse and opens
                                // section (1, 9). It does nothing for TW or when
                                // DoNotShowMainWindow is "1".
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (MainContent.DoNotShowMainWindow != "1")
                                    {
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                        {
                                            allSettingWin = new AllSettingWindow();
                                        }
                                        else
                                        {
                                            tradePreference.Reload();
                                        }
                                        allSettingWin.ChangeSettingSection(1, 9);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                    }
                                }
                            }
                            break;

                        case "position_transfer_setting":
                            {
                                // This case uses the same conditions and reload as the two before
                                // it and opens section (1, 10).
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (MainContent.DoNotShowMainWindow != "1")
                                    {
                                        if (allSettingWin == null || !allSettingWin.IsLoaded)
                                        {
                                            allSettingWin = new AllSettingWindow();
                                        }
                                        else
                                        {
                                            tradePreference.Reload();
                                        }
                                        allSettingWin.ChangeSettingSection(1, 10);
                                        allSettingWin.Show();
                                        allSettingWin.Activate();
                                    }
                                }
                            }
                            break;
                        case "announcement":
                            // The announcement window is recreated after it closes. It is shown
                            // but not activated, so an already open announcement window may stay
                            // behind other windows.
                            if (announceWin == null || !announceWin.IsLoaded)
                            {
                                announceWin = new AnnouncementWindow();
                            }
                            announceWin.Show();
                            break;
                        case "import_layout":
                            ImportLayout("Default");
                            break;
                        case "export_layout":
                            // In TW with page9 present, a background thread publishes
                            // AppManager_Command with value 7. The log line uses a "[CloseSystem]"
                            // prefix. The thread waits one second and then saves the "Default"
                            // layout through page9. Any exception on that thread is swallowed
                            // without logging.
                            if (Common.version_type == Common.VersionType.TW)
                            {
                                if (page9 != null)
                                {
                                    Thread Threadx = new Thread(() =>
                                    {
                                        try
                                        {
                                            TCMemberLoginAPILib.MemberLoginAPI withoutuse = memberAPI;
                                            string str = "AppManager_Command";
                                            int i = 7;
                                            string str2 = "";
                                            object withoutuse2 = "";
                                            withoutuse.TopicPublish(str, i, str2, ref withoutuse2);
                                            Func.SystemLogger(LogStatus.INFO, this, "[CloseSystem] AppManager_Command " + i.ToString());
                                            Thread.Sleep(1000);
                                            page9.SaveLayout("Default", false);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    });
                                    Threadx.Start();
                                }
                            }
                            // ExportLayout runs on this thread right after the background thread
                            // starts and does not wait for it. In TW it therefore starts about a
                            // second before page9 saves the layout.
                            ExportLayout("Default");
                            break;
                        case "restore_default_setting":
                            // Restores defaults for the "Default" name, the same name that the
                            // import and export entries use.
                            RestoreDefaultSetting("Default");
                            break;
                    }
                }
                // This check runs for every sender after the switch. It lets an Image tagged
                // "system_message" open the system message log through this same handler. An Image
                // with a null Tag throws here, and the error is caught and logged.
                var image = sender as System.Windows.Controls.Image;
                if (image != null && image.Tag.ToString() == "system_message")
                {
                    ShowSystemMessageLog();
                }

            }
            catch (Exception ee)
            {
                // Errors from any case are logged with message and stack trace. The menu action
                // simply stops, and nothing is shown to the user.
                Func.SystemLogger(LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
    }
}
