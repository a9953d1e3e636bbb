/*
 * Loads this control's settings and builds several lists from them: the app store server URL list
 * and the current server URL, the local folders, paging and ordering values, and localized app
 * names. It then switches between server URLs, builds a custom menu and a favorites list from text
 * files, positions the notification popup, configures the web proxy, and turns the latest
 * order/fill report into per-broker counts. The methods share static state.
 * SwitchAppStoreServerUrl rotates through list_ServerURL, which LoadProperties fills.
 * ReadFavoriteApps checks paths under AppFilesPath, so it depends on LoadProperties having run
 * first. Each method catches every exception and logs it instead of throwing.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Linq;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region procedure
        #region LoadProperties
        /// <summary>
        /// Reads global and common settings into static fields in one pass. Steps after the first
        /// failure are skipped, because a single catch around the whole body logs the error and
        /// leaves the remaining fields at their previous values.
        /// </summary>
        private static void LoadProperties()
        {
            try
            {
                SetTACServer();
                // NewAppManager is kept as a string ("0" when unset). Here and in
                // SwitchAppStoreServerUrl it is one of the inputs that decide between https and
                // http for a server URL that has no scheme.
                NewAppManager = System.Convert.ToString(Func.GetAppGlobalPermanentData("NewAppManager", "0")).Trim();
                MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString(); //20180514
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[LoadProperties] NewAppManager=" + NewAppManager);

                string LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");  //20180403
                string regionAppManagerServer = "";
                ///20161103
                regionAppManagerServer = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "").Trim();
                if (regionAppManagerServer == "")
                {
                    regionAppManagerServer = Func.GetAppGlobalPermanentData("RegionAppManagerServer", "").Trim(); //cotator sever.ini
                }
                // Region entries are comma-separated, each in the form REGION:url1|url2. With
                // region "TW" and the entry "TW:hostA|hostB", list_ServerURL becomes [hostA,
                // hostB] and ServerURL becomes hostA. The match is a prefix test with StartsWith,
                // not an exact comparison.
                if (region != "" && regionAppManagerServer != "")
                {
                    foreach (string x1 in regionAppManagerServer.Split(','))
                    {
                        if (x1.StartsWith(region))
                        {
                            string[] _x2 = x1.Split(':');
                            if (_x2.Length > 1)
                            {
                                foreach (string _x3 in _x2[1].Trim().Split('|'))
                                {
                                    // Empty pieces, such as those from "a||b" or a trailing '|',
                                    // are skipped, so list_ServerURL holds only non-empty entries.
                                    if (_x3 != "") list_ServerURL.Add(_x3);
                                }
                                if (list_ServerURL.Count > 0)
                                {
                                    ServerURL = list_ServerURL[0];
                                }
                            }
                            // Only the first entry whose text starts with the region is used, even
                            // if it has no colon and so adds nothing.
                            break;
                        }
                    }
                }
                else
                {
                    // With no region, or no region server setting, the plain AppManagerServer list
                    // (pipe-separated) is used instead.
                    string appManagerServer = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim();
                    foreach (string x1 in appManagerServer.Trim().Split('|'))
                    {
                        if (x1 != "") list_ServerURL.Add(x1);
                    }                    
                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }
                //20161103

                
                if (ServerURL == "")
                {
                    // This fallback runs when region matching left ServerURL empty, for example
                    // when a region is set but no entry starts with it. In that case the plain
                    // server list is read as well.
                    string appManagerServer = "";
                    ///20161103
                    appManagerServer = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim();
                    if (appManagerServer == "")
                    {
                        appManagerServer = Func.GetAppGlobalPermanentData("AppManagerServer", "").Trim(); //cotator sever.ini  
                    }
                    foreach (string x1 in appManagerServer.Trim().Split('|'))
                    {
                        if (x1 != "") list_ServerURL.Add(x1);
                    }
                    if (list_ServerURL.Count > 0)
                    {
                        ServerURL = list_ServerURL[0];
                    }
                }
                // A bare host gets https when NewAppManager is "1" or "2", LoginWindowKey is
                // "CTP", or MainWindowPostfix is "4"; otherwise it gets http. A URL that already
                // starts with "http" is left unchanged.
                if (NewAppManager == "2" || NewAppManager == "1" || LoginWindowKey == "CTP" || MainWindowPostfix == "4")  //20190612
                {
                    if (!ServerURL.StartsWith("http")) ServerURL = "https://" + ServerURL;
                }
                else
                {
                    if (!ServerURL.StartsWith("http")) ServerURL = "http://" + ServerURL;
                }
                // AppStore_URL keeps the base address. ServerURL then gets the servlet path added
                // below, so the two fields differ from here on.
                AppStore_URL = ServerURL;  
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "AppStore Server: " + AppStore_URL);

                if (!ServerURL.EndsWith("/")) ServerURL += "/";
                if (!ServerURL.EndsWith("/AppServlet/")) ServerURL += "AppServlet/";

                // Every local folder sits under Prop.AppRootPath and ends with a backslash, so
                // callers build file paths by plain concatenation, as in AppFilesPath + name +
                // "\\AppInfo.xml".
                appPath = Prop.AppRootPath + "AppFiles\\";
                controllerPath = Prop.AppRootPath + "ControllersFiles\\";

                AppFilesPath = appPath;

                
                ExternalPath = Prop.AppRootPath + "ExternalFiles\\";
                AppTagsPath = Prop.AppRootPath + "AppTags\\";
                AppImagesPath = Prop.AppRootPath + "AppImages\\";
                CEFLogPath = Prop.AppRootPath + "Logs\\cef.log";

                //避免後續因路徑不存在而丟錯誤
                if (!Directory.Exists(AppTagsPath)) Directory.CreateDirectory(AppTagsPath);
                if (!Directory.Exists(AppImagesPath)) Directory.CreateDirectory(AppImagesPath);
                if (!Directory.Exists(appPath)) Directory.CreateDirectory(appPath);
                if (!Directory.Exists(controllerPath)) Directory.CreateDirectory(controllerPath);
                if (!Directory.Exists(ExternalPath)) Directory.CreateDirectory(ExternalPath);


                // If the setting is unparsable, TryParse leaves 0, and 0 (parsed or not) falls
                // back to 12 apps per page.
                int.TryParse(Func.GetAppGlobalPermanentData("AppsPerPage", "12").ToString(), out AppsPerPage);
                if (AppsPerPage == 0) AppsPerPage = 12;

                /*
                 * APPM.s9 取得常用應用程式排列順序
                 * AppItemOrder =“常用應用程式名稱”
                 * 應用程式名稱,排序 (0為最後一位依次往前增加)
                 */
                string _AppItemOrder = Func.GetAppGlobalPermanentData("AppItemOrder", "");  //common
                if (_AppItemOrder == "")
                {
                    _AppItemOrder = Func.GetAppCommonProperty("AppItemOrder", "").ToString();    //colator
                } 

                // Nothing is assigned when both sources are empty, so AppItemOrder keeps whatever
                // it held before.
                if (_AppItemOrder != "") AppItemOrder = _AppItemOrder.Split(',').ToList();

                ShowApps = Func.GetAppGlobalPermanentData("ShowApps", "1");
                UseRunKey = Func.GetAppCommonProperty("UseRunKey", "1").ToString();
                AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "").ToString();
                SystemTrayMessageTimeout = 10000;
                // An unparsable common property resets the timeout to 10000, the same value as the
                // default.
                if (!int.TryParse(Func.GetAppCommonProperty("SystemTrayMessageTimeout", "10000").ToString(), out SystemTrayMessageTimeout))
                {
                    SystemTrayMessageTimeout = 10000;
                }
                AppCategoryOrder = Func.GetAppGlobalPermanentData("AppCategoryOrder", "");

                // read app name
                url_locale = Prop.AppCulture;
                // Only these three cultures are turned into underscore form; any other culture
                // string passes through unchanged.
                switch (url_locale)
                {
                    case "zh-CHT": url_locale = "zh_TW"; break;
                    case "zh-CHS": url_locale = "zh_CN"; break;
                    case "en-US": url_locale = "en_US"; break;
                    default: break;
                }

                // Each line of the per-culture name file is "key,name". Later lines overwrite
                // earlier ones with the same key, lines without a comma are ignored, and text
                // after a second comma is dropped.
                string Appnamefile = Prop.AppRootPath + "AppName_" + Prop.AppCulture + ".txt";
                if (File.Exists(Appnamefile))
                {
                    StreamReader readAppName = new StreamReader(Appnamefile);
                    string line = null;
                    while ((line = readAppName.ReadLine()) != null)
                    {
                        string[] AppName = line.Split(',');
                        if (AppName.Length > 1)
                        {
                            dict_appName[AppName[0]] = AppName[1];
                        }
                    }
                    readAppName.Close();
                }
            }
            catch (Exception ex)
            {
                // The logger gets a null context here, while the other methods pass the control or
                // Application.Current.
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves ServerURL to the next entry in list_ServerURL, wrapping to the first entry after
        /// the last, and returns the new index. It rebuilds AppStore_URL and the servlet URL with
        /// the same scheme and path rules as LoadProperties.
        /// </summary>
        public static int SwitchAppStoreServerUrl()
        {
            int curIndex = -1;

            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SwitchAppStoreServerUrl] start");

                // With one URL or none there is nothing to switch to: it returns 0 and leaves
                // ServerURL as it is.
                if (list_ServerURL.Count <= 1)
                {
                    return 0;
                }

                for (int i = 0; i < list_ServerURL.Count; i++)
                {
                    if (ServerURL.Contains(list_ServerURL[i]))
                    {
                        curIndex = i;
                        break;
                    }
                }
                // When no entry matches, the search starts from index 0, so the increment below
                // selects index 1, not the first entry.
                if (curIndex < 0) curIndex = 0;

                // On the last entry (index 2 of [a, b, c]) it wraps to 0, which selects a again.
                if (curIndex == list_ServerURL.Count - 1)
                {
                    curIndex = 0;  //已經到最後一個，則設定回來從頭再找一次
                }
                else
                {
                    curIndex++;
                }
                
                ServerURL = list_ServerURL[curIndex];

                // LoginWindowKey is read again on every switch, while NewAppManager and
                // MainWindowPostfix come from the values cached by LoadProperties.
                string LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "");  //20180403
                if (NewAppManager == "2" || NewAppManager == "1" || LoginWindowKey == "CTP" || MainWindowPostfix == "4")  //20190612
                {
                    if (!ServerURL.StartsWith("http")) ServerURL = "https://" + ServerURL;
                }
                else
                {
                    if (!ServerURL.StartsWith("http")) ServerURL = "http://" + ServerURL;
                }
                AppStore_URL = ServerURL;
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SwitchAppStoreServerUrl] AppStore Server: " + AppStore_URL);
                
                if (!ServerURL.EndsWith("/")) ServerURL += "/";
                if (!ServerURL.EndsWith("/AppServlet/")) ServerURL += "AppServlet/";   

            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Returns the newly selected index. It is 0 both when nothing was switched and after
            // wrapping, and -1 only if an exception is thrown before an index is chosen.
            return curIndex;
        }
