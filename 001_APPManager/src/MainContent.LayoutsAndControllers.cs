/*
 * Manages per-layout files named AppLayout_<name>.txt under Prop.AppRootPath and the settings tab
 * page (page8) built from controller plug-ins. Restoring and importing first ask for confirmation
 * in a DialogWindow. On a yes they overwrite the current layout file, stop the running apps, and
 * reload the layout through LoadDefaultAppLayout when a user is logged in. Exporting copies the
 * current file out and then shows a notice. The download window's events ungray the main window or
 * send a LoadApp message, and then call AddSystemSetting, which scans controllerPath and adds one
 * TabItem per component declared in each plug-in's info.xml; UpdateControllerList later drops tabs
 * whose APPID is no longer in list_controller.
 */
using APPManager.Download;
using I4Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// Ctrl_MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resets a layout to its shipped default after the user confirms. It copies
        /// AppLayout_&lt;name&gt;_Default.txt over the current file, restores the listed common
        /// properties to their defaults, and removes every per-symbol alert and order-security item
        /// plus every account entry other than "ALL". It then broadcasts the removals, kills
        /// running apps, deletes their per-user folders and reloads the layout. Any exception is
        /// logged and ends the method at the point of failure.
        /// </summary>
        private void RestoreDefaultSetting(string layoutName)
        {
            try
            {
                // The dialog is created outside the inner try so the catch below can still restyle
                // and show it when owner setup fails.
                DialogWindow w = new DialogWindow(69, true, "", "", true);

                try
                {
                    // An owner is set only when the main window is meant to be shown and is
                    // loaded. If reading Application.Current.MainWindow throws (a null MainWindow
                    // gives a NullReferenceException), the catch centres the dialog and puts it in
                    // the taskbar so it can still be found without an owner.
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        w.Owner = Application.Current.MainWindow;
                    }

                    if (MainWindowPostfix == "4")
                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                }
                catch (Exception ex)
                {
                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    w.ShowInTaskbar = true;
 
                    // The title is the App.LoginWindowTitle resource, whose fallback is the
                    // App.Name resource, followed by the culture-specific postfix from global
                    // permanent data, e.g. key "Postfix." + Prop.AppCulture.
                    w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();                   
                }
                w.ShowDialog();
                // DialogResult is a nullable bool; only an explicit true proceeds, so closing the
                // window or declining changes nothing.
                if (w.DialogResult != null && (bool)w.DialogResult == true)
                {
                    // For layoutName "Main" the source is AppRootPath +
                    // "AppLayout_Main_Default.txt" and the target is "AppLayout_Main.txt". A
                    // missing default returns here, before any setting or alert is touched.
                    string src = Prop.AppRootPath + "AppLayout_" + layoutName + "_Default.txt";
                    if (!File.Exists(src))
                        return;

                    string dest = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                    System.IO.File.Copy(src, dest, true);
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[RestoreDefaultLayout] copy " + src + " -> " + dest);

                    // Each key takes the value returned by GetAppCommonDefaultProperty; a key
                    // whose default comes back null keeps its current value.
                    foreach (string reset_key in new string[] { "FontSize", "CloseOption", "AlertMarketNoResponseTime", "AlertOrderNoResponseTime", "AlertMarketNoResponse", "AlertOrderSuccess", "AlertOrderSuccessSound", "AlertOrderFail", "AlertOrderFailSound", "AlertPartCum", "AlertAllCum", "AlertAllCumSound", "AutoUpdateApp", "NoScreenSaver", "NoSuspend", "SystemTrayMessageTimeout", "SystemAlertMessage", "NewAppAlertMessage", "SystemUpdateAlertMessage", "AppUpdateAlertMessage", "LayoutHotKey", "LayoutHotKeyEnable", "AutoRun", "BrokerMode", "LockWorkStation", "LockIdleTime" })
                    {
                        object value = Func.GetAppCommonDefaultProperty(reset_key, "");
                        if(value!=null)
                        {
                            string v = value.ToString();
                            Func.SetAppCommonProperty(reset_key,v);
                        }
                    }
                   
                    // First pass, over every account key including "ALL": items whose Symbol is
                    // not "ALL" are deleted, and that symbol is dropped from the same key's symbol
                    // list. Items with Symbol "ALL" survive this pass.
                    foreach (string key in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem item in SystemManager.TradeAccount.dict_tradeAlertItem[key])
                        {
                            if (item.Symbol != "ALL")
                            {
                                SystemManager.TradeAccount.self.DeleteTradeAlertItem(item);
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                                {
                                    if (SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(item.Symbol))
                                        SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(item.Symbol);
                                }
                            }
                        }                       
                    }
                    // Same per-symbol pass for order-security items; note that the symbols are
                    // removed from the trade-alert symbol list under the same key, so both kinds
                    // of item share that list.
                    foreach (string key in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem item in SystemManager.Setting.dict_orderSecurityItem[key])
                        {
                            if (item.Symbol != "ALL")
                            {
                                SystemManager.TradeAccount.self.DeleteOrderSecurity(item);
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                                {
                                    if (SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(item.Symbol))
                                        SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(item.Symbol);
                                }

                            }                                
                        }
                    }
                    // Second pass removes whole account entries other than "ALL". Keys are copied
                    // with ToList because the entry is removed from the dictionary inside the
                    // loop, which would break enumeration over Keys directly.
                    foreach (string key in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                    {
                        if (key != "ALL")
                        {
                            // list_tradeAlertAccount is locked while it is checked, changed and
                            // persisted, so the saved string matches the list at that moment.
                            lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                            {
                                if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(key))
                                {
                                    SystemManager.TradeAccount.list_tradeAlertAccount.Remove(key);
                                    // The remaining accounts are saved as a comma-joined string
                                    // after each removal, e.g. removing "A" from [A, B] stores
                                    // "B".
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                }
                            }

                            foreach (TCTradeAccountAPILib.TradeAlertItem item in SystemManager.TradeAccount.dict_tradeAlertItem[key])
                            {
                                SystemManager.TradeAccount.self.DeleteTradeAlertItem(item);
                            }

                            // The entry's list is cleared before the key is removed, and the key's
                            // symbol list is dropped too, so no trace of the account stays in
                            // either dictionary.
                            SystemManager.TradeAccount.dict_tradeAlertItem[key].Clear();                           

                            SystemManager.TradeAccount.dict_tradeAlertItem.Remove(key);
                            
                            if(SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                                SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                        }
                    }
                    // Same account-level removal for order-security entries, again updating the
                    // shared account list and trade-alert symbol list.
                    foreach (string key in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                    {
                        if (key != "ALL")
                        {
                            lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                            {
                                if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(key))
                                {
                                    SystemManager.TradeAccount.list_tradeAlertAccount.Remove(key);
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                }
                            }

                            foreach (TCTradeAdvAPILib.OrderSecurityItem item in SystemManager.Setting.dict_orderSecurityItem[key])
                            {
                                SystemManager.TradeAccount.self.DeleteOrderSecurity(item);
                            }

                            SystemManager.Setting.dict_orderSecurityItem[key].Clear();

                            SystemManager.Setting.dict_orderSecurityItem.Remove(key);

                            if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key))
                                SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                        }
                    }
                    // Two in-process messages tell other components that all symbol and account
                    // items are gone, after the dictionaries have been emptied.
                    Func.SendMessage(this, Define.MessageType.LOCAL_INSIDE, null, "APPM_RemoveAllSymbolItem");
                    Func.SendMessage(this, Define.MessageType.LOCAL_INSIDE, null, "APPM_RemoveAllAccountItem");

                    // Running apps are stopped before their per-user folders are deleted below.
                    KillProcess("Apps", false, false);

                    // Folder names to delete: always "WorkSpace", plus every app id from the small
                    // app list (new app manager modes "1"/"2" or postfix "4") or from the
                    // AppListItem children of the classic list.
                    List<string> app_folderlist = new List<string>();
                    app_folderlist.Add("WorkSpace");

                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall appListItemSmall in list_appListItemSmall)
                        {
                            app_folderlist.Add(appListItemSmall.appId);
                        }
                    }
                    else
                    {
                        foreach (object obj in AppList.self.stackPanel1.Children)
                        {
                            AppListItem item = obj as AppListItem;
                            if (item != null)
                            {
                                app_folderlist.Add(item.appId);
                            }
                        }
                    }
                    // The folders scanned are siblings of AppUsersRootPath, i.e. the children of
                    // its parent. Prop.AppID's own folder is never deleted, and each deletion has
                    // its own try, so one failure is logged and the loop goes on.
                    string destFilePath = Prop.AppUsersRootPath;
                    if (Directory.Exists(destFilePath))
                    {
                        DirectoryInfo di = new DirectoryInfo(destFilePath);
                        string[] directory = Directory.GetDirectories(di.Parent.FullName);
                        for (int i = 0; i < directory.Length; i++)
                        {
                            try
                            {
                                DirectoryInfo ddi = new DirectoryInfo(directory[i]);
                                if (ddi.Name != Prop.AppID && app_folderlist.Contains(ddi.Name))
                                {
                                    DeleteDirectory(ddi.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                    // The layout is reloaded only when someone is logged in; the log line below is
                    // written either way.
                    if (login_id != "")
                    {
                        LoadDefaultAppLayout();
                    }
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, "LoadDefaultAppLayout...........6");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces a layout with a user-chosen .txt file. The open dialog starts in the Documents
        /// folder, and a confirmation dialog shows the chosen path in place of the [LAYOUT]
        /// placeholder. On yes, the file is copied over AppLayout_&lt;name&gt;.txt without any
        /// check of its contents, apps are stopped and the layout is reloaded if logged in.
        /// </summary>
        private void ImportLayout(string layoutName)
        {
            try
            {
                String filename = "";
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "Text file|*.txt";
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                dlg.Title = Func.GetResource("APPM.TW.k3201.03", "Import").ToString();

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filename = dlg.FileName;
                }
                // A cancelled dialog leaves filename empty and ends the import with nothing
                // changed.
                if (filename == "")
                    return;

                if (System.IO.File.Exists(filename))
                {
                    DialogWindow w = new DialogWindow(67, true, "", "", true);
                    // The confirmation text must contain [LAYOUT] for the path to appear;
                    // otherwise the text is shown unchanged.
                    w.text3.Text = w.text3.Text.Replace("[LAYOUT]", filename);

                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            w.Owner = Application.Current.MainWindow;
                        }

                        if (MainWindowPostfix == "4")
                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ex)
                    {
                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        w.ShowInTaskbar = true;                       
                        w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();                        
                    }                     
                    w.ShowDialog();
                    if (w.DialogResult != null && (bool)w.DialogResult == true)
                    {
                        // Overwrites the current layout file; e.g. importing C:\x\my.txt for
                        // "Main" copies it to AppRootPath + "AppLayout_Main.txt".
                        string dest = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                        System.IO.File.Copy(filename, dest, true);
                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[ImportLayout] copy " + filename + " -> " + dest);

                        KillProcess("Apps", false, false);
                        if (login_id != "")
                        {
                            LoadDefaultAppLayout();
                        }
                        Func.SystemLogger(Define.LogStatus.SYSTEM, this, "LoadDefaultAppLayout...........7");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }                              
        }

        /// <summary>
        /// Copies the current AppLayout_&lt;name&gt;.txt to a place the user picks, proposing the
        /// same file name. It returns silently when the layout file does not exist or the dialog is
        /// cancelled. The notice dialog is shown only after the copy succeeds, because a failed
        /// copy jumps straight to the catch.
        /// </summary>
        private void ExportLayout(string layoutName)
        {
            try
            {
                string src = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                if (!System.IO.File.Exists(src))
                    return;

                System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.Filter = "Text File|*.txt";
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                dlg.FileName = "AppLayout_" + layoutName + ".txt";
                dlg.Title = Func.GetResource("APPM.TW.k3201.04","Export").ToString();

                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // Either a cancelled dialog or an empty file name ends the export before anything
                // is written.
                string filename = "";
                if (dlg.FileName != "")
                { 
                    filename = dlg.FileName; 
                }
                else
                {
                    return;
                }

                if (filename == "")
                    return;               

                // Overwrite is true, so an existing file with the chosen name is replaced without
                // a further prompt.
                System.IO.File.Copy(src, filename, true);
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[ExportLayout] copy " + src + " -> " + filename);

                DialogWindow w = new DialogWindow(68, true, "", "", true);

                try
                {
                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                    {
                        w.Owner = Application.Current.MainWindow;
                    }

                    if (MainWindowPostfix == "4")
                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                catch (Exception ex)
                {
                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    w.ShowInTaskbar = true;

                    w.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                w.ShowDialog();                   
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes settings tabs whose controller is no longer listed, and does nothing while page8
        /// has not been created. The work is posted to the dispatcher, so it runs later on the UI
        /// thread and callers return at once.
        /// </summary>
        private void UpdateControllerList()
        {
            if (page8 == null)
                return;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    // Tabs to drop are gathered first and removed in a second loop because
                    // removing from Items while enumerating it throws. Tabs with no Tag or a
                    // non-Hashtable Tag are always kept.
                    List<TabItem> list_tabItem = new List<TabItem>();
                    foreach (TabItem item in page8.tabControl.Items)
                    {
                        if (item.Tag != null)
                        {
                            Hashtable item_Tag = item.Tag as Hashtable;
                            if (item_Tag != null && !list_controller.Contains(item_Tag["APPID"]))
                            {
                                list_tabItem.Add(item);
                            }
                        }
                    }

                    foreach (TabItem item in list_tabItem)
                    {
                        page8.tabControl.Items.Remove(item);
                    }

                    // When the last tab goes, the settings button is hidden; if the settings page
                    // is on screen at that moment, the view switches to ShowPage(1, 1) so an empty
                    // page is not left showing.
                    if (page8.tabControl.Items.Count == 0 && btn11.Visibility == Visibility.Visible)
                    {
                        btn11.Visibility = Visibility.Hidden;
                        if (Context.Content == page8)
                        {
                            ShowPage(1, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        /// <summary>
        /// A failed download only lifts the grayed-out state, marshalled to the UI thread since the
        /// event may be raised elsewhere.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    GrayWindow(false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }
        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// After an install, an app waiting to run (its appId is a key in hash_waitToExec_app) is
        /// started through a LoadApp message, and the window stays grayed here. Every other case,
        /// including a sender that is not a DownloadingApp, ungrays the window on the UI thread.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            DownloadingApp downloadingWindow = sender as DownloadingApp;
            if (downloadingWindow != null)
            {
                if (hash_waitToExec_app.ContainsKey(downloadingWindow.appId))
                {
                    Func.SendMessage(this, Define.MessageType.LOCAL_INSIDE, downloadingWindow.appId, "LoadApp");
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            GrayWindow(false);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    try
                    {
                        GrayWindow(false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            // Runs after every install so the newly installed plug-in's settings tabs are scanned
            // and added.
            AddSystemSetting();
        }
        /// <summary>
        /// Builds settings tabs from plug-in folders under controllerPath on the UI thread. Nothing
        /// is added when AppCulture is empty or a folder has no subfolder for that culture. Each
        /// folder's &lt;culture&gt;\info.xml must have NAME and COMPONENT entries; these are
        /// parallel comma lists, so NAME "A,B" with COMPONENT "X,Y" gives tab A hosting X and tab B
        /// hosting Y.
        /// </summary>
        private void AddSystemSetting()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    string culture = Func.GetAppGlobalPermanentData("AppCulture", "", false);
                    DirectoryInfo directoryInfo = new DirectoryInfo(controllerPath);
                    foreach (DirectoryInfo di in directoryInfo.GetDirectories())
                    {
                        try
                        {
                            if (culture != "" && Directory.Exists(di.FullName + "\\" + culture))
                            {
                                Serializable.Property<string, string> infoMap = AppInfo.GetAppInfoMap(di.FullName + "\\" + culture + "\\info.xml", this);
                                if (infoMap != null && infoMap.ContainsKey("NAME") && infoMap.ContainsKey("COMPONENT"))
                                {
                                    string[] NAMEARRAY = infoMap["NAME"].Split(',');
                                    string[] COMPARRAY = infoMap["COMPONENT"].Split(',');

                                    // COMPONENT must have at least as many entries as NAME; a
                                    // shorter list throws, and the per-folder catch logs it and
                                    // moves to the next folder, keeping tabs already added.
                                    for (int ci = 0; ci < NAMEARRAY.Length; ci++)
                                    {
                                        string NAME = NAMEARRAY[ci];
                                        string COMPONENT = COMPARRAY[ci];
                                        string DLL = "";

                                        // DLL ends up as the last .dll that GetFiles returns for
                                        // the folder, or stays empty when there is none.
                                        foreach (FileInfo fi in di.GetFiles())
                                        {
                                            if (fi.Extension.ToLower() == ".dll")
                                            {
                                                DLL = fi.FullName;
                                            }
                                        }

                                        int add_mode = 0;

                                        // The APPID key is what UpdateControllerList compares
                                        // against list_controller and what the update check below
                                        // matches zip names with.
                                        Hashtable itemTag = new Hashtable();
                                        itemTag["APPID"] = di.Name;
                                        itemTag["NAME"] = NAME;
                                        itemTag["COMPONENT"] = COMPONENT;
                                        itemTag["DLL"] = DLL;
                                        itemTag["RESOURCE"] = di.FullName + "\\" + culture;
                                        itemTag["PATH"] = di.FullName;

                                          
                                        if (add_mode == 0)
                                        {
                                            TabItem item = new TabItem();
                                            item.Header = NAME;
                                            item.Tag = itemTag;
                                            // The Loaded handler repeats the update check each
                                            // time the tab is loaded, so zips that appear after
                                            // creation are still noticed.
                                            item.Loaded += new RoutedEventHandler(tabItem_Loaded);

                                            string resource = itemTag["RESOURCE"].ToString();
                                            // The culture folder's string and style dictionaries
                                            // are loaded before the component is created.
                                            Func.LoadResourceDictionary(resource + "\\Setting.Strings.xaml");
                                            Func.LoadResourceDictionary(resource + "\\Setting.Styles.xaml");
                             
                                            // If the class cannot be loaded or is not a
                                            // UserControl, the tab is still added, just without
                                            // content.
                                            object tempObj = Func.LoadAssemblyClass(DLL, COMPONENT);
                                            if (tempObj != null)
                                            {
                                                UserControl uc = tempObj as UserControl;   
                                                if (uc != null)
                                                {
                                                    Hashtable tag = new Hashtable();
                                                    // The component gets its own Tag with PATH set to
                                                    // the culture resource folder, not the plug-in root.
                                                    tag["PATH"] = itemTag["RESOURCE"].ToString();
                                                    uc.Tag = tag;

                                                    item.Content = uc;
                                                    DirectoryInfo di2 = new DirectoryInfo(controllerPath);
                                                    // A zip in controllerPath whose name starts with the
                                                    // APPID marks the tab "(Need update)". The match is
                                                    // by prefix, so APPID "AB" also matches "ABC_1.zip".
                                                    foreach (FileInfo fi in di2.GetFiles())
                                                    {
                                                        if (fi.Extension.ToLower() == ".zip" && fi.Name.StartsWith(itemTag["APPID"].ToString()))
                                                        {
                                                            item.Header = itemTag["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302","Need update").ToString() + ")";
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            // The settings button becomes visible as soon as any
                                            // tab is added.
                                            page8.tabControl.Items.Add(item);
                                            btn11.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-folder failures are logged and the scan continues with the next
                            // folder; the outer catch covers failures in reading the culture or
                            // listing controllerPath.
                            Func.SystemLogger(Define.LogStatus.FAIL, this, "[AddSystemSetting] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, "[AddSystemSetting] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        /// <summary>
        /// Repeats the pending-update check when a settings tab loads. The header is changed only
        /// when a matching zip exists; it is never set back when the zip is gone.
        /// </summary>
        private void tabItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem tabItem = sender as TabItem;
                if (tabItem != null && tabItem.Tag != null)
                {
                    Hashtable tabItemTag = tabItem.Tag as Hashtable;
                    if (tabItemTag != null)
                    { 
                        DirectoryInfo di2 = new DirectoryInfo(controllerPath);
                        foreach (FileInfo fi in di2.GetFiles())
                        {
                            if (fi.Extension.ToLower() == ".zip" && fi.Name.StartsWith(tabItemTag["APPID"].ToString()))
                            {
                                tabItem.Header = tabItemTag["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
          
    }


       
}
