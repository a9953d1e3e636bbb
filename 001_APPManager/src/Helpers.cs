/*
 * Small shared helpers for the application manager: bindable counters and clocks for the UI, JSON
 * posts to the margin center, network defaults, window activation, key=value parsing, and static
 * flags and proxy settings that other code reads. The two INotifyPropertyChanged classes raise
 * PropertyChanged so WPF bindings re-read their values. ServerTimeData raises it from a timer
 * because its values are computed on each read.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace APPManager
{
    /// <summary>AppManager_Command 主題的 lParam</summary>
    public enum AppCommandType { ShowUpdateButton = 6 }

    /// <summary>交給應用程式的命令 (AppManager_Command)</summary>
    public enum AppManagerCommand { lockscr = 5 }

    /// <summary>浮動模式顯示的委託數、成交數與洗價數</summary>
    public class FloatingModeData : INotifyPropertyChanged
    {
        private int orderCount, fillCount, washCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int OrderCount { get { return orderCount; } set { orderCount = value; Changed("OrderCount"); } }
        public int FillCount { get { return fillCount; } set { fillCount = value; Changed("FillCount"); } }
        public int WashCount { get { return washCount; } set { washCount = value; Changed("WashCount"); } }

        private void Changed(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>伺服器時間 (本機時間加上 TimeDiff 秒) 與本機時間，每秒更新</summary>
    public class ServerTimeData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored in a field so the timer stays referenced. It first fires after 1000 ms and then
        /// every 1000 ms on a thread pool thread.
        /// </summary>
        private readonly Timer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>伺服器與本機的時間差 (秒)</summary>
        public int TimeDiff { get; set; }
        /// <summary>
        /// Computed at read time; for example, a TimeDiff of -5 at local time 10:00:03 gives
        /// 09:59:58.
        /// </summary>
        public string ServerTime { get { return DateTime.Now.AddSeconds(TimeDiff).ToString("HH:mm:ss"); } }
        public string LocalTime { get { return DateTime.Now.ToString("HH:mm:ss"); } }

        public ServerTimeData()
        {
            timer = new Timer(delegate
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ServerTime"));
                    PropertyChanged(this, new PropertyChangedEventArgs("LocalTime"));
                }
            }, null, 1000, 1000);
        }
    }

    /// <summary>會員的券商清單</summary>
    public class MemberList
    {
        public class Broker
        {
            public string BrokerID = "";
            public string BrokerName = "";
        }

        public List<Broker> brokerList = new List<Broker>();
    }

    /// <summary>保證金中心：以 JSON 向其網址 (MarginCenterTokenUrl / MarginCenterLoginUrl) 取得權杖與登入</summary>
    public class HttpBrowser
    {
        /// <summary>
        /// Both calls post to a URL read from the global permanent data, and the caller supplies
        /// the JSON body.
        /// </summary>
        public string SendToGetToken(string postString)
        {
            return Post(Func.GetAppGlobalPermanentData("MarginCenterTokenUrl", ""), postString);
        }

        public string NetTradeLogin(string postString)
        {
            return Post(Func.GetAppGlobalPermanentData("MarginCenterLoginUrl", ""), postString);
        }

        /// <summary>
        /// An empty URL setting returns "" without sending anything. Otherwise UploadString posts
        /// the JSON and returns the response body, and request errors propagate to the caller.
        /// </summary>
        private static string Post(string url, string json)
        {
            if (url == "")
                return "";
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Encoding = Encoding.UTF8;
                return client.UploadString(url, json);
            }
        }
    }

    /// <summary>會員對應用程式的動作 (如遠端下架) 記入 log</summary>
    public class LogMemberAction
    {
        public void LogAction(string loginId, string appId, string version, string regions, string action)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[LogAction] id=" + loginId + " app=" + appId + " ver=" + version + " regions=" + regions + " action=" + action);
        }
    }

    /// <summary>網路要求的共用設定</summary>
    public static class WebRequestHelper
    {
        /// <summary>TLS 1.2 與每個伺服器的連線數 (WebRequestHelper_ConnectionLimit，預設 10)</summary>
        public static void InitWebRequestHelper()
        {
            // |= adds TLS 1.2 while keeping any protocols already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            int limit;
            // A missing or non-numeric setting falls back to 10 connections per server.
            if (!int.TryParse(Func.GetAppCommonProperty("WebRequestHelper_ConnectionLimit", "10").ToString(), out limit))
                limit = 10;
            ServicePointManager.DefaultConnectionLimit = limit;
            // POST bodies are sent without waiting for a 100-Continue reply. These
            // ServicePointManager defaults apply to connections opened afterwards, so this method
            // belongs before the first request.
            ServicePointManager.Expect100Continue = false;
        }
    }

    /// <summary>全域滑鼠掛鉤：結束前解除 (未掛上時不做事)</summary>
    public static class MouseHook
    {
        public static IntPtr hookHandle = IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        public static void UnSetMouseHook()
        {
            // Resetting the handle to zero makes a second call do nothing.
            if (hookHandle != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hookHandle);
                hookHandle = IntPtr.Zero;
            }
        }
    }

    public static class SystemWindows
    {
        /// <summary>把視窗帶到最前面 (還原、顯示、啟用)</summary>
        public static void GlobalActivate(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Show();
            window.Activate();
            // Turning Topmost on and then off brings the window above other windows without
            // leaving it pinned on top.
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }
    }

    public static class Functions
    {
        /// <summary>"KEY=value" 片段 (以空白、&amp; 或 ; 分隔) 中 key 的值，沒有時為空字串</summary>
        public static string GetValueFromKeyValueSeg(string text, string key)
        {
            // Splits on space, & and ; and returns the first segment that starts with key=,
            // matched case-sensitively. Example: ("ID=5&NAME=abc", "NAME") gives "abc", and the =
            // in the prefix keeps key "ID" from matching "IDX=1". Null text gives "".
            foreach (string seg in (text ?? "").Split(' ', '&', ';'))
            {
                if (seg.StartsWith(key + "="))
                    return seg.Substring(key.Length + 1);
            }
            return "";
        }
    }

    /// <summary>等待應用程式結束的視窗：核心通知 AppNotification QUIT 時 waitingQuit 為 true</summary>
    public partial class WaitingWindow2 : Window
    {
        public static bool waitingQuit = false;
    }
}

namespace APPManager.WebModules
{
    /// <summary>網頁模組使用的 Proxy 設定 (SetProxy 由使用者設定填入)</summary>
    public static class WebProxy
    {
        /// <summary>
        /// Starts with no proxy: server, port and credentials stay empty and m_proxyEnabled is
        /// false until something assigns them.
        /// </summary>
        public static string m_proxyServer = "";
        public static string m_proxyPort = "";
        public static string m_proxyUserName = "";
        public static string m_proxyPassword = "";
        public static bool m_proxyEnabled = false;
    }
}
