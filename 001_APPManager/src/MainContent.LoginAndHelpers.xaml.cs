/*
 * Member login, post-login setup, page switching, tray messages, and the version, zip, layout and
 * update helpers of MainContent. TCoreLogin hashes the password and calls memberAPI.Login. A
 * positive result leads to AfterTCoreLogin, which sets login_id, enables the tray menu, loads
 * menus and tabs once, shows the main window and starts appIdListTimer and updateTimer. Layouts
 * round-trip through AppLayout_<name>.txt: SaveAppLayout writes one line per running app in
 * dict_pid_appid, and LoadAppLayout runs each listed installed app with that placement. Update
 * helpers share hash_update_app, update_queue and hash_waitToExec_app with the topic handlers, and
 * work from other threads is posted to the Dispatcher.
 */
using APPManager.Download;
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯：登入、頁面、系統列訊息、版本與檔案工具
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region log in
        /// <summary>
        /// 會員登入：密碼以 Base64(MD5) 交給會員 API。成功則進入登入後的狀態，
        /// 失敗由 ShowMainWindow 顯示登入失敗並重新啟用登入按鈕。
        /// 以記住的密碼登入時 (系統設定「記住密碼」) 傳入記下的 MemberPwd (Base64 MD5) 與 MemberPwd2 ("ice:...")。
        /// </summary>
        public int TCoreLogin(string id, string password, string rememberedMD5 = null, string rememberedIce = "")
        {
            // Login and register are turned off before the blocking memberAPI.Login call, so the
            // buttons stay inactive for the whole attempt. This method never sets either flag back
            // to true.
            Common.loginData.LoginEnable = false;
            Common.loginData.RegisterEnable = false;
            Common.loginData.Id = id;
            if (loginWin != null)
                loginWin.Hide();
            // A remembered hash is used as given. Otherwise the password's UTF-8 bytes are hashed
            // with MD5 and Base64-encoded: the 16-byte digest always becomes a 24-character string
            // ending in "==".
            Common.pwd_md5 = rememberedMD5 ?? Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
            // With a remembered hash, the stored ice value is used with its "ice:" marker removed.
            // Otherwise each password char is cast unchecked to sbyte, which keeps only its low 8
            // bits, so 'é' (233) becomes -23 and '中' (0x4E2D) becomes 45. Each value goes through
            // memberAPI.IceEncode and the results are joined with '|'.
            Common.pwd_ice = rememberedMD5 != null ? rememberedIce.Replace("ice:", "") : string.Join("|", password.Select(c => memberAPI.IceEncode(unchecked((sbyte)c))));
            // A result above zero means success. Zero or a negative value is a failure code, and
            // its absolute value picks the error text below.
            int ret = memberAPI.Login(id, Common.pwd_md5);
            Func.SystemLogger(Define.LogStatus.INFO, this, "[TCoreLogin] id=" + id + " ret=" + ret.ToString());
            if (ret > 0)
            {
                AfterTCoreLogin(id);
            }
            else
            {
                // The hash is cleared on failure, so pwd_md5 only keeps a value that
                // memberAPI.Login accepted.
                Common.pwd_md5 = "";
                ShowMainWindow(false);
                // The key is "ErrorMsg.k" plus the negated code padded to two digits. ret -3 gives
                // ErrorMsg.k03, ret 0 gives ErrorMsg.k00, and ret -123 gives ErrorMsg.k123. A
                // missing key falls back to the k00 text, and then to "Login fail".
                Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k" + (-ret).ToString("00"), Func.GetResource("ErrorMsg.k00", "Login fail")).ToString();
                if (loginWin != null)
                    loginWin.Show();
            }
            // The raw Login code is returned, so callers can tell success (>0) from the specific
            // failure.
            return ret;
        }

        /// <summary>登入後：記下帳號、開啟系統列選單、載入應用程式清單與自訂選單、顯示主視窗</summary>
        private void AfterTCoreLogin(string id)
        {
            // login_id is set first because later steps read it: the status bar and floating mode
            // labels, and LoadAppsIdFromServer, which requests nothing while it is empty.
            login_id = id;
            islogined = true;
            isInit = true;
            IsVisible = "1";
            Common.loginData.ErrMsg = "";
            if (loginWin != null)
            {
                loginWin.Hide();
            }
            loginMenuItem.Text = Func.GetResource("APPM.k3201.06", "Log out").ToString();
            // Every item in the tray context menu is enabled once a login succeeds.
            foreach (System.Windows.Forms.ToolStripItem item in m_notifyIcon.ContextMenuStrip.Items)
            {
                item.Enabled = true;
            }
            if (StatusBar.self != null)
            {
                StatusBar.self.ChangeLoginID(login_id);
            }
            if (FloatingModeUserControl.self != null)
            {
                FloatingModeUserControl.self.ChangeLoginID(login_id);
            }
            // The custom menu, favorites and system setting tabs load only while still empty, so a
            // later login in the same process keeps what the first login loaded.
            if (dict_custom_menu.Count == 0)
            {
                ReadCustomMenu();
            }
            if (FavoriteApps.Count == 0)
            {
                ReadFavoriteApps();
            }
            if (page8.tabControl.Items.Count == 0)
            {
                AddSystemSetting();
            }
            SendBrokerListUrlDomain();
            ConnectSettingAPIs();
            DoLock();
            ShowMainWindow(false);
            RestoreOpenApps();
            // The app list timer fires at once (due time 0) and then every appIdListTimerStartTime
            // ms. updateTimer waits timerStartTime before its first tick and then repeats at that
            // interval.
            isFirstLoadDefaultAppLayout = true;
            appIdListTimer.Change(0, appIdListTimerStartTime);
            updateTimer.Change(timerStartTime, timerStartTime);
        }

        /// <summary>應用程式清單：向伺服器 (ServerURL + "AppList") 以非同步要求取回，FinishWebRequest 處理回應</summary>
        private void LoadAppsIdFromServer(object state)
        {
            try
            {
                // No request is made before a login has set login_id.
                if (login_id == "")
                    return;
                // ID and REGION are URL-escaped, and LANG is appended as url_locale holds it. For
                // example, login_id "a b" is sent as ID=a%20b.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerURL + "AppList?ID=" + Uri.EscapeDataString(login_id) + "&LANG=" + url_locale + "&REGION=" + Uri.EscapeDataString(AppRegions));
                if (m_proxy != null)
                    request.Proxy = m_proxy;
                // The timeout in milliseconds comes from the common property
                // WebRequestHelper_TimeOut2 and defaults to 5000. A non-numeric value makes
                // Convert.ToInt32 throw, which lands in the catch below.
                request.Timeout = Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut2", "5000"));
                // Asking for gzip means the response body handled by FinishWebRequest may arrive
                // compressed.
                request.Headers.Add("Accept-Encoding", "gzip");
                // The request travels inside a WebRequestState, so FinishWebRequest can get it
                // back from the async result.
                WebRequestState requestState = new WebRequestState();
                requestState.request = request;
                request.BeginGetResponse(new AsyncCallback(FinishWebRequest), requestState);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // After any failure the app store server URL is switched. A positive result
                // retries the list after 1000 ms and then at the normal period. Otherwise the
                // timer is left as it was.
                if (SwitchAppStoreServerUrl() > 0)
                    appIdListTimer.Change(1000, appIdListTimerStartTime);
            }
        }

        /// <summary>啟動前先以快取的應用程式清單 (PermanentData AppIdList) 建立強制更新清單</summary>
        private static void PreLoadAppsIdFromServer()
        {
            // dict_force_update is replaced with an empty dictionary on every call, even when no
            // cache exists.
            dict_force_update = new Dictionary<string, string>();
            string cache = Func.GetAppPermanentData("AppIdList", "");
            // An empty or whitespace-only cache, or no MainContent instance yet, leaves the
            // force-update list empty.
            if (cache.Trim() == "" || self == null)
                return;
            // The parse is posted at Background priority, so it waits for pending UI work. It is
            // then handed to a pool thread, so the JSON work does not run on the UI thread.
            self.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                ThreadPool.QueueUserWorkItem(delegate { self.UpdateAppListFromJsonString(cache, true, ""); });
            }));
        }
        #endregion

        #region pages
        /// <summary>
        /// 顯示頁面：1 應用程式商店，2 已安裝的應用程式，3 系統設定 (第 subPage 頁)，4 報價連線，5 元件設定。
        /// 兩個字串參數保留給呼叫端 (皆傳空字串)。
        /// </summary>
        public void ShowPage(int page, int subPage, string param1 = "", string param2 = "")
        {
            try
            {
                // An unknown page number changes no content, but still reaches
                // EnableBackButton(false).
                switch (page)
                {
                    case 1:
                        // With MainWindowPostfix "4" the store opens in its own window, and
                        // page1_3 is set as its content only the first time. Any other postfix
                        // puts page1 into the main content.
                        if (MainWindowPostfix == "4")
                        {
                            if (appStoreWin.Context.Content == null)
                                appStoreWin.Context.Content = page1_3;
                            appStoreWin.Show();
                            appStoreWin.Activate();
                        }
                        else
                        {
                            Context.Content = page1;
                        }
                        break;
                    case 2:
                        Context.Content = AppManagement.self;
                        break;
                    case 3:
                        Context.Content = page8;
                        page8.ShowPage(subPage);
                        break;
                    case 4:
                        Context.Content = page4;
                        break;
                    // Page 5 shows the same page8 as page 3, but always its sub page 3. The
                    // subPage argument is ignored here.
                    case 5:
                        Context.Content = page8;
                        page8.ShowPage(3);
                        break;
                }
                // Every successful switch turns the back button off.
                EnableBackButton(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>應用程式資訊頁</summary>
        private void ShowAppInfoPage(string appId)
        {
            // Only apps in list_appListItemBig2 have an info page. An unknown id does nothing.
            AppListItem item = list_appListItemBig2.FirstOrDefault(o => o.appId == appId);
            if (item == null)
                return;
            item.GoToInfoPage();
        }

        /// <summary>主視窗變暗 (開啟對話框時)</summary>
        public static void GrayWindow(bool isGray)
        {
            // 0.6 opacity while gray and fully opaque otherwise. There is no effect before
            // Prop.MainWindow exists.
            if (Prop.MainWindow != null)
                Prop.MainWindow.Opacity = isGray ? 0.6 : 1.0;
        }

        /// <summary>
        /// btn11 opens page 5 with sub page 1. btn12 is routed through menu_Click as
        /// menu_connections. Any other sender is treated as a click on menu_systemUpdate.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btn11)
                ShowPage(5, 1);
            else if (sender == btn12)
                menu_Click(menu_connections, e);
            else
                menu_Click(menu_systemUpdate, e);
        }

        /// <summary>拖曳自訂標題列移動主視窗</summary>
        private void borderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down, so the pressed state is
            // checked first.
            if (e.ButtonState == MouseButtonState.Pressed)
                Application.Current.MainWindow.DragMove();
        }

        /// <summary>
        /// The bounds cover the whole virtual screen across all monitors. Right is left plus width
        /// and bottom is top plus height, so left -1920 with width 3840 gives right 1920.
        /// </summary>
        private static void GetAllWorkingArea()
        {
            workingArea_left = SystemParameters.VirtualScreenLeft;
            workingArea_top = SystemParameters.VirtualScreenTop;
            workingArea_right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            workingArea_bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
        }
        #endregion

        #region settings read at start
        /// <summary>交易認證伺服器：所在地區 (TACRegion) 與其伺服器</summary>
        private static void SetTACServer()
        {
            // TACRegion is stored even when empty. The server is passed to the member API only
            // when it is set and memberAPI exists.
            TACRegion = Func.GetAppGlobalPermanentData("TACRegion", "");
            string server = Func.GetAppGlobalPermanentData("TACServer", "");
            if (server != "" && memberAPI != null)
                memberAPI.SetGeneralService("TACServer", server);
        }

        /// <summary>地區：使用者設定 Region，否則全域設定 Region</summary>
        private static void GetRegion()
        {
            // The common property Region wins, the global permanent Region is the fallback, and
            // the result is empty when neither is set.
            region = Func.GetAppCommonProperty("Region", Func.GetAppGlobalPermanentData("Region", "")).ToString();
        }

        /// <summary>記錄 .NET Framework 版本 (登錄檔 Release)</summary>
        private static void GetNETVersionFromRegistry()
        {
            // Registry.GetValue returns null when the v4 Full key or its Release value is missing,
            // and netRelease then becomes an empty string. netVersion is the running CLR version.
            object release = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\", "Release", null);
            netRelease = (release ?? "").ToString();
            netVersion = Environment.Version.ToString();
            Func.SystemLogger(Define.LogStatus.INFO, null, "[GetNETVersionFromRegistry] Release=" + (release ?? "").ToString());
        }

        /// <summary>連線類型：全域設定 SessionType (SIM 為模擬)</summary>
        private static void CheckSessionType()
        {
            SessionType = Func.GetAppGlobalPermanentData("SessionType", "");
        }

        /// <summary>遠端桌面連線中</summary>
        private static bool CheckRemoteDesktop()
        {
            // True when the process runs in a Terminal Services (remote desktop) session.
            return System.Windows.Forms.SystemInformation.TerminalServerSession;
        }

        private static void ShowNotifyIconBalloon()
        {
            // A 3000 ms balloon. It is skipped before the tray icon has been created.
            if (m_notifyIcon != null)
                m_notifyIcon.ShowBalloonTip(3000, Func.GetResource("App.Name", "APP Manager").ToString(), Func.GetResource("APPM.k806", "Running in the system tray").ToString(), System.Windows.Forms.ToolTipIcon.Info);
        }
        #endregion

        #region system tray messages
        /// <summary>
        /// 系統列訊息：氣球提示、訊息面板一筆、系統訊息紀錄一行。appId 與 ver 為更新提示時，
        /// 關閉該筆訊息即記下已提示的版本 (alertAppid)。
        /// </summary>
        public void ShowSystemTrayMessage(string title, string msg, string url = "", string appId = "", string ver = "", bool isNewApp = false, int msgType = 0, int msgCode = 0, string brokerName = "", string loginId = "", string date = "", string time = "", bool disableNewAnn = true)
        {
            // Calls from other threads re-post themselves with the same arguments, so the body
            // below always runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ShowSystemTrayMessage(title, msg, url, appId, ver, isNewApp, msgType, msgCode, brokerName, loginId, date, time, disableNewAnn)));
                return;
            }
            try
            {
                // The balloon needs a visible tray icon, but the message panel entry and the log
                // row are added either way.
                if (m_notifyIcon != null && m_notifyIcon.Visible)
                    m_notifyIcon.ShowBalloonTip(SystemTrayMessageTimeout, title, msg, System.Windows.Forms.ToolTipIcon.Info);
                messageBoxContainer.AddMessage(title, msg, url, appId, ver);
                // The version goes into alertAppid only when both appId and ver are non-empty, and
                // it replaces any earlier version stored for that app.
                if (appId != "" && ver != "")
                    alertAppid[appId] = ver;
                // The log row is written on a pool thread. The list order is broker, login,
                // message, type, code, date, time, title.
                ThreadPool.QueueUserWorkItem(WriteSystemMessageLogCallBack, new List<string> { brokerName, loginId, msg, msgType.ToString(), msgCode.ToString(), date, time, title });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>系統列圖示：有更新時換成更新圖示 (Images\systemtray_update.ico)</summary>
        public void ChangeSystemTrayIcon(bool hasUpdate)
        {
            if (m_notifyIcon == null)
                return;
            // The update icon is applied only if its file exists, so hasUpdate true without the
            // file keeps the current icon. hasUpdate false restores the executable's own icon.
            string icon = Prop.AppDictionariesRPath + "Images\\systemtray_update.ico";
            if (hasUpdate && File.Exists(Func.LocalPath(icon)))
                m_notifyIcon.Icon = new System.Drawing.Icon(Func.LocalPath(icon));
            else if (!hasUpdate)
                m_notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>以瀏覽器開啟網頁 (isDialog 時以對話框顯示於 owner 之上)</summary>
        public void ShowWebPage(Window owner, string url, bool isDialog, bool isTopmost = false)
        {
            // Null or empty URLs open nothing. new Uri throws for a relative or malformed URL, and
            // nothing here catches it.
            if (string.IsNullOrEmpty(url))
                return;
            Window win = new Window { Title = url, Width = 900, Height = 700, Topmost = isTopmost, Content = new WebBrowser() };
            ((WebBrowser)win.Content).Navigate(new Uri(url));
            // An owner is set only once it is loaded, because WPF refuses an owner window that has
            // not been shown yet.
            if (owner != null && owner.IsLoaded)
                win.Owner = owner;
            if (isDialog)
                win.ShowDialog();
            else
                win.Show();
        }
        #endregion

        #region versions, files
        /// <summary>伺服器版本與本機版本不同 (以點分隔的數字逐段比較，缺少的段視為 0)：伺服器版本為準，不同即更新</summary>
        public static bool CompareVersion(string server, string local)
        {
            // Any difference counts as an update, older as well as newer. Server "1.2" against
            // local "1.10" compares 2 with 10, gives -1, and the result is still true.
            return CompareVersionParts(server, local) != 0;
        }

        /// <summary>強制更新版本 fver 高於目前版本 ver</summary>
        public static bool CompareVersion2(string fver, string ver)
        {
            // True only when fver is strictly newer. "2.0.1" against "2.0" compares 1 with the
            // missing part 0 and returns true, while equal versions return false.
            return CompareVersionParts(fver, ver) > 0;
        }

        /// <summary>
        /// Returns 1 when a is newer, -1 when b is newer and 0 when they are equal, comparing the
        /// dot-separated parts as numbers from left to right.
        /// </summary>
        private static int CompareVersionParts(string a, string b)
        {
            // A null version becomes an empty string, which splits into one empty part that counts
            // as 0.
            string[] va = (a ?? "").Trim().Split('.');
            string[] vb = (b ?? "").Trim().Split('.');
            // The loop runs over the longer part count. A missing part, or one that fails to
            // parse, stays 0 because TryParse leaves 0 on failure. So "1.2" equals "1.2.0", and
            // "1.2a" equals "1.0".
            for (int i = 0; i < Math.Max(va.Length, vb.Length); i++)
            {
                long x = 0, y = 0;
                if (i < va.Length) long.TryParse(va[i], out x);
                if (i < vb.Length) long.TryParse(vb[i], out y);
                // The first differing part decides. "1.10" against "1.9" returns 1 because 10 > 9
                // as numbers, not as text.
                if (x != y)
                    return x > y ? 1 : -1;
            }
            return 0;
        }

        /// <summary>解壓縮 zip 至資料夾 (檔名以 encoding 解讀)</summary>
        public static bool UnZip(string zipFile, string targetDir, Encoding encoding)
        {
            try
            {
                // Entry names are decoded with the given encoding. leaveOpen is false, so the file
                // stream is closed together with the archive.
                using (ZipArchive zip = new ZipArchive(File.OpenRead(zipFile), ZipArchiveMode.Read, false, encoding))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Each entry is resolved to a full path under targetDir. Entries for which
                        // IsPathUnderFolder returns false are skipped without error.
                        string path = Path.GetFullPath(Path.Combine(targetDir, entry.FullName));
                        if (!IsPathUnderFolder(targetDir, path))
                            continue;
                        // Names ending in a slash or backslash are folder entries and only create
                        // the folder.
                        if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        // Parent folders are created before each file is extracted, and existing
                        // files are overwritten.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                // Any exception stops extraction midway and returns false. Files that were already
                // extracted stay on disk.
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[UnZip] " + zipFile + " " + ex.Message);
                return false;
            }
        }

        /// <summary>複製資料夾內容至目的資料夾 (含子資料夾)</summary>
        public static void CopyTo(DirectoryInfo source, string targetDir, bool overwrite)
        {
            // Files are copied first, then each subfolder is copied recursively. With overwrite
            // false, an existing target file makes FileInfo.CopyTo throw.
            Directory.CreateDirectory(targetDir);
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(targetDir, file.Name), overwrite);
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyTo(dir, Path.Combine(targetDir, dir.Name), overwrite);
        }

        /// <summary>備份 update.xml (update.xml.bak)，線上檢查失敗時以 RestoreUpdateXml 還原</summary>
        public static void BackUpdateXml(string updateXml)
        {
            try
            {
                // The backup always replaces an earlier .bak. Failures are only logged.
                File.Copy(updateXml, updateXml + ".bak", true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[BackUpdateXml] " + ex.Message);
            }
        }

        public static void RestoreUpdateXml()
        {
            try
            {
                string updateXml = Prop.AppRootPath + "update.xml";
                if (File.Exists(updateXml + ".bak"))
                    File.Copy(updateXml + ".bak", updateXml, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[RestoreUpdateXml] " + ex.Message);
            }
        }

        /// <summary>刪除資料夾內以 id 開頭的更新壓縮檔</summary>
        public void DeleteZipFile(string folder, string id)
        {
            if (!Directory.Exists(folder))
                return;
            // The pattern is "<id>.*.zip", so for id "A1" a file named "A1.2.0.zip" is deleted. A
            // missing folder is ignored.
            foreach (FileInfo fi in new DirectoryInfo(folder).GetFiles(id + ".*.zip"))
                fi.Delete();
        }
        #endregion

        #region apps
        /// <summary>執行等待中的應用程式 (更新或安裝完成者)</summary>
        private void App_ExecApp()
        {
            // The keys are copied to a list first, because entries are removed inside the loop.
            foreach (string appId in hash_waitToExec_app.Keys.Cast<string>().ToList())
            {
                AppListItemSmall item = list_appListItemSmall.FirstOrDefault(o => o.appId == appId);
                // Apps that are unknown, still updating, or missing AppInfo.xml stay queued for a
                // later call.
                if (item == null || item.isUpdateing || !File.Exists(AppFilesPath + appId + "\\AppInfo.xml"))
                    continue;
                hash_waitToExec_app.Remove(appId);
                ExecuteApp(item.ExeFileName, appId, item.cate, "", item.appName);
            }
        }

        /// <summary>安裝完成的應用程式 (LoadApp) 若在等待執行清單中即執行</summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType type, object data, object group)
        {
            // Only the LoadApp group makes the waiting apps retry, and the retry is posted to the
            // UI thread.
            if (group != null && group.ToString() == "LoadApp")
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(App_ExecApp));
        }

        private void App_ShowAppStore()
        {
            // Page 1 is the app store. Depending on MainWindowPostfix it opens in its own window
            // or in the main content.
            ShowPage(1, 1, "", "");
        }

        /// <summary>以 runas 參數執行應用程式 (參數 p 傳給應用程式)</summary>
        private void ExecRunAsApp(string appId, string p, bool disOldVersion)
        {
            AppListItemSmall item = list_appListItemSmall.FirstOrDefault(o => o.appId == appId);
            if (item == null)
                return;
            // When disOldVersion is set and an update is pending, p is queued in
            // hash_waitToExec_app and DoUpdate starts instead of running the old version.
            // App_ExecApp then runs the app once the update is done.
            if (disOldVersion && hash_update_app.ContainsKey(appId))
            {
                hash_waitToExec_app[appId] = p;
                item.DoUpdate(null, 2, false, true, false, true);
                return;
            }
            // run_as_appid keeps the id of the last app started through this run-as path.
            run_as_appid = appId;
            ExecuteApp(item.ExeFileName, appId, item.cate, "", item.appName, false, item.forceUpdate, true, null, null, "", p);
        }

        /// <summary>重新下載 AppInfo.xml 損壞的應用程式</summary>
        private void ReDownloadErrorApp(string appId)
        {
            AppListItemSmall item = list_appListItemSmall.FirstOrDefault(o => o.appId == appId);
            // Unknown ids are ignored.
            if (item != null)
                item.DoUpdate(null, 2, false, false, false, true);
        }

        /// <summary>執行前把版面 (WorkSpace\版面\appId) 的設定檔複製到應用程式的使用者資料夾</summary>
        private void UpdateXPL(string appId, string layoutName)
        {
            try
            {
                // An empty layout name copies nothing.
                if (layoutName == "")
                    return;
                DirectoryInfo users = new DirectoryInfo(Prop.AppUsersRootPath);
                // The source is <parent of AppUsersRootPath>\WorkSpace\<layout>\<appId>. It is
                // copied with overwrite onto <parent>\<appId>, and a missing source copies
                // nothing.
                DirectoryInfo source = new DirectoryInfo(users.Parent.FullName + "\\WorkSpace\\" + layoutName + "\\" + appId);
                if (source.Exists)
                    CopyTo(source, users.Parent.FullName + "\\" + appId, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>預設版面 (DefaultLayout，否則 Default)</summary>
        private void LoadDefaultAppLayout()
        {
            // The order is the common property DefaultLayout, then the global permanent value,
            // then "Default".
            string layoutName = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
            if (layoutName == "")
                layoutName = Func.GetAppGlobalPermanentData("DefaultLayout", "Default");
            LoadAppLayout(layoutName);
        }

        /// <summary>版面：AppLayout_版面.txt 每行 appId,左,上,右,下,狀態，已安裝的應用程式依序執行並還原位置</summary>
        public void LoadAppLayout(string layoutName)
        {
            string file = Func.LocalPath(Prop.AppRootPath + "AppLayout_" + layoutName + ".txt");
            if (!File.Exists(file))
                return;
            // Each line is "appId,x,y,width,height,status" as SaveAppLayout writes it. Lines for
            // apps missing from list_appListItemSmall or without AppInfo.xml are skipped.
            foreach (string line in File.ReadAllLines(file))
            {
                string[] v = line.Split(',');
                AppListItemSmall item = list_appListItemSmall.FirstOrDefault(o => o.appId == v[0]);
                if (item == null || !File.Exists(AppFilesPath + v[0] + "\\AppInfo.xml"))
                    continue;
                layout_appid app = null;
                int x, y, w, h, s;
                // With fewer than six fields, or any field that does not parse, app stays null and
                // the app runs without a saved position. For example, a line "A1" alone does this.
                if (v.Length > 5 && int.TryParse(v[1], out x) && int.TryParse(v[2], out y) && int.TryParse(v[3], out w) && int.TryParse(v[4], out h) && int.TryParse(v[5], out s))
                    app = new layout_appid { x = x, y = y, width = w, height = h, status = s };
                // A duplicate line replaces the stored placement for that id, but adds the id to
                // layout_list_app again and runs the app again.
                hash_layout_appid[v[0]] = app;
                layout_list_app.Add(v[0]);
                ExecuteApp(item.ExeFileName, item.appId, item.cate, "", item.appName, false, item.forceUpdate, true, app, null, "", "", true, true, layoutName);
            }
        }

        /// <summary>記下執行中的應用程式與其主視窗位置 (AppLayout_版面.txt)</summary>
        public void SaveAppLayout(string layoutName)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<int, string> pid in dict_pid_appid.ToList())
            {
                try
                {
                    // GetProcessById throws ArgumentException for a process that has exited. The
                    // catch skips it, so that process writes no line.
                    Process process = Process.GetProcessById(pid.Key);
                    WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
                    // GetWindowPlacement needs length set to the struct size before the call.
                    placement.length = System.Runtime.InteropServices.Marshal.SizeOf(placement);
                    if (process.MainWindowHandle != IntPtr.Zero && GetWindowPlacement(process.MainWindowHandle, ref placement))
                    {
                        // The fields are written in the order LoadAppLayout reads them. r.X 100,
                        // r.Y 50, Width 800, Height 600 and showCmd 1 for app A1 give the line
                        // "A1,100,50,800,600,1".
                        System.Drawing.Rectangle r = placement.rcNormalPosition;
                        lines.Add(pid.Value + "," + r.X + "," + r.Y + "," + r.Width + "," + r.Height + "," + placement.showCmd);
                    }
                    else
                    {
                        // With no main window, or no placement, only the app id is written.
                        // LoadAppLayout then runs that app without a position.
                        lines.Add(pid.Value);
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            // The file is rewritten whole, so saving while no app runs leaves an empty layout.
            File.WriteAllLines(Func.LocalPath(Prop.AppRootPath + "AppLayout_" + layoutName + ".txt"), lines);
            // The layout menu is rebuilt afterwards on the UI thread, so a new layout name shows
            // up.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(ImportLayouts));
        }

        /// <summary>版面選單：每個 AppLayout_*.txt 一項 (Tag layout)</summary>
        private void ImportLayouts()
        {
            // Only items tagged "layout" are removed and fixed items stay. The list is copied
            // because items are removed during the loop.
            foreach (object o in menu_layout.Items.Cast<object>().ToList())
            {
                MenuItem mi = o as MenuItem;
                if (mi != null && "layout".Equals(mi.Tag))
                    menu_layout.Items.Remove(mi);
            }
            foreach (FileInfo fi in new DirectoryInfo(Prop.AppRootPath).GetFiles("AppLayout_*.txt"))
            {
                // Strips the 10-character "AppLayout_" prefix and the 4-character ".txt" suffix.
                // "AppLayout_Work.txt" has 18 characters and gives Substring(10, 4) = "Work".
                string name = fi.Name.Substring(10, fi.Name.Length - 14);
                // Layouts whose name ends in "_Default" get no menu item.
                if (name.EndsWith("_Default"))
                    continue;
                MenuItem mi = new MenuItem { Header = name, Tag = "layout" };
                mi.Click += menu_Click;
                menu_layout.Items.Add(mi);
            }
        }

        /// <summary>常用應用程式：已安裝者加入工具列</summary>
        private void CheckFavoriteApps()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Nothing happens until AppManagement2 exists. Only favorites that are installed
                // and also present in list_appListItemSmall2 are added.
                if (AppManagement2.self == null)
                    return;
                foreach (string appId in FavoriteApps.ToList())
                {
                    if (File.Exists(AppFilesPath + appId + "\\AppInfo.xml") && list_appListItemSmall2.Any(o => o.appId == appId))
                        AppManagement2.self.AddItem(appId);
                }
            }));
        }

        /// <summary>應用程式排列順序存入 AppItemOrder</summary>
        private void SaveAppItemOrder()
        {
            // Stored as app ids joined with commas, in the current order of list_appListItemBig2.
            Func.SetAppCommonProperty("AppItemOrder", string.Join(",", list_appListItemBig2.Select(o => o.appId)));
        }

        /// <summary>MultiCharts 工具：執行 path (tag 為程式名稱，mode 0 一般)</summary>
        public void ExecMCApp(string path, string tag, int mode)
        {
            // A missing file is ignored without a log entry. The program starts with its own
            // folder as the working directory.
            if (!File.Exists(path))
                return;
            ProcessStartInfo psinfo = new ProcessStartInfo(path);
            psinfo.WorkingDirectory = Path.GetDirectoryName(path);
            Process.Start(psinfo);
            Func.SystemLogger(Define.LogStatus.INFO, this, "[ExecMCApp] " + tag + " " + path);
        }
        #endregion

        #region updates
        /// <summary>檢查應用程式更新 (appId 空字串為全部)：有新版者排入更新佇列</summary>
        private void DoCheckAppUpdate(string appId)
        {
            // Only apps with a pending entry in hash_update_app that are not queued yet are added,
            // so repeated calls create no duplicates. An empty appId covers every app.
            foreach (AppListItemSmall item in list_appListItemSmall)
            {
                if ((appId == "" || item.appId == appId) && hash_update_app.ContainsKey(item.appId) && !update_queue.Contains(item.appId))
                    update_queue.Add(item.appId);
            }
            // CheckUpdateQueue runs even when nothing new was queued.
            CheckUpdateQueue();
        }

        /// <summary>檢查系統更新，背景檢查完成後詢問並更新</summary>
        private void DoCheckSystemUpdate()
        {
            if (CheckSystemUpdateSync.self == null)
                CheckSystemUpdateSync.self = new CheckSystemUpdateSync();
            // The flag is cleared before the check starts. The background thread polls it every
            // 200 ms and posts ShowUpdateDialog to the UI thread once it is set. IsBackground
            // keeps the thread from holding the process open at exit.
            flag_CheckUpdate_0 = false;
            CheckSystemUpdateSync.self.CheckAvailableUpdate();
            new Thread(() =>
            {
                while (!flag_CheckUpdate_0)
                    Thread.Sleep(200);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(CheckSystemUpdateSync.self.ShowUpdateDialog));
            }) { IsBackground = true }.Start();
        }

        /// <summary>定時的系統更新檢查 (登入後)</summary>
        private void DoCheckSystemUpdateTimer(object state)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Timer ticks check only after login and while lockUpdate is empty. The check
                // itself runs on the UI thread.
                if (login_id != "" && lockUpdate.Count == 0)
                    DoCheckSystemUpdate();
            }));
        }

        /// <summary>已有登入的券商帳號時才做更新 (無 TradeAccountAPI 時視為可更新)</summary>
        private bool CheckBroker()
        {
            // Only tests that a member is logged in.
            return login_id != "";
        }

        /// <summary>需要交易密碼時 (NeedTradePassword)，向已登入的券商帳號要求交易密碼</summary>
        private void CheckTradePassword()
        {
            // Runs only when the global setting NeedTradePassword is "1". Each logged-in
            // connection gets one prompt, keyed as "BrokerID-InventorID".
            if (Func.GetAppGlobalPermanentData("NeedTradePassword", "0") != "1")
                return;
            foreach (SystemManager.ConnectionData conn in SystemManager.ConnectionWindow.connDatas_login.ToList())
                ShowTradePasswordWindow(conn.BrokerID + "-" + conn.InventorID);
        }
        #endregion

        #region core topics
        /// <summary>一般查詢的回覆：結果 (ERROR:代碼 為失敗) 以系統列訊息顯示</summary>
        private void HandleGeneralQueryMessage(int lParam, string topic, string param)
        {
            // A null param becomes an empty message.
            string msg = param ?? "";
            if (msg.StartsWith("ERROR:"))
                msg = Func.GetResource("TCoreEventLog.k" + msg.Substring(6).Trim('-'), msg).ToString();
            // Shown on the UI thread, with topic as the balloon title.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                ShowSystemTrayMessage(topic, msg);
            }));
        }

        /// <summary>結算單 (券商帳號)</summary>
        private void App_ShowSettlement(string broker_account)
        {
            ShowSettlementWindow(broker_account);
        }

        private void ShowSettlementWindow(string broker_account)
        {
            SettlementWindow win;
            // One window per broker account is kept in SettlementWindow.dict_win and reused while
            // it is loaded. A missing or closed window is replaced by a new one.
            if (!SettlementWindow.dict_win.TryGetValue(broker_account, out win) || !win.IsLoaded)
                win = new SettlementWindow(broker_account);
            win.Show();
            win.Activate();
        }

        /// <summary>密碼變更後的登出通知</summary>
        private void ShowLogOutWindow()
        {
            // Shown modally and centered on the screen. The call blocks until the dialog is
            // closed.
            DialogWindow w = new DialogWindow(88, true, "", "", true);
            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            w.ShowDialog();
        }

        /// <summary>保證金中心的存取權杖 (會員 API 的 AccessToken)，沒有時為 null</summary>
        private string GetAccessToken()
        {
            // An empty token becomes null. The App_ShowSettlement topic handler treats null as
            // having no token and tries again on its next call.
            string token = memberAPI.GetGeneralService("AccessToken");
            return token == "" ? null : token;
        }
        #endregion
    }
}
