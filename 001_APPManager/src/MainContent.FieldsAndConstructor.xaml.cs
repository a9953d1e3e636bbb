/*
 * Holds the shared state of the launcher's main content and builds it at start-up: static
 * settings, trading-core API handles, pages, windows and timers that other parts of the class read
 * and change. The constructor creates the member API and hooks its callbacks, the tray icon, the
 * first pages and two timers that stay dormant. The settings pages are made later by
 * CreateSettingPages, and ConnectSettingAPIs must run only after that, because it calls into those
 * pages. Member API callbacks move their work off the calling thread: topics go to the thread
 * pool, and command messages are queued as JSON. An optional idle timer locks the workstation
 * after a set time with no input.
 */
using APPManager.SystemManager;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯：建構子與欄位
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region settings and paths (LoadProperties)
        public static string ServerURL = "";
        /// <summary>
        /// Server addresses as a list, next to the single ServerURL; both start empty until
        /// settings are loaded.
        /// </summary>
        public static List<string> list_ServerURL = new List<string>();
        public static string AppStore_URL = "";
        public static string region = "";
        public static string url_locale = "";
        public static string appPath = "";
        public static string controllerPath = "";
        public static string AppFilesPath = "";
        public static string ExternalPath = "";
        public static string AppTagsPath = "";
        public static string AppImagesPath = "";
        public static string CEFLogPath = "";
        /// <summary>
        /// Starts at 12 and can be replaced when settings are loaded.
        /// </summary>
        public static int AppsPerPage = 12;
        /// <summary>
        /// Order of app items kept as a list of strings; empty until settings are loaded.
        /// </summary>
        public static List<string> AppItemOrder = new List<string>();
        public static string AppCategoryOrder = "";
        public static string AppExtendedResources = "";
        public static string AppRegions = "";
        /// <summary>
        /// String flags in this class use "1" and "0" rather than bool, so they are compared as
        /// text.
        /// </summary>
        public static string ShowApps = "1";
        public static string UseRunKey = "1";
        public static int SystemTrayMessageTimeout = 10000;
        public static Dictionary<string, string> dict_appName = new Dictionary<string, string>();
        public static List<string> FavoriteApps = new List<string>();
        public static string SessionType = "";
        public static string TACRegion = "";
        public static string UpdateBeta = "0";
        public static bool isReviewVersion = false;
        /// <summary>
        /// Null until a proxy is configured, so code that uses it must allow for null.
        /// </summary>
        public static System.Net.WebProxy m_proxy = null;
        public static string History_DataPath = "";
        public static string mc_root32 = "";
        public static string mc_root64 = "";
        public static string mc_exe32 = "";
        public static string mc_exe64 = "";
        /// <summary>管理員身分執行</summary>
        public static bool IsInRole_Administrator = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        #endregion

        #region start-up state
        public static bool alreadyCheckUpdate = false;
        public static bool flag_CheckUpdate_0 = false;
        public static bool flag_CheckUpdate_1 = false;
        public static bool flag_RegisterTCoreComponents = false;
        public static string extern_id = "";
        public static string extern_pwd = "";
        public static string extern_broker = "";
        public static string extern_account = "";
        public static string extern_args = "";
        public static bool extern_login = false;
        /// <summary>
        /// Odd name kept as is; it starts at 0.
        /// </summary>
        public static int windowSate = 0;
        public static bool isFirstTimeHideWindow = true;
        public static bool showManager = true;
        public static int TCoreLoginTime = 0;
        public static int TCore_ReConnect_count = 0;
        public static System.Threading.Timer IsRemoteDesktopTimer = null;
        public static Window loginWin = null;
        public static Window startWin = null;
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow0 = null;
        public static RemoteVirtualAuthWindow remoteVirtualAuthWindow1 = null;
        public static double workingArea_left = 0;
        public static double workingArea_right = 0;
        public static double workingArea_top = 0;
        public static double workingArea_bottom = 0;
        /// <summary>登入後的顯示狀態 (空字串表示未登入)</summary>
        public static new string IsVisible = "";
        #endregion

        #region trading core
        /// <summary>
        /// Created in the constructor with its event handlers attached before any other start-up
        /// work, so its callbacks can arrive while the rest of start-up is still running.
        /// </summary>
        public static TCMemberLoginAPILib.MemberLoginAPI memberAPI = null;
        /// <summary>
        /// Connection flags start false and are changed only by status callbacks.
        /// </summary>
        public static bool memberAPI_connected = false;
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        public static TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
        public static TCQuoteAccountAPILib.QuoteAccountAPI QuoteAccountAPI = null;
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        public static TCTradeAccountAPILib.TradeAccountAPI TradeAccountAPI = null;
        public static TCTradeAdvAPILib.TradeAdvAPI TradeAdvAPI = null;
        /// <summary>
        /// Set by the status handler in QuoteAPIConnect: message type 2 with code 1 makes it true,
        /// and code 0 makes it false.
        /// </summary>
        public static bool quoteAPI_connected = false;
        public static bool quoteAdvAPI_connected = false;
        public static Process tcore_process = null;
        public static string TradePassword = "";
        public static List<string> list_broker_list = new List<string>();
        public static List<TradePasswordWindow> list_TradePasswordWindow = new List<TradePasswordWindow>();
        public static int m_MarketingCount = 0;
        /// <summary>
        /// Counters start at -1, which no real count can be, so a value not yet reported can be
        /// told apart from zero.
        /// </summary>
        public static int tradecc = -1;
        public static int tradecc_s = -1;
        public static int tradecc_f = -1;
        public static int tradecc_o = -1;
        /// <summary>同一物件：系統設定頁以小寫名稱取用 TradeAdvAPI</summary>
        public static TCTradeAdvAPILib.TradeAdvAPI tradeAdvAPI { get { return TradeAdvAPI; } }
        /// <summary>交易帳號的數量 (核心以 OnTradeStatus("tradecc", S/F/O, "", 數量) 告知)</summary>
        public static int trade_count_s = 0;
        /// <summary>
        /// Futures count; it starts at zero until the core reports it.
        /// </summary>
        public static int trade_count_f = 0;
        public static int trade_count_o = 0;
        /// <summary>模擬券商 (轉接器 AlgoTradeSIM) 與其績效中心的查詢位址 (由權限查詢取得)</summary>
        public static string sim_broker = "";
        /// <summary>
        /// Starts empty and is filled from the permission query.
        /// </summary>
        public static string QueryAddress = "";
        public static bool canQueryPermission = false;
        /// <summary>交易密碼 (TORTEZO)：需要時的券商帳號</summary>
        public static string NeedTradePassword = "";
        /// <summary>
        /// Broker account that goes with NeedTradePassword.
        /// </summary>
        public static string NeedTradePassword_BrokerAcc = "";
        /// <summary>核心的登入選項 (記住帳號、記住密碼、自動登入)，DoSomething(20) 告知核心</summary>
        public static string RememberID = "0";
        /// <summary>
        /// "1" or "0", like RememberID.
        /// </summary>
        public static string RememberPassword = "0";
        public static string AutoLogin = "0";
        /// <summary>記住密碼的券商帳號 ("券商-帳號"，PermanentData TradeAccountRememberPwd)</summary>
        public static List<string> list_broker_acc_remember_pwd = new List<string>();
        /// <summary>自動確認結算單的券商帳號 (使用者資料夾 DontShowSettlementMsg.txt)</summary>
        public static List<string> list_autoCheckSettlement_account = new List<string>();
        public static string CEFVersion = "";
        public static string netVersion = "";
        public static string netRelease = "";
        /// <summary>
        /// Starts at int.MinValue, which no real day count can be, until member data gives the days
        /// left.
        /// </summary>
        public static int member_left_day = int.MinValue;
        public static string member_expire = "";
        public static bool is_member_expired = false;
        /// <summary>
        /// Counts keyed by string, with orders and fills kept apart.
        /// </summary>
        public static Dictionary<string, int> dict_orderCount = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_fillCount = new Dictionary<string, int>();
        #endregion

        #region apps and processes
        public static List<AppListItem> list_appListItemBig = new List<AppListItem>();
        public static List<AppListItemSmall> list_appListItemSmall2 = new List<AppListItemSmall>();
        public static List<string> list_keepAliveAppID = new List<string>();
        public static List<Process> list_wait_app_close = new List<Process>();
        /// <summary>
        /// Stored as app ID strings, while list_wait_app_close holds Process objects.
        /// </summary>
        public static List<string> wait_for_kill_appids = new List<string>();
        public static Hashtable hash_layout_appid = new Hashtable();
        public static List<string> layout_list_app = new List<string>();
        public static string run_as_appid = "";
        public static Hashtable alertAppid = new Hashtable();
        #endregion

        #region updates
        /// <summary>
        /// Created in the constructor with due time and period set to Timeout.Infinite, so it does
        /// nothing until another part of the class calls Change on it.
        /// </summary>
        public static System.Threading.Timer updateTimer = null;
        /// <summary>
        /// Read in the constructor from Common.GetSystemUpdateTimerTime.
        /// </summary>
        public static int timerStartTime = 0;
        /// <summary>
        /// Starts at zero; it counts connection errors to the app store.
        /// </summary>
        public static int appstore_connect_error_count = 0;
        public static Dictionary<string, string> manager_update_info = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_ver = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_fver = new Dictionary<string, string>();
        public static Dictionary<string, string> manager_update_finfo = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_system_update_info = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_system_update_title = new Dictionary<string, string>();
        public static Hashtable hash_update_system2 = new Hashtable();
        public static bool useAppBinaryEx = false;
        public static bool useAppManagerBinaryEx = false;
        #endregion

        #region pages and windows
        public static AppList page1 = null;
        /// <summary>
        /// The constructor assigns one AppList to both page1 and page1_3, so the two names refer to
        /// the same page.
        /// </summary>
        public static AppList page1_3 = null;
        public static TradeAccount page3 = null;
        public static QuoteAccountEX page4 = null;
        public static WorkSpace page9 = null;
        public static AppStoreWindow appStoreWin = null;
        public static Setting page5 = null;
        public static Help page6 = null;
        public static TradeAccountGroup page10 = null;
        public static LayoutSetting page11 = null;
        public static PositionTransfer positionTransfer = null;
        public static GeneralSetting generalSetting = null;
        public static AllSettingWindow allSettingWin = null;
        public static HelpWindow helpWin = null;
        public static MCgoSettingWindow mcgoWin = null;
        public static AnnouncementWindow announceWin = null;
        public static TradePreference tradePreference = null;
        public static RiskSetting riskSetting = null;
        public static SlicedSetting slicedSetting = null;
        public static MarketConvertSetting marketConvertSetting = null;
        public static InvestGroupSetting investGropuSetting = null;
        public static AdjustedPriceSetting adjustedPriceSetting = null;
        public static MessageBoxContainer messageBoxContainer = null;
        /// <summary>
        /// Created eagerly, unlike the other pages, which start null.
        /// </summary>
        public static ServerTimeData serverTimeData = new ServerTimeData();
        /// <summary>
        /// Change-password windows are kept by string key, so only one window is stored for each
        /// key.
        /// </summary>
        public static Dictionary<string, DialogWindow_ChangePassword> dict_changePwd_win = new Dictionary<string, DialogWindow_ChangePassword>();
        public static System.Windows.Forms.NotifyIcon m_notifyIcon = null;
        /// <summary>主視窗 (Prop.MainWindow) 上的返回、解鎖按鈕與解鎖密碼</summary>
        public static Button btn_back = null;
        public static Button btn_unlock = null;
        public static PasswordBox passwordBox_unlock = null;
        #endregion

        #region instance state
        private string json_appIdList = "";
        private Dictionary<string, JArray> rootdict = null;
        private Hashtable hash_cate_des = new Hashtable();
        private Hashtable hash_controllerVersion = new Hashtable();
        public Hashtable hash_update_app = new Hashtable();
        private Hashtable hash_waitToExec_app = new Hashtable();
        private Hashtable hash_pid_uid = new Hashtable();
        private Hashtable hash_appname = new Hashtable();
        private Hashtable hash_tcorechgpwd = new Hashtable();
        private Dictionary<int, string> dict_pid_appid = new Dictionary<int, string>();
        private Dictionary<int, List<int>> dict_parent_child_process_id = new Dictionary<int, List<int>>();
        private Dictionary<int, string> dict_processId_layoutName = new Dictionary<int, string>();
        private Dictionary<string, int> dict_appid_instance_limit = new Dictionary<string, int>();
        private Dictionary<string, int> dict_statusInfo = new Dictionary<string, int>();
        private Dictionary<string, List<MenuItem>> dict_custom_menu = new Dictionary<string, List<MenuItem>>();
        private ArrayList list_controller = new ArrayList();
        private List<string> list_applist_error_server = new List<string>();
        private List<string> list_do_not_show_margin_center_url = new List<string>();
        private List<string> lockUpdate = new List<string>();
        /// <summary>
        /// Wrapped by Queue.Synchronized because memberAPI_OnCommandMsg enqueues from callback
        /// threads while thread-pool items dequeue.
        /// </summary>
        private Queue commandMsg_queue = Queue.Synchronized(new Queue());
        private Stack<string> reportCount_stack = new Stack<string>();
        private System.Threading.Timer PopReportCountTimer = null;
        private string ReportCount_data = "";
        public System.Threading.Timer appIdListTimer = null;
        /// <summary>
        /// Starting time for appIdListTimer; it is 600000 here.
        /// </summary>
        public int appIdListTimerStartTime = 600000;
        /// <summary>
        /// Created already signaled, so a WaitOne on it returns at once until something calls
        /// Reset.
        /// </summary>
        private ManualResetEvent Done = new ManualResetEvent(true);
        private object writeLock = new object();
        private bool isLoaded = false;
        private bool isFirstLoad = true;
        private bool islogined = false;
        private bool isInit = false;
        private bool needLoadDefaultLayout = false;
        private bool isFirstTimeDoNotShowMainWindow = false;
        private bool m_hasLoadedAppId = false;
        private int timeDiff = 0;
        private int notify_message_width = 300;
        /// <summary>閒置鎖定電腦：閒置秒數 (LockIdleTime 分鐘) 與檢查計時器</summary>
        public int LockIdleTime = 600;
        public System.Threading.Timer idleTimer = null;
        /// <summary>
        /// Makes sure the workstation is locked only once for each idle spell; CheckIdleWorkStation
        /// clears it again when input starts.
        /// </summary>
        private bool idleLocked = false;
        public int UpdateConfirmDialogCount = 0;
        /// <summary>MultiCharts 壓縮檔密碼：隱藏於缺漏的程式碼中，此處無值</summary>
        private string mc_zip_pwd = "";
        private string tick_download_file_path = "";
        private string AppServiceKeyList = "";
        private string AccessToken = null;
        private object _nothing = null;
        private System.Media.SoundPlayer soundPlayer_orderok = null;
        private System.Media.SoundPlayer soundPlayer_orderfail = null;
        private System.Media.SoundPlayer soundPlayer_ordercum = null;
        private Window win_broker = null;
        private MemberList memberListRet = null;
        private HttpBrowser httpBrowser_margin = null;
        private System.Windows.Forms.ToolStripMenuItem loginMenuItem = null;
        private SystemSettingPage page8 = null;
        private ConnectionWindow connWin = null;
        private SettingWindow settingWin = null;
        private GeneralSettingWindow generalSettingWin = null;
        private GreeksSettingWindow2 greeksSettingWin = null;
        private RiskSettingWindow riskWin = null;
        private SlicedSettingWindow slicedWin = null;
        private InvestGroupSettingWindow investWin = null;
        private MarketConvertSettingWin marketConvertWin = null;
        private TradeAccountGroupWindow tradeAccountGroupWin = null;
        private TradePreferenceWindow tradePreferenceWin = null;
        private QuoteAccountWindow quoteWin = null;
        private PriceDisplayWindow priceWin = null;
        private LayoutSettingWindow layoutSettingWin = null;
        private Window systemMessageLogWindow = null;
        private SystemMessageLogViewer systemMessageLogViewer = null;
        #endregion

        /// <summary>視窗位置 (x, y, 寬, 高, 顯示狀態)</summary>
        public class layout_appid
        {
            public int x;
            public int y;
            public int width;
            public int height;
            public int status;
        }

        private sealed partial class MemberMessageState
        {
            public MainContent wn;
            public string BrokerName;
            public string LoginID;
            public string MsgTitle;
            public string MsgText;
            public string msg;
            public string date;
            public string time;
            public string URL;
        }

        /// <summary>
        /// Native window functions used to find a window and bring it to the front.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Reads and writes a window's placement through the WINDOWPLACEMENT struct passed by ref.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Sends a synthetic keystroke with the given virtual-key code and flags.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        /// <summary>
        /// Fills LASTINPUTINFO with the tick count of the last user input; CheckIdleWorkStation
        /// uses it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Locks the interactive session; used only by CheckIdleWorkStation.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool LockWorkStation();

        public MainContent()
        {
            // InitializeComponent runs first so that XAML elements such as notifyWin exist before
            // the steps below use them.
            InitializeComponent();
            // self is set before anything else, so static helpers such as OpenTradeAccount that go
            // through self have an instance from this point on.
            self = this;
            login_id = "";
            // The value is stored as a string; "0" is the fallback when the property is not set.
            DoNotShowMainWindow = Func.GetAppCommonProperty("DoNotShowMainWindow", "0").ToString();

            // Handlers are attached right after the API is created, before the rest of start-up,
            // so callbacks that arrive early are not lost.
            memberAPI = new TCMemberLoginAPILib.MemberLoginAPI();
            memberAPI.OnSetTopic += memberAPI_OnSetTopic;
            memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
            memberAPI.OnGeneralServiceUpdate += MemberAPI_OnGeneralServiceUpdate;

            //啟動畫面
            startWin = new Window
            {
                Title = Func.GetResource("App.Name", "APP Manager").ToString(),
                Content = new TextBlock { Text = Func.GetResource("App.Name", "APP Manager").ToString(), Margin = new Thickness(40), FontSize = 20 },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            // Makes the tray icon and its menu; loginMenuItem is set inside.
            CreateNotifyIcon();

            //頁面
            page1 = page1_3 = new AppList();
            new AppManagement();
            page8 = new SystemSettingPage();
            appStoreWin = new AppStoreWindow();
            // If Prop.MainWindow is null or its content is not a Grid, root is null and the
            // floating-mode control is not added.
            Grid root = Prop.MainWindow == null ? null : Prop.MainWindow.Content as Grid;
            if (root != null)
                root.Children.Add(new FloatingModeUserControl { Visibility = Visibility.Collapsed });
            messageBoxContainer = new MessageBoxContainer();
            // The message container becomes the only child of notifyWin.
            notifyWin.Child = messageBoxContainer;

            // The status bar is set only when the main window has an element named border_status
            // that is a Border; otherwise this step is skipped.
            Border border_status = Prop.MainWindow == null ? null : Prop.MainWindow.FindName("border_status") as Border;
            if (border_status != null)
            {
                border_status.Child = new StatusBar();
            }

            //計時器：系統更新檢查、應用程式清單
            timerStartTime = Common.GetSystemUpdateTimerTime();
            // Both timers are created with Timeout.Infinite for due time and period, so neither
            // fires until Change is called; this keeps update checks and app-list loading from
            // starting before start-up is finished.
            updateTimer = new System.Threading.Timer(DoCheckSystemUpdateTimer, null, Timeout.Infinite, Timeout.Infinite);
            appIdListTimer = new System.Threading.Timer(LoadAppsIdFromServer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>系統列圖示與右鍵選單</summary>
        private void CreateNotifyIcon()
        {
            // Builds the tray icon. Each menu item's Tag holds a command key that the shared
            // mi_Click handler reads.
            m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            m_notifyIcon.Text = Func.GetResource("App.Name", "APP Manager").ToString();
            // Takes the icon from the entry assembly's file; if there is no entry assembly, it
            // uses the main module of the current process.
            m_notifyIcon.Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Process.GetCurrentProcess().MainModule.FileName);
            m_notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            // Each pair is a Tag key and a label. The order of this array is the order of the
            // menu.
            foreach (string[] item in new string[][] {
                new string[] { "2", "My APPs" }, new string[] { "4", "Trade Connections" }, new string[] { "3", "Quote Connections" },
                new string[] { "1", "System Setting" }, new string[] { "5", "Lock" }, new string[] { "log", "Message Log" },
                new string[] { "help", "Help" }, new string[] { "0", "Help Site" }, new string[] { "unlock", "Unlock" },
                new string[] { "loginout", Func.GetResource("APPM.k807", "Log in").ToString() }, new string[] { "close", "Exit" } })
            {
                System.Windows.Forms.ToolStripMenuItem mi = new System.Windows.Forms.ToolStripMenuItem(item[1]);
                mi.Tag = item[0];
                mi.Click += mi_Click;
                // Only help, help site, message log and exit start enabled; every other item
                // begins disabled.
                mi.Enabled = item[0] == "help" || item[0] == "0" || item[0] == "log" || item[0] == "close";
                // The unlock item is the only one that starts hidden.
                mi.Visible = item[0] != "unlock";
                m_notifyIcon.ContextMenuStrip.Items.Add(mi);
                // The login/logout item is kept in loginMenuItem so other code can reach it after
                // the menu is built.
                if (item[0] == "loginout")
                    loginMenuItem = mi;
            }
            m_notifyIcon.MouseClick += m_notifyIcon_MouseClick;
            m_notifyIcon.MouseDoubleClick += m_notifyIcon_MouseDoubleClick;
        }

        /// <summary>會員 API 的主題：交給執行緒集區處理，避免卡住呼叫端</summary>
        public void memberAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // pvParam is passed by ref but is used only as a string copy; null stays null instead
            // of becoming text.
            MemberAPIOnSetTopicStruct args = new MemberAPIOnSetTopicStruct();
            args.strTopic = strTopic;
            args.lParam = lParam;
            args.strParam = strParam;
            args.pvparam = pvParam == null ? null : pvParam.ToString();
            //閒置鎖定
            if (strTopic == "App_LockScreen")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(LockScreen));
                return;
            }
            // Every other topic goes to the thread pool twice, once to HandleMemberAPIOnSetTopic
            // and once to ProcessRequest. The two run on their own, with no set order between
            // them, and this callback returns at once.
            ThreadPool.QueueUserWorkItem(HandleMemberAPIOnSetTopic, args);
            ThreadPool.QueueUserWorkItem(delegate { ProcessRequest(args.strTopic, args.strParam, args.pvparam); });
        }

        /// <summary>會員 API 的訊息：轉成 JSON 排入佇列後由 DequeueCommandMsg 顯示 (權限的通知 MsgType 4、MsgCode ≥ 0 不是警示)</summary>
        private void memberAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            // Type 4 with a code of 0 or above is never queued or shown; negative codes of type 4
            // fall through and are shown like any other message.
            if (nMsgType == 4 && nMsgCode >= 0)
            {
                // 權限已載入：可向交易進階 API 取委託安全設定 (尚未就緒時等交易警示設定載入後再取)
                if (nMsgCode == 0)
                {
                    // The ready flag is set before GetOrderSecurity runs, so anything that checks
                    // it during that call already sees true.
                    Setting.is_COMMAND_MSG_PERMISSION_READY = true;
                    Setting.GetOrderSecurity();
                }
                return;
            }
            JObject jo = null;
            try
            {
                // A null message is read as an empty string. Deserializing empty text gives null,
                // and JSON that is not an object, such as an array or a number, fails the cast, so
                // both end in the fallback below.
                jo = JsonConvert.DeserializeObject(strMsgString ?? "") as JObject;
            }
            catch (JsonException)
            {
            }
            if (jo == null)
            {
                jo = new JObject();
                // For example, the text "hello" becomes {"MsgText":"hello"} before the type and
                // code are added.
                jo["MsgText"] = strMsgString ?? "";
            }
            // MsgType and MsgCode always come from the callback's arguments and overwrite any keys
            // of the same name in the message.
            jo["MsgType"] = nMsgType;
            jo["MsgCode"] = nMsgCode;
            commandMsg_queue.Enqueue(jo.ToString(Formatting.None));
            // One dequeue work item is queued for each message, so messages are enqueued in
            // arrival order, though the work items may run at the same time.
            ThreadPool.QueueUserWorkItem(delegate { DequeueCommandMsg(); });
        }
    
        #region settings pages
        /// <summary>
        /// 設定與帳號頁面 (共用)：交易帳號 page3、報價連線 page4、系統設定 page5、說明 page6、帳號群組 page10、
        /// 版面 page11、風控、部位轉倉、交易偏好等，與交易帳號連線視窗。於 ComponentsReady 讀完版本類型後建立，
        /// 因各頁依版本與主視窗版型決定顯示。
        /// </summary>
        public void CreateSettingPages()
        {
            // page3 serves as the "already built" marker: once it is set, a second call returns
            // without creating anything.
            if (page3 != null)
                return;
            page3 = new TradeAccount();
            page4 = new QuoteAccountEX();
            page5 = new Setting();
            page6 = new Help();
            page10 = new TradeAccountGroup();
            page11 = new LayoutSetting();
            // Reuses the existing WorkSpace.self instead of building a new workspace.
            page9 = WorkSpace.self;
            riskSetting = new RiskSetting();
            positionTransfer = new PositionTransfer();
            tradePreference = new TradePreference();
            slicedSetting = new SlicedSetting();
            marketConvertSetting = new MarketConvertSetting();
            investGropuSetting = new InvestGroupSetting();
            generalSetting = new GeneralSetting();
            // The connection window is made together with the pages, so it also exists only after
            // this first call.
            connWin = new ConnectionWindow();
        }

        /// <summary>登入後連上各設定頁使用的核心 API (已連上的不重複)</summary>
        private void ConnectSettingAPIs()
        {
            // All of these calls need CreateSettingPages to have run; if page3, page4,
            // positionTransfer or riskSetting is still null, the call throws a
            // NullReferenceException.
            QuoteAPIConnect();
            page3.TradeAccountAPIConnect();
            page4.QuoteAccountAPIConnect();
            page4.QuoteAdvAPIConnect();
            positionTransfer.TradeAPIConnect();
            riskSetting.QueryUserConfig();
            Setting.TradeAdvAPIConnect();
        }

        /// <summary>
        /// The launcher's quote API (the two-step codes' queries, the investment groups' products), made at log-in;
        /// quoteAPI_connected follows its status (MsgType 2: code 1 connected, 0 not).
        /// </summary>
        private void QuoteAPIConnect()
        {
            // Only one quote API is made; later calls return early and leave the first instance
            // and its handler as they are.
            if (QuoteAPI != null)
                return;
            TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            api.OnCommandMsg += (type, code, msg) =>
            {
                // Messages that are not type 2, or that carry any other code, leave
                // quoteAPI_connected unchanged.
                if (type == 2 && (code == 0 || code == 1))
                    quoteAPI_connected = code == 1;
            };
            // The handler is attached and the field set before Connect, so a status message during
            // connecting is caught and a second call already returns early.
            QuoteAPI = api;
            // Connects to the TCHostAddress setting, or to "." when it is not set.
            api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), TCSystemName);
        }

        /// <summary>開戶：開啟開戶網址 (OpenAccountUrl，否則券商清單 BrokerListUrl)</summary>
        public static void OpenTradeAccount()
        {
            // OpenAccountUrl is used first and BrokerListUrl only when it is empty; when both are
            // empty, nothing opens.
            string url = Func.GetAppGlobalPermanentData("OpenAccountUrl", "");
            if (url == "")
                url = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
            if (url != "")
                self.ShowWebPage(Application.Current.MainWindow, url, false);
        }

        /// <summary>
        /// Loads the remembered "broker-account" entries from one comma-joined string; empty pieces
        /// are dropped, so an empty setting gives an empty list.
        /// </summary>
        public static void ReadTradeAccountRememberPwd()
        {
            list_broker_acc_remember_pwd = Func.GetAppPermanentData("TradeAccountRememberPwd", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Writes the list back as a comma-joined string, in the format ReadTradeAccountRememberPwd
        /// reads.
        /// </summary>
        public static void SaveTradeAccountRememberPwd()
        {
            Func.SetAppPermanentData("TradeAccountRememberPwd", string.Join(",", list_broker_acc_remember_pwd));
        }

        /// <summary>閒置鎖定電腦：每秒檢查，無輸入達 LockIdleTime 秒即鎖定一次，有輸入後再次計時</summary>
        public void SetIdleTimer()
        {
            int minutes;
            // The setting is in minutes and defaults to "10", which gives 600 seconds, and "5"
            // gives 300. Text that does not parse, or a value of 0 or less, leaves LockIdleTime
            // unchanged.
            if (int.TryParse(Func.GetAppCommonProperty("LockIdleTime", "10").ToString(), out minutes) && minutes > 0)
                LockIdleTime = minutes * 60;
            // The old timer is disposed before a new one is made, so calling this again never
            // leaves two timers checking at once.
            if (idleTimer != null)
                idleTimer.Dispose();
            // Clearing the flag lets the new timer lock again even if the last idle spell had
            // already locked.
            idleLocked = false;
            // Runs on a thread-pool timer once a second, starting one second after it is created.
            idleTimer = new System.Threading.Timer(CheckIdleWorkStation, null, 1000, 1000);
        }

        private void CheckIdleWorkStation(object state)
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            // cbSize must be set to the struct's size before the call, or GetLastInputInfo fails.
            info.cbSize = (uint)Marshal.SizeOf(info);
            // If the call fails, this tick is skipped and the flag is left as it is.
            if (!GetLastInputInfo(ref info))
                return;
            // Both values are millisecond tick counts read as uint, so the subtraction still gives
            // the right gap after Environment.TickCount wraps. For example, 700000 - 50000 =
            // 650000 ms, which is 650 seconds.
            uint idle = ((uint)Environment.TickCount - info.dwTime) / 1000;
            // With LockIdleTime at 600, an idle time of 650 seconds locks the station once; later
            // ticks do nothing until new input brings the idle time below 600 and clears the flag.
            if (idle < LockIdleTime)
                idleLocked = false;
            else if (!idleLocked)
            {
                idleLocked = true;
                LockWorkStation();
            }
        }

        /// <summary>委託狀態提醒：交易進階 API 連上後 ("1")，將系統設定的提醒時間告知核心</summary>
        public void OrderStatusAlert(string enable)
        {
            // Only "1" restores the alert times; any other value, null included, does nothing.
            if (enable == "1")
                Setting.RestoreOrderStatusAlert();
        }
        #endregion
    }
}
