/*
 * Builds the Help panel of the app manager. The constructor reads global permanent settings, the
 * version type and MainContent flags to decide which help entries are visible, then attaches a
 * click handler to each entry. A click opens a URL, a web page inside the app, a dialog, or a
 * remote-desktop helper process. When the helper executable is missing and a per-culture download
 * URL is configured, WebClient downloads it into the app root; the completion callback moves it
 * into its subfolder and launches it. The isDownloading flag, shared between the click handler and
 * that callback, stops a second download while one runs, and the data object feeds the progress
 * bar. On Loaded the panel fills its version texts and tooltips from update.xml and restarts two
 * MainContent timers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;
using I4Framework;
using static I4Framework.Define;
using APPManager.common;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Help.xaml 的互動邏輯
    /// </summary>
    public partial class Help : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed panel; each new Help instance overwrites
        /// it in the constructor.
        /// </summary>
        public static Help self;
        /// <summary>
        /// Bound as the progress bar's DataContext. Client_DownloadProgressChanged writes the
        /// download percentage to Ratio, and the completion callback resets it to 0.
        /// </summary>
        public MyData data = new MyData();
        /// <summary>
        /// True from the moment an async download has started until its completion callback runs.
        /// While it is true, a further remote-desktop click returns before starting another
        /// download.
        /// </summary>
        private bool isDownloading = false;
        /// <summary>
        /// Window whose title browser_LoadCompleted sets from the loaded page and which
        /// browser_MessageHook closes when the hooked window is destroyed.
        /// </summary>
        private Window WebWin;

        /// <summary>
        /// The visibility checks run in sequence, so a later check overrides an earlier one for the
        /// same entry. For example, the school, error-report and MCDRM entries can each be set
        /// visible and then hidden again further down.
        /// </summary>
        public Help()
        {
            InitializeComponent();
            self = this;

            // Each Disable* setting hides both the entry's border and its separator line only when
            // the value is exactly "1". The default "0", or any other value, leaves the XAML
            // visibility unchanged.
            if (Func.GetAppGlobalPermanentData("DisableWebSite", "0", false) == "1")
            {
                border_website.Visibility = Visibility.Collapsed;
                line_website.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("DisableManual", "0", false) == "1")
            {
                border_manual.Visibility = Visibility.Collapsed;
                line_manual.Visibility = Visibility.Collapsed;
            }

            // Binding the progress bar here lets Ratio changes made during a download show without
            // any further wiring.
            progress_bar.DataContext = data;

            // In NewAppManager modes "1" and "2", or with window postfix "4", the surrounding
            // group box is collapsed and the scroll viewer margin is dropped to zero so the
            // content fills the host.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            // The online-service entry and its line are shown only when OnlineServiceUrl is
            // non-empty; the click handler reads the same setting.
            if (Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString() == "")
            {
                border_onlineService.Visibility = Visibility.Collapsed;
                line_online.Visibility = Visibility.Collapsed;
            }
            else
            {   
                border_onlineService.Visibility = Visibility.Visible;
                line_online.Visibility = Visibility.Visible;
            }

            // The SIM performance center entry needs the ObvaRo version type and all three URLs.
            // If any one is empty, for example TokenLoginUrl is "" while the other two are set,
            // the entry and line_history are collapsed.
            if (Common.version_type == Common.VersionType.ObvaRo)
            {
                string SIMPerformanceCenterUrl_temp = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).ToString();
                string GetTokenUrl_temp = Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).ToString();
                string TokenLoginUrl_temp = Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).ToString();
                if (SIMPerformanceCenterUrl_temp == "" || GetTokenUrl_temp == "" || TokenLoginUrl_temp == "")
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                    line_history.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_SIMPerformanceCenter.Visibility = Visibility.Visible;
                    line_history.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_SIMPerformanceCenter.Visibility = Visibility.Collapsed;
                line_history.Visibility = Visibility.Collapsed;
            }
            // The school entry needs NewAppManager "2" or postfix "4" plus a non-empty SchoolUrl.
            // The DisableSchool check that follows runs afterwards and can still hide it.
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                if (Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString() == "")
                {
                    border_school.Visibility = Visibility.Collapsed;
                    line_school.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border_school.Visibility = Visibility.Visible;
                    line_school.Visibility = Visibility.Visible;
                }
            }
            else
            {
                border_school.Visibility = Visibility.Collapsed;
                line_school.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("DisableSchool", "0", false) == "1")
            {
                border_school.Visibility = Visibility.Collapsed;
                line_school.Visibility = Visibility.Collapsed;
            }
            // Resource strings store line breaks as a literal backslash-n pair. Replacing it with
            // CRLF makes the TextBlocks break lines.
            text1.Text               = Func.GetResource("SM.k301", "").ToString().Replace("\\n", "\r\n");
            text4.Text               = Func.GetResource("SM.k303", "").ToString().Replace("\\n", "\r\n");
            text5.Text               = Func.GetResource("SM.k304", "").ToString().Replace("\\n", "\r\n");
            // Handlers are attached in code rather than XAML. The handlers attached to text2 and
            // text2_1 have empty bodies, so clicks on the version texts do nothing.
            grid1.MouseLeftButtonUp += grid1_MouseLeftButtonUp;
            grid2.MouseLeftButtonUp += grid2_MouseLeftButtonUp;
            grid3.MouseLeftButtonUp += grid3_MouseLeftButtonUp;
            grid4.MouseLeftButtonUp += grid4_MouseLeftButtonUp;
            grid_remoteDesktop.MouseLeftButtonUp += grid_remoteDesktop_MouseLeftButtonUp;
            grid_onlineService.MouseLeftButtonUp += grid_onlineService_MouseLeftButtonUp;
            grid_SIMPerformanceCenter.MouseLeftButtonUp += grid_SIMPerformanceCenter_MouseLeftButtonUp;
            grid_school.MouseLeftButtonUp += grid_school_MouseLeftButtonUp;
            grid_MCDRM.MouseLeftButtonUp += Grid_MCDRM_MouseLeftButtonUp;
            grid_tradeRiskNotify.MouseLeftButtonUp += Grid_tradeRiskNotify_MouseLeftButtonUp;
            btn_showTCore.Click += btn_showTCore_Click;
            btn_showDebugInfo.Click += btn_showDebugInfo_Click;
            text2.MouseLeftButtonUp += text2_MouseLeftButtonUp;
            text2_1.MouseLeftButtonUp += text2_1_MouseLeftButtonUp;
            // Sets the remote-desktop label, or hides the entry, from the local executable and the
            // download URL. The JALRELOR branch below can still override its visibility.
            ShowRemoteDesktopItem();

            string login_winkey = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);

            #region MCDRM
            // MCDRM is made visible only for ObvaRo when at least one of mc_root32 or mc_root64 is
            // non-empty. Otherwise it keeps its XAML visibility, and the JALRELOR branch hides it
            // unconditionally.
            if (Common.version_type == Common.VersionType.ObvaRo)
            {
                if (MainContent.mc_root32 != "" || MainContent.mc_root64 != "")
                {
                    border_MCDRM.Visibility = Visibility.Visible;
                    line_MCDRM.Visibility = Visibility.Visible;
                }
            }
            #endregion
            // For JALRELOR systems, matched by name prefix or version type, the error report is
            // shown only when ErrorReportMailBox is set. Remote desktop depends only on whether
            // QuickHelp.exe exists, replacing ShowRemoteDesktopItem's decision, and MCDRM is
            // always hidden.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                border_errorReport.Visibility = Visibility.Collapsed;
                line_errorReport.Visibility = Visibility.Collapsed;
                if (File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe"))
                {
                    border_remoteDesktop.Visibility = Visibility.Visible;
                }
                else
                {
                    border_remoteDesktop.Visibility = Visibility.Collapsed;
                }
                border_MCDRM.Visibility = Visibility.Collapsed;
                line_MCDRM.Visibility = Visibility.Collapsed;
                if (Func.GetAppGlobalPermanentData("ErrorReportMailBox", "", false) != "")
                {
                    border_errorReport.Visibility = Visibility.Visible;
                    line_errorReport.Visibility = Visibility.Visible;
                }
            }
            // This check runs last, so DisableErrorReport=1 hides the error report even when a
            // mailbox is configured.
            if (Func.GetAppGlobalPermanentData("DisableErrorReport", "0", false) == "1")
            {
                border_errorReport.Visibility = Visibility.Collapsed;
                line_errorReport.Visibility = Visibility.Collapsed;
            }
            // ShowTradeRiskNotify is a common property rather than global data. Values "1" and "2"
            // show the entry; anything else, including the default "0", collapses it.
            string value = Func.GetAppCommonProperty("ShowTradeRiskNotify", "0").ToString();
            if (value == "1" || value == "2")
            {
                border_tradeRiskNotify.Visibility = Visibility.Visible;
                line_tradeRiskNotify.Visibility = Visibility.Visible;
            }
            else
            {
                border_tradeRiskNotify.Visibility = Visibility.Collapsed;
                line_tradeRiskNotify.Visibility = Visibility.Collapsed;
            }
            // For the Dark resource set, body texts get a fixed light brush and item labels get
            // white, overriding the XAML foregrounds.
            if (MainContent.AppExtendedResources == "Dark")
            {
                text1.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text2.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text2_1.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text2_2.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text3.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text4.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text5.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text_net_ver.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#D1D1D1") as System.Windows.Media.Brush;
                text_item1.Foreground = Brushes.White;
                text_item2.Foreground = Brushes.White;
                text_item3.Foreground = Brushes.White;
                text_item4.Foreground = Brushes.White;
                text_remoteDesktop.Foreground = Brushes.White;
                text_onlineService.Foreground = Brushes.White;
                text_SIMPerformanceCenter.Foreground = Brushes.White;
                text_school.Foreground = Brushes.White;
                text_MCDRM.Foreground = Brushes.White;
                text_tradeRiskNotify.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// Opens RiskDisclosureWindow with argument 1 as a modal dialog centered on screen with its
        /// own taskbar button. Any exception is logged rather than propagated to the UI.
        /// </summary>
        private void Grid_tradeRiskNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RiskDisclosureWindow DL = new RiskDisclosureWindow(1);
                DL.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                DL.ShowInTaskbar = true;
                DL.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the remote-desktop helper and returns true once the process is launched and a
        /// watcher thread is running. It returns false when no executable exists or an exception
        /// occurs. The caller treats false as the signal to download.
        /// </summary>
        private bool StartRemoteDesktop()
        {
            try
            {
                // Prefers the culture-specific executable, with a _<culture> suffix, and falls
                // back to the file without a suffix. JALRELOR systems replace both with
                // QuickHelp.exe.
                string file = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";
                if (File.Exists(file) == false)
                {
                    file = Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
                }
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    file = Prop.AppRootPath + "QuickHelp\\QuickHelp.exe";
                }
                if (File.Exists(file))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(file);
                    FileInfo fileInfo = new FileInfo(file);
                    // The working directory is set to the executable's own folder so the helper
                    // resolves relative files next to itself.
                    startInfo.WorkingDirectory = fileInfo.DirectoryName;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;

                    // The runas verb is requested only when MainContent reports an administrator
                    // role and the OS major version is 6 or higher.
                    if (MainContent.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                    {
                        startInfo.Verb = "runas";
                    }

                    // A loading dialog is shown before the process starts. It is closed later from
                    // the dispatcher once the watcher thread stops polling.
                    DialogWindow loadingDialog = new DialogWindow(DialogWindow.DialogType.UpdateData, false, Func.GetResource("APPM.k012", "Remote Desktop").ToString(), "", true);
                    try
                    {
                        // The dialog is owned by the main window only when that window is loaded,
                        // and postfix "4" centers it on screen. Any exception while reading the
                        // main window falls back to screen centering.
                        if (Application.Current.MainWindow.IsLoaded == true) loadingDialog.Owner = Application.Current.MainWindow;
                        if (MainContent.MainWindowPostfix == "4") loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ex)
                    {
                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    loadingDialog.Show();
                    loadingDialog.Activate();

                    Process eprocess = Process.Start(startInfo);
                    eprocess.EnableRaisingEvents = true;
                    if (eprocess == null)
                    {
                        MainContent.GrayWindow(false);

                        if (loadingDialog != null)
                        {
                            loadingDialog.Close();
                            loadingDialog = null;
                        }
                    }
                    IntPtr hwnd = IntPtr.Zero;
                    // Polls the new process for its main window handle on a background thread so
                    // the UI stays responsive while the helper opens its window.
                    Thread trd = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            hwnd = eprocess.MainWindowHandle;
                            int polls = 0;
                            // Post-increment allows at most 600 polls of 100 ms, about 60 seconds.
                            // Each poll re-fetches the process by id, and an exception, such as
                            // the process having exited, ends the loop early.
                            while (hwnd == IntPtr.Zero && polls++ < 600)
                            {
                                try
                                {
                                    Thread.Sleep(100);
                                    eprocess.Refresh();
                                    eprocess = Process.GetProcessById(eprocess.Id);
                                    hwnd = eprocess.MainWindowHandle;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }

                            // UI objects belong to the dispatcher thread, so un-graying the main
                            // window and closing the dialog are queued through BeginInvoke instead
                            // of being done here.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    MainContent.GrayWindow(false);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    return;
                                }
                                finally
                                {
                                    if (loadingDialog != null)
                                    {
                                        loadingDialog.Close();
                                        loadingDialog = null;
                                    }
                                }
                            }));
                            return;
                        }
                        catch (Exception ex)
                        {
                            return;
                        }
                        finally
                        {
                            // The finally block queues a second cleanup on every exit path,
                            // including exceptions. Both callbacks are queued at Normal priority
                            // in order, so the first closes the dialog and nulls the captured
                            // variable, and the second only calls GrayWindow(false) again.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                MainContent.GrayWindow(false);
                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }
                                return;
                            }));
                        }
                    }));
                    // Sets the watcher thread to the multithreaded apartment; it only polls the
                    // process and posts work to the dispatcher.
                    trd.SetApartmentState(ApartmentState.MTA);
                    trd.Start();
                    // Returns without waiting for the helper window; success here means only that
                    // the launch and the watcher were started.
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Opens MCRegisterInfo modelessly. It is owned by the separate help window when
        /// MainContent.helpWin is set, otherwise by the application main window, so it stays above
        /// whichever host shows this panel.
        /// </summary>
        private void Grid_MCDRM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MCRegisterInfo win = new MCRegisterInfo();
                if (MainContent.helpWin != null)
                    win.Owner = MainContent.helpWin;
                else
                    win.Owner = Application.Current.MainWindow;
                win.Show();
                win.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Opens SchoolUrl through a ProcessStartInfo; an empty setting does nothing. The
        /// constructor uses the same setting to decide visibility.
        /// </summary>
        private void grid_school_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string SchoolUrl = Func.GetAppGlobalPermanentData("SchoolUrl", "", false).ToString();
                if (SchoolUrl != "")
                {
                    string url = SchoolUrl;
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Opens the SIM performance center. When GetTokenUrl is configured, it logs in through a
        /// token: it fetches a token for the matched account id, then opens TokenLoginUrl with a
        /// hash key and the target URL. Without a token URL, it opens SIMPerformanceCenterUrl
        /// directly.
        /// </summary>
        private void grid_SIMPerformanceCenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // All three URLs contain a [QUERYADDRESS] placeholder, so without
                // MainContent.QueryAddress nothing is opened and only an INFORM log entry is
                // written.
                if (MainContent.QueryAddress == "")
                {
                    Func.SystemLogger(LogStatus.INFORM, this, "尚未取得 QueryAddress");
                    return;
                }

                string url = Func.GetAppGlobalPermanentData("SIMPerformanceCenterUrl", "", false).ToString().Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                string URLTok = Func.GetAppGlobalPermanentData("GetTokenUrl", "", false).ToString().Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                if (URLTok != "")
                {
                    string id_temp = "";
                    string pwd_temp = "";

                    // Login connections are searched first. A connection matches when its broker
                    // id equals MainContent.sim_broker, using SelectBrokerID or BrokerID when
                    // SelectBrokerID is empty. The first match supplies both the account id and
                    // the password.
                    foreach (ConnectionData ceData in ConnectionWindow.connDatas_login)
                    {
                        string brokerID = ceData.SelectBrokerID;
                        if (string.IsNullOrEmpty(ceData.SelectBrokerID))
                            brokerID = ceData.BrokerID;
                        // A multi-broker id keeps only the text before its first comma, so
                        // "B01,B02" becomes "B01". Because the test is IndexOf > 0, an id starting
                        // with a comma is left whole.
                        if (brokerID.IndexOf(",") > 0) brokerID = brokerID.Split(',')[0];
                        if (brokerID == MainContent.sim_broker)
                        {
                            id_temp = ceData.InventorID;
                            string pwd = MainContent.TradeAccountAPI.GetAccountPassword(brokerID, ceData.InventorID);
                            // A stored password may join several parts with
                            // ConnectionWindow.separator. Only the first part, trimmed, is used;
                            // the second and third parts are read but not used.
                            if (pwd.IndexOf(ConnectionWindow.separator) >= 0)
                            {
                                string[] listPwd = pwd.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                                string pwd_a = listPwd[0].Trim();
                                string pwd_b = listPwd.Length > 1 ? listPwd[1] : "";
                                string pwd_c = listPwd.Length > 2 ? listPwd[2] : "";

                                pwd_temp = pwd_a;
                                break;
                            }
                            else
                            {
                                pwd_temp = pwd;
                                break;
                            }
                        }
                    }
                    // The general connection list is searched only when no login connection
                    // matched. If neither matches, the id and password stay empty strings and the
                    // request still goes out.
                    if (id_temp == "")
                    {
                        foreach (ConnectionData dcData in ConnectionWindow.connDatas)
                        {
                            string brokerID = dcData.SelectBrokerID;
                            if (string.IsNullOrEmpty(dcData.SelectBrokerID))
                                brokerID = dcData.BrokerID;
                            if (brokerID.IndexOf(",") > 0) brokerID = brokerID.Split(',')[0];
                            if (brokerID == MainContent.sim_broker)
                            {
                                id_temp = dcData.InventorID;
                                string pwd = MainContent.TradeAccountAPI.GetAccountPassword(brokerID, dcData.InventorID);
                                if (pwd.IndexOf(ConnectionWindow.separator) >= 0)
                                {
                                    string[] listPwd = pwd.Split(new string[] { ConnectionWindow.separator }, StringSplitOptions.None);
                                    string pwd_a = listPwd[0].Trim();
                                    string pwd_b = listPwd.Length > 1 ? listPwd[1] : "";
                                    string pwd_c = listPwd.Length > 2 ? listPwd[2] : "";

                                    pwd_temp = pwd_a;
                                    break;
                                }
                                else
                                {
                                    pwd_temp = pwd;
                                    break;
                                }
                            }
                        }
                    }

                    // The account id travels as form field l. It is appended to the token URL's
                    // query string and also written as the request body.
                    string postData = "l=" + id_temp;

                    HttpWebRequest wReq_Tok = (HttpWebRequest)WebRequest.Create(URLTok + "?" + postData);
                    if (MainContent.m_proxy != null) wReq_Tok.Proxy = MainContent.m_proxy;
                    wReq_Tok.Method = "GET";

                    byte[] postBytes_Tok = System.Text.Encoding.UTF8.GetBytes(postData);
                    // The final method is POST, overriding the GET set above. The request uses
                    // HTTP 1.0 with keep-alive off and does not follow redirects, so a redirect
                    // response is read as the token text.
                    wReq_Tok.Method = "POST";
                    wReq_Tok.ProtocolVersion = HttpVersion.Version10;
                    wReq_Tok.ContentType = "application/x-www-form-urlencoded";
                    wReq_Tok.KeepAlive = false;
                    wReq_Tok.ContentLength = postBytes_Tok.Length;
                    wReq_Tok.AllowAutoRedirect = false;
                    Stream sRequest_Tok = wReq_Tok.GetRequestStream();
                    sRequest_Tok.Write(postBytes_Tok, 0, postBytes_Tok.Length);
                    sRequest_Tok.Close();

                    string s_Tok = "";
                    // The whole response body is read as UTF-8 and becomes the token. An empty
                    // body means nothing is opened.
                    using (Stream sResp_Tok = ((HttpWebResponse)wReq_Tok.GetResponse()).GetResponseStream())
                    {
                        if (sResp_Tok != null)
                        {
                            Encoding respEnc_Tok = Encoding.GetEncoding("utf-8");
                            StreamReader srResp_Tok = new StreamReader(sResp_Tok, respEnc_Tok);
                            string respText_Tok = srResp_Tok.ReadToEnd();
                            srResp_Tok.Close();
                            sResp_Tok.Close();
                            if (respText_Tok != null)
                            {
                                s_Tok = respText_Tok;
                            }
                        }
                    }

                    if (s_Tok != "")
                    {
                        // The login key is the MD5 of the MD5 of the password concatenated with
                        // the token, both through Common.CreateMD5Hash. The target URL is
                        // percent-escaped so it survives as the single re_dir query value.
                        string KaToken_temp = Common.CreateMD5Hash(Common.CreateMD5Hash(pwd_temp) + s_Tok);
                        string re_dir_temp = Uri.EscapeDataString(url);
                        string request = "k=" + KaToken_temp + "&re_dir=" + re_dir_temp;

                        // TokenLoginUrl also has its placeholder replaced. When it is empty,
                        // nothing is opened even though a token was fetched.
                        string Url = Func.GetAppGlobalPermanentData("TokenLoginUrl", "", false).ToString().Replace("[QUERYADDRESS]", MainContent.QueryAddress);
                        if (Url != "")
                        {
                            Process.Start(new ProcessStartInfo(Url + "?" + request));
                        }
                    }
                }
                else if (url != "")
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// For system names starting with ObvaRo, the page is shown inside the app through
        /// ShowWebPage, owned by the window hosting this panel. Otherwise a non-empty URL is handed
        /// to an external process.
        /// </summary>
        private void grid_onlineService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false).ToString();
                if (MainContent.TCSystemName.StartsWith("ObvaRo"))
                {
                    Window msgDialog = Window.GetWindow(this);
                    MainContent.self.ShowWebPage(msgDialog, url, true, true);
                }
                else
                {
                    if (url != "")
                    {
                        Process.Start(new ProcessStartInfo(url));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Handles the remote-desktop click. For JALRELOR, QuickHelp runs only when both its folder
        /// and executable exist, and nothing is ever downloaded. For other systems, a failed
        /// StartRemoteDesktop or a missing folder sets notExists, which triggers a download.
        /// </summary>
        private void grid_remoteDesktop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool notExists = false;

                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    if (Directory.Exists(Prop.AppRootPath + "QuickHelp") && File.Exists(Prop.AppRootPath + "QuickHelp\\QuickHelp.exe"))
                    {
                        StartRemoteDesktop();
                    }
                }
                else
                {
                    if (Directory.Exists(Prop.AppRootPath + "TeamViewer"))
                    {
                        if (File.Exists(Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe") == false)
                        {
                            string file = Prop.AppRootPath + "TeamViewer\\TeamViewerQS.exe";
                        }
                        if (StartRemoteDesktop() == false)
                        {
                            notExists = true;
                        }
                    }
                    else
                    {
                        notExists = true;
                    }
                    if (notExists)
                    {
                        // While a download is already running, further clicks return immediately;
                        // the completion callback clears the flag.
                        if (isDownloading == true)
                        {
                            return;
                        }

                        using (WebClient Client = new WebClient())
                        {
                            // The download URL is looked up per culture under
                            // TeamViewerUrl_<culture>. When it is not configured, the click does
                            // nothing.
                            string url = Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "", false);
                            if (url == "") return;
                            // The file is downloaded into the app root, not the subfolder, and a
                            // stale copy there is deleted first. Client_DownloadFileCompleted
                            // moves it into place.
                            string destination_local = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                            if (File.Exists(destination_local))
                            {
                                File.Delete(destination_local);
                            }

                            Client.DownloadProgressChanged += Client_DownloadProgressChanged;
                            Client.DownloadFileCompleted += Client_DownloadFileCompleted;
                            Client.DownloadFileAsync(new System.Uri(url), destination_local);
                            // The flag is raised only after DownloadFileAsync returns. If the call
                            // throws, the outer catch clears the flag again.
                            isDownloading = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isDownloading = false;
            }
        }

        /// <summary>
        /// Runs when the download ends. It clears the busy flag and the progress ratio, moves the
        /// downloaded file into the subfolder, refreshes the entry label, then either offers the
        /// MCgo settings or launches the helper directly.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                isDownloading = false;

                data.Ratio = 0;
                string temp_file = Prop.AppRootPath + "TeamViewerQS_" + Prop.AppCulture + ".exe";
                string dest_file = Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe";

                Func.SystemLogger(LogStatus.INFORM,  this, "[Client_DownloadFileCompleted] source=" + temp_file);
                
                // The subfolder is created when absent, and the copy overwrites an existing
                // executable before the temporary file is deleted. When the temporary file is
                // missing, only a log line is written and the later steps still run.
                if (File.Exists(temp_file))
                {
                    //下載完成，刪除舊檔
                    if (Directory.Exists(Prop.AppRootPath + "TeamViewer") == false)
                    {
                        Directory.CreateDirectory(Prop.AppRootPath + "TeamViewer");
                    }
                    File.Copy(temp_file, dest_file, true);
                    File.Delete(temp_file);
                }
                else
                {
                    Func.SystemLogger(LogStatus.INFORM, this, "[Client_DownloadFileCompleted] source not exist");
                }
                
                ShowRemoteDesktopItem();

                 // The MCgo prompt appears only for ObvaRo with postfix "4" while
                 // Common.install_teamviewer_enable_mcgo is set. Clearing the flag first means the
                 // prompt appears once per set, and later completions launch the helper instead.
                 if (Common.version_type == Common.VersionType.ObvaRo && Common.install_teamviewer_enable_mcgo && MainContent.MainWindowPostfix == "4")
                 {
                     Common.install_teamviewer_enable_mcgo = false;
                     DialogWindow DL = new DialogWindow(DialogWindow.DialogType.HelpAdditionalFunction, true, "", "MCgo", true);
                     // The dialog is owned by helpWin when it is loaded. An exception, such as
                     // helpWin being null, instead centers the dialog on screen, gives it a
                     // taskbar button and builds its title from the app name and culture postfix.
                     try
                     {
                         if (MainContent.helpWin.IsLoaded == true) DL.Owner = MainContent.helpWin;
                     }
                     catch (Exception)
                     {
                         DL.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                         DL.ShowInTaskbar = true;
                         DL.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                     }

                     DL.ShowDialog();
                     // On acceptance the help window is hidden and the MCgo window is shown. A new
                     // MCgoSettingWindow is created when none exists or the old one is no longer
                     // loaded; otherwise the existing one is reloaded.
                     if (DL.DialogResult.HasValue && DL.DialogResult.Value == true)
                     {
                         MainContent.helpWin.Hide();
                         if (MainContent.mcgoWin == null || MainContent.mcgoWin.IsLoaded == false)
                         {
                             MainContent.mcgoWin = new MCgoSettingWindow();
                         }
                         else
                         {
                             MainContent.mcgoWin.Reload();
                         }
                         MainContent.mcgoWin.Show();
                         MainContent.mcgoWin.Activate();
                     }
                 }
                 else
                 {
                     StartRemoteDesktop();
                 }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts byte counts into a percentage rounded to two decimals, away from zero. For
        /// example, 1,234,567 of 5,000,000 bytes gives 24.69134, which becomes 24.69 in data.Ratio.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            double percentage = bytesIn / totalBytes * 100;
            double sentSize = Math.Round(percentage, 2, MidpointRounding.AwayFromZero);
            data.Ratio = sentSize;
        }

        /// <summary>
        /// Chooses one of three states. If the culture-specific executable exists, the entry gets
        /// the plain label. If it is missing and no download URL is set, the entry is collapsed. If
        /// it is missing but a URL is set, the entry gets the install label. Only the suffixed file
        /// name is checked here.
        /// </summary>
        private void ShowRemoteDesktopItem()
        {
            try
            {
                if (File.Exists(Prop.AppRootPath + "TeamViewer\\TeamViewerQS_" + Prop.AppCulture + ".exe"))
                {
                    text_remoteDesktop.Text = Func.GetResource("APPM.k012", "Remote Desktop Help").ToString();
                }
                else if (Func.GetAppGlobalPermanentData("TeamViewerUrl_" + Prop.AppCulture, "", false) == "")
                {
                    border_remoteDesktop.Visibility = Visibility.Collapsed;
                }
                else
                {
                    text_remoteDesktop.Text = Func.GetResource("APPM.k014", "Install Remote Desktop Help").ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void text2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Writes every key of MainContent.alertAppid with its value to the system log at INFORM
        /// level.
        /// </summary>
        private void btn_showDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (string ekey in MainContent.alertAppid.Keys)
                {
                    Func.SystemLogger(LogStatus.INFORM, this, ekey + " " + MainContent.alertAppid[ekey].ToString());
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only when the current modifier state equals Keys.Control exactly, so Ctrl together
        /// with Shift or Alt does nothing. It passes a fixed code and an empty string to
        /// memberAPI.DoSomething with a null ref argument.
        /// </summary>
        private void btn_showTCore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    object data = null;
                    MainContent.memberAPI.DoSomething(32, 1, "", ref data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the change-password click. When LoginWindowKey is set to anything other than
        /// "Algo", a modal change-password dialog opens over a grayed main window. When the key is
        /// "Algo" or empty, ChangePwdUrl is shown as a web page instead.
        /// </summary>
        private void grid4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string login_winkey = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                if (login_winkey != "Algo" && login_winkey!="")
                {
                    MainContent.GrayWindow(true);
                    DialogWindow_ChangePassword DL = new DialogWindow_ChangePassword(DialogWindow.DialogType.ChangePassword, false);
                    // The account shown is the trade broker id, a dash, then MainContent.login_id
                    // for user/password logins or Common.id for other login types.
                    if (Common.loginType == Define.LoginType.UserPwdLogin)
                    {
                        DL.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                    }
                    else
                    {
                        DL.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                    }
                    DL.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();
                    DL.ShowDialog();
                    // The main window is un-grayed only when the dialog returned a DialogResult
                    // value.
                    if (DL.DialogResult.HasValue == true)
                    {
                        MainContent.GrayWindow(false);
                    }
                }
                else
                {
                    MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false), true, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the loaded document's title into WebWin through a dynamic call on the browser's
        /// document object. A sender that is not a WebBrowser is ignored.
        /// </summary>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                WebBrowser wb = sender as WebBrowser;
                if (wb != null)
                {
                    dynamic activeX = wb.Document;
                    WebWin.Title = activeX.Title;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Window message hook: when the hooked window receives WM_NCDESTROY, its final message,
        /// WebWin is closed too. Returning zero without setting handled lets the message continue
        /// to other handlers.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_NCDESTROY = 0x0082;
            if (msg == WM_NCDESTROY)
            {
                WebWin.Close();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Opens the error-report dialog modelessly. With postfix "4" it is owned by helpWin when
        /// loaded, otherwise by the main window, and centered on screen. Other postfixes use the
        /// main window as owner, and any exception falls back to screen centering.
        /// </summary>
        private void grid3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow_ErrorReport DW = new DialogWindow_ErrorReport(0, "", "");
                try
                {
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.helpWin != null && MainContent.helpWin.IsLoaded == true) DW.Owner = MainContent.helpWin;
                        else DW.Owner = Application.Current.MainWindow;
                        DW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        DW.Owner = Application.Current.MainWindow;
                    }
                }
                catch (Exception)
                {
                    DW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                DW.Show();
                DW.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// HelpSite2 falls back to the app property HelpSite. The value is prefixed with "ex:"
        /// unless it already starts with it in any letter case, then passed to ShowWebPage; for
        /// example, "guide.html" becomes "ex:guide.html".
        /// </summary>
        private void grid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String help2 = Func.GetAppGlobalPermanentData("HelpSite2", Func.GetAppProperty("HelpSite", "").ToString(), false).ToString();
            try
            {
                if (!help2.ToLower().StartsWith("ex:"))
                {
                    help2 = "ex:" + help2;
                }
                // If ShowWebPage throws, the catch logs the error and starts iexplore with help2.
                // Because help2 is declared outside the try, that argument already carries the
                // "ex:" prefix.
                MainContent.self.ShowWebPage(Application.Current.MainWindow, help2, false, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);                
                //預設使用 IE 開啟
                Process.Start("iexplore", help2);
            }
        }

        /// <summary>
        /// Same flow as grid2 but for HelpSite1, falling back to the app property WebSite. On
        /// failure iexplore also receives the "ex:"-prefixed value.
        /// </summary>
        private void grid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String help1 = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
            try
            {
                if (!help1.ToLower().StartsWith("ex:"))
                {
                    help1 = "ex:" + help1;
                }
                MainContent.self.ShowWebPage(Application.Current.MainWindow, help1, false, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                //預設使用 IE 開啟
                Process.Start("iexplore", help1);
            }
        }

        /// <summary>
        /// Runs each time the panel loads. It builds the version texts and tooltips, toggles the
        /// pre-release star and restarts MainContent's update and app-id timers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string notRelease = "1";

                // notRelease becomes "0", a pre-release channel, when UpdateBeta is "2", or when
                // UpdateBeta is "1" and the common property OnlyRelease is "0". Only then does the
                // tooltip show the store server and the star appear.
                if (MainContent.UpdateBeta == "2") notRelease = "0";
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0") notRelease = "0";
                else notRelease = "1";

                if (notRelease == "0")
                {
                    text2.ToolTip = "Server: " + MainContent.AppStore_URL + Environment.NewLine + "Region: " + MainContent.region;
                }
                else
                {
                    text2.ToolTip = "Region: " + MainContent.region;
                }

                string update_xml = Prop.AppRootPath + "update.xml";
                string appManagerKey = "";
                string appManagerCurrVer = "";
                string tcoreKey = "";
                string tcoreCurrVer = "";
                // Versions and keys come from Common.ReadUpdateXml only when update.xml exists. A
                // missing dictionary key throws and is logged by the outer catch, which also skips
                // the remaining label updates.
                if (File.Exists(update_xml))
                {
                    Dictionary<string, string> dataDict = Common.ReadUpdateXml() as Dictionary<string, string>;
                    appManagerKey = dataDict["AppManagerKey"];
                    appManagerCurrVer = dataDict["AppManagerCurrVer"];
                    tcoreKey = dataDict["TCoreKey"];
                    tcoreCurrVer = dataDict["TCoreCurrVer"];

                    // Release notes from manager_update_info are appended only when they are
                    // non-blank. Errors in this block are swallowed so the version labels are
                    // still filled.
                    try
                    {
                        if (MainContent.manager_update_info.ContainsKey(appManagerKey) && MainContent.manager_update_info[appManagerKey].Trim()!="")
                        {
                            text2.ToolTip += Environment.NewLine + Environment.NewLine + MainContent.manager_update_info[appManagerKey];
                        }
                        // text2_1's tooltip is cleared on every load so notes from earlier loads
                        // do not pile up. text2's tooltip is instead rebuilt by assignment earlier
                        // in this method.
                        text2_1.ToolTip = "";
                        if (MainContent.manager_update_info.ContainsKey(tcoreKey) && MainContent.manager_update_info[tcoreKey].Trim() != "")
                        {
                            if (text2_1.ToolTip.ToString().Trim() != "")
                            {
                                text2_1.ToolTip += Environment.NewLine;
                            }
                            text2_1.ToolTip += MainContent.manager_update_info[tcoreKey];
                        }
                    }
                    catch (Exception ex1) { }
                }

                text_net_ver.Text = ".Net Framework: " + MainContent.netVersion + " (" + MainContent.netRelease + ")";

                // Without update.xml, both version strings stay empty, so the labels show just the
                // name and a colon.
                text2.Text = Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString() + ": " + appManagerCurrVer;
                text2_1.Text = "Core: " + tcoreCurrVer;

                // The CEF line becomes visible only when MainContent.CEFVersion is known; it is
                // never hidden again here.
                if (MainContent.CEFVersion != "")
                {
                    text2_2.Text = "CEF: " + MainContent.CEFVersion;
                    text2_2.Visibility = Visibility.Visible;
                }

                // The user line uses login_id for user/password logins and Common.id otherwise,
                // matching the account choice in the change-password dialog.
                if (Common.loginType == Define.LoginType.UserPwdLogin)
                {
                    text3.Text = Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + MainContent.login_id;
                }
                else
                {
                    text3.Text = Func.GetResource("SM.k302", "").ToString().Replace("\\n", "\r\n") + Common.id;
                }
                if (notRelease == "0")
                {
                    img_star.Visibility = Visibility.Visible;                
                }
                else if (notRelease == "1")
                {
                    img_star.Visibility = Visibility.Hidden;
                }

                // Both timers are rescheduled to fire after one second and then at their
                // configured periods; each is skipped when it has not been created.
                if (MainContent.updateTimer != null)
                    MainContent.updateTimer.Change(1000, MainContent.timerStartTime);

                if(MainContent.self.appIdListTimer !=null)
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