#endregion

        /// <summary>
        /// Builds extra top-level menus from custom_menu.txt, but only when MainWindowPostfix is
        /// "4". Lines starting with '[' open a menu, plain lines add items to it, and lines
        /// starting with an ideographic space (U+3000) add sub-items under the last plain item.
        /// </summary>
        private void ReadCustomMenu()
        {
            try
            {
                if (MainWindowPostfix != "4") return;  //20180514
                string fileCustomMenu = Prop.AppGlobalRootPath + "custom_menu.txt";
                 
                if (File.Exists(fileCustomMenu))
                {
                    StreamReader reader = new StreamReader(fileCustomMenu);
                    string line = null;
                    MenuItem _item = null, _item2 = null;
                    string _title = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() == "") continue;

                        // A title line starts a new, empty list in dict_custom_menu. A repeated
                        // title replaces its earlier list but still inserts another menu.
                        if (line.StartsWith("["))
                        {
                            _title = line.Replace("[", "").Replace("]", "");
                            List<MenuItem> menus = new List<MenuItem>();
                            dict_custom_menu[_title] = menus;
                            _item = new MenuItem();
                            _item.Header = _title;
                            // The new menu goes just before the item whose header equals the
                            // resource text APPM.k3204. If no item matches, the menu is built but
                            // never added to main_menu.
                            foreach (MenuItem _item2_ in this.main_menu.Items)
                            {
                                if (_item2_.Header.ToString() == Func.GetResource("APPM.k3204", "").ToString())  //程式
                                {
                                    int index = this.main_menu.Items.IndexOf(_item2_);
                                    this.main_menu.Items.Insert(index, _item);
                                    break;
                                }
                            }
                        }
                        else if (line.StartsWith("\u3000"))
                        {
                            // Sub-items are attached to the menu tree only; dict_custom_menu does
                            // not record them.
                            if (_item2 != null)
                            {
                                string menu_header = line.Replace("\u3000", "").Trim();
                                MenuItem sub_item = new MenuItem();
                                sub_item.Header = menu_header;
                                sub_item.Tag = menu_header;
                                sub_item.Click += item_Click;
                                _item2.Items.Add(sub_item);
                            }
                        }
                        else
                        {
                            // Plain lines before any title are skipped. Each plain item stores its
                            // header in Tag and routes its click to item_Click.
                            if (_title == "" || _item == null) continue;
                            string menu_header = line.Trim();
                            _item2 = new MenuItem();
                            _item2.Header = menu_header;
                            _item2.Tag = menu_header;
                            _item2.Click += item_Click;
                            _item.Items.Add(_item2);
                            // Always true after a title line, because that line has just created
                            // the list for _title.
                            if (dict_custom_menu.ContainsKey(_title))
                            {
                                dict_custom_menu[_title].Add(_item2);
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills FavoriteApps from favorite_apps.txt, falling back to defaults when the file is
        /// missing or empty. It then drops names whose app folder has no AppInfo.xml, so it needs
        /// AppFilesPath from LoadProperties.
        /// </summary>
        private void ReadFavoriteApps()
        {
            try
            {
                string fileFavoriteApps = Prop.AppGlobalRootPath + "favorite_apps.txt";

                if (File.Exists(fileFavoriteApps))
                {
                    StreamReader reader = new StreamReader(fileFavoriteApps);
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line != "")
                        {
                            // Each comma-separated entry may carry extra ';' fields. Only the part
                            // before the first ';' is kept, so "VS-Replicate;1;0" adds
                            // "VS-Replicate".
                            foreach (string s1 in line.Split(','))
                            {
                                //"VS-Replicate"
                                //"VS-Replicate;1;0"
                                string[] s2 = s1.Split(';');
                                FavoriteApps.Add(s2[0]);
                            }
                        }
                    }
                    reader.Close();

                    // A file that exists but produces no names falls back to FavoriteAppsDefault,
                    // parsed the same way.
                    if(FavoriteApps.Count == 0)
                    {
                        string defValue = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "").ToString();
                        if(defValue != "")
                        {
                            foreach (string s1 in defValue.Split(','))
                            {
                                //"VS-Replicate"
                                //"VS-Replicate;1;0"
                                string[] s2 = s1.Split(';');
                                FavoriteApps.Add(s2[0]);
                            }
                        }
                    }
                }
                else
                {
                    // A missing file uses the same FavoriteAppsDefault parsing as an empty one.
                    string defValue = Func.GetAppGlobalPermanentData("FavoriteAppsDefault", "").ToString();
                    if (defValue != "")
                    {
                        foreach (string s1 in defValue.Split(','))
                        {
                            //"VS-Replicate"
                            //"VS-Replicate;1;0"
                            string[] s2 = s1.Split(';');
                            FavoriteApps.Add(s2[0]);
                        }
                    }
                }

                #region handling default favorite apps
                // A second default source, DefaultFavoriteApps, is tried only when both earlier
                // sources gave nothing. Its blank entries are skipped.
                if (FavoriteApps.Count == 0)
                {
                    string[] DefaultFavoriteApps = Func.GetAppGlobalPermanentData("DefaultFavoriteApps", "").Split(',');
                    foreach (string s in DefaultFavoriteApps)
                    {
                        if (s.Trim() != "") FavoriteApps.Add(s);
                    }
                }

                // The loop runs over a copy because FavoriteApps is changed inside it. Removing
                // from a collection while enumerating it directly would throw.
                List<string> RemoveFavoriteAppsFromNoExisting = new List<string>(FavoriteApps.Cast<string>());
                foreach (string s in RemoveFavoriteAppsFromNoExisting)
                {
                    if (!File.Exists(AppFilesPath + s + "\\AppInfo.xml"))
                    {
                        FavoriteApps.Remove(s);
                    }
                }
                #endregion handling default favorite apps
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sizes the notification popup to the full work-area height and to notify_message_width.
        /// It picks left or right placement from GetMenuDropAlignment and offsets the popup to the
        /// right edge of the primary screen.
        /// </summary>
        private void notifyWin_Opened(object sender, EventArgs e)
        {
            try
            {
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double screeHeight = SystemParameters.WorkArea.Height;

                notifyWin.Height = screeHeight;
                notifyWin.Width = notify_message_width;
                // Placement is Left only when the alignment value is exactly "0"; any other value,
                // including empty, gives Right.
                if (GetMenuDropAlignment() == "0")
                {
                    notifyWin.Placement = PlacementMode.Left;
                }
                else
                {
                    notifyWin.Placement = PlacementMode.Right;
                }
                // The offset is measured from the placement target, set one pixel short of the
                // primary screen's width.
                notifyWin.HorizontalOffset = screenWidth - 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When ProxyEnabled is "1", copies the proxy settings into the static WebModules.WebProxy
        /// fields and also installs them as WebRequest.DefaultWebProxy.
        /// </summary>
        public static void SetProxy()
        {
            try
            {
                if (Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1")
                {
                    WebModules.WebProxy.m_proxyServer = Func.GetAppCommonProperty("ProxyServer", "").ToString();
                    WebModules.WebProxy.m_proxyPort = Func.GetAppCommonProperty("ProxyPort", "").ToString();
                    WebModules.WebProxy.m_proxyUserName = Func.GetAppCommonProperty("ProxyUserName", "").ToString();
                    WebModules.WebProxy.m_proxyPassword = Func.GetAppCommonProperty("ProxyPassword", "").ToString();
                    WebModules.WebProxy.m_proxyEnabled = true;

                    string address = Func.GetAppCommonProperty("ProxyServer", "").ToString();
                    int port = 0;
                    // An unparsable or empty port leaves 0, and the proxy is still built with that
                    // port.
                    int.TryParse(Func.GetAppCommonProperty("ProxyPort", "").ToString(), out port);
                    WebProxy myproxy = new WebProxy(address, port);
                    ICredentials cred = new NetworkCredential(Func.GetAppCommonProperty("ProxyUserName", "").ToString(), Func.GetAppCommonProperty("ProxyPassword", "").ToString());
                    myproxy.Credentials = cred;
                    // Setting the process-wide default proxy affects later WebRequest calls that
                    // do not set a proxy of their own.
                    WebRequest.DefaultWebProxy = myproxy;

                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetProxy] ProxyEnabled=1 address=" + Func.GetAppCommonProperty("ProxyServer", "").ToString() + " port=" + Func.GetAppCommonProperty("ProxyPort", "").ToString());
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[SetProxy] ProxyEnabled = 0");
                    // The disabled branch only clears the flag; it leaves
                    // WebRequest.DefaultWebProxy as it was.
                    WebModules.WebProxy.m_proxyEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Callback with a state argument, as used by a timer. It applies only the newest pending
        /// report string, rebuilds the per-broker order and fill dictionaries from it, and pushes
        /// the totals to the floating-mode data.
        /// </summary>
        private void PopReportCount(object state)
        {
            try
            {
                // The timer is disposed at the start of the callback, so each arming produces one
                // run.
                if (PopReportCountTimer != null)
                {
                    PopReportCountTimer.Dispose();
                    PopReportCountTimer = null;
                }

                if (reportCount_stack.Count > 0)
                {
                    // Only the most recently pushed report is used. Clearing the stack discards
                    // older ones, and clearing the dictionaries means they show only this report.
                    string reportCount = reportCount_stack.Pop();

                    reportCount_stack.Clear();
                    dict_orderCount.Clear();
                    dict_fillCount.Clear();

                    int oCount = 0, fCount = 0;

                    // Reports are ';'-separated entries of the form ID:order,fill. For
                    // "AB-x-01:5,3;CD-02:2,1", the order total is 7 and the fill total is 4.
                    foreach (string s in reportCount.Trim().Split(';'))
                    {
                        if(s.Trim().Length > 0)
                        {
                            string[] broker_order = s.Split(':');
                            if (broker_order.Length > 1)
                            {
                                string brokerID = broker_order[0];
                                string order_fill = broker_order[1];
                                string pre = "", server = "", broker = "";
                                // For an ID with a '-', the part before the first '-' is mapped
                                // through dict_broker_name (or kept as it is) and the part after
                                // the last '-' is the server. "AB-x-01" becomes "<name of AB> 01".
                                // An ID without a '-' is used unchanged.
                                string[] items = brokerID.Split('-');
                                if (items.Length > 1)
                                {
                                    pre = items[0];
                                    if (APPManager.SystemManager.TradeAccount.dict_broker_name.ContainsKey(pre))
                                    {
                                        broker = SystemManager.TradeAccount.dict_broker_name[pre];
                                    }
                                    else broker = pre;
                                    server = items[items.Length - 1];
                                }
                                if(broker != "" && server != "")
                                {
                                    brokerID = broker + " " + server;
                                }
                                string[] items2 = order_fill.Split(',');
                                if (items2.Length > 1)
                                {
                                    int order = 0, fill = 0;
                                    // An unparsable count is stored as 0 for that broker and adds
                                    // nothing to the totals. Entries without a ',' are skipped
                                    // entirely.
                                    if (int.TryParse(items2[0], out order))
                                    {
                                        oCount += order;
                                        dict_orderCount[brokerID] = order;
                                    }
                                    else dict_orderCount[brokerID] = 0;
                                    if (int.TryParse(items2[1], out fill))
                                    {
                                        fCount += fill;
                                        dict_fillCount[brokerID] = fill;
                                    }
                                    else dict_fillCount[brokerID] = 0;
                                }
                            }
                        }
                    }
                    // Totals are pushed only when floatingModeData exists; the dictionaries are
                    // updated either way.
                    if(FloatingModeUserControl.floatingModeData != null)
                    {
                        FloatingModeUserControl.floatingModeData.OrderCount = oCount;
                        FloatingModeUserControl.floatingModeData.FillCount = fCount;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

#endregion procedure
    }
}
