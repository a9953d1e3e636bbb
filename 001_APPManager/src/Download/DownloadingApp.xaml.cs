/*
 * Downloads an application or component package on a background thread while showing progress,
 * then replaces the installed folder with the package's contents. StartDownload runs the whole
 * sequence: download into the Update folder, raise the download event, delete the old folder
 * unless this is a first install, unzip with the encoding named by AppBinaryEncoding, delete the
 * zip, then raise the installed or failed event and close the window. All of these events fire on
 * the background thread.
 */
using I4Framework;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace APPManager.Download
{
    /// <summary>
    /// 應用程式 (isApp) 或元件的下載與安裝：伺服器的 AppBinary (ID、VER，未指定版本即最新版) 下載至 Update\，
    /// 解壓至 AppFiles\appId (元件為 ControllersFiles\appId)。cancelDownload 為 true 時中止。
    /// </summary>
    public partial class DownloadingApp : Window
    {
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        /// <summary>
        /// Static, so it is shared by every download window. StartDownload resets it to false, and
        /// the progress handler checks it on each progress report.
        /// </summary>
        public static bool cancelDownload = false;

        public string appId = "";
        public string appName = "";
        public string localVersion = "";
        public string version = "";
        public string category = "";
        private readonly bool isApp;
        private readonly bool isFirstInstall;

        public DownloadingApp(string appId, string appName, string localVersion, string version, string time, string status, string category, bool isApp, bool isFirstInstall)
        {
            InitializeComponent();
            this.appId = appId;
            this.appName = appName;
            this.localVersion = localVersion ?? "";
            this.version = version ?? "";
            this.category = category;
            this.isApp = isApp;
            this.isFirstInstall = isFirstInstall;
            text_name.Text = appName + " " + this.version;
            text_msg.Text = Func.GetResource("APPM.k908", "is downloading...").ToString();
        }

        public void StartDownload()
        {
            cancelDownload = false;
            // An empty version asks for the latest package, which is saved as appId.latest.zip;
            // for example, version "1.2" gives Update\appId.1.2.zip.
            string zip = Func.LocalPath(Prop.AppRootPath + "Update\\" + appId + "." + (version == "" ? "latest" : version) + ".zip");
            string target = (isApp ? MainContent.AppFilesPath : MainContent.controllerPath) + appId;
            new Thread(() =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(zip));
                    using (WebClient client = new WebClient())
                    {
                        if (MainContent.m_proxy != null)
                            client.Proxy = MainContent.m_proxy;
                        client.DownloadProgressChanged += (s, e) =>
                        {
                            // Cancelling makes the download task end as cancelled, so Wait throws
                            // and the catch removes the partial zip and reports failure.
                            if (cancelDownload)
                                client.CancelAsync();
                            // The callback runs off the UI thread, so the progress bar is updated
                            // through the window's dispatcher.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => progressBar.Value = e.ProgressPercentage));
                        };
                        client.DownloadFileTaskAsync(ServerFile.Url("AppBinary", "ID", appId, "VER", version, "LOCAL", localVersion), zip).Wait();
                    }
                    // Raised before the old version is removed, so a later delete or unzip failure
                    // can still follow this event.
                    if (OnDownloadCompletedEvent != null)
                        OnDownloadCompletedEvent(this, EventArgs.Empty);

                    // 舊版移除後解壓 (首次安裝沒有舊版)
                    if (!isFirstInstall && Directory.Exists(target))
                        MainContent.DeleteDirectory(target, this);
                    Encoding encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                    if (!MainContent.UnZip(zip, target, encoding))
                        throw new IOException("unzip failed " + zip);
                    File.Delete(zip);
                    Finish(true, "");
                }
                catch (Exception ex)
                {
                    // Any failure, cancellation included, deletes the zip. An old folder that was
                    // already deleted before a failed unzip is not restored.
                    if (File.Exists(zip))
                        File.Delete(zip);
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[DownloadingApp] " + appId + " " + ex.Message);
                    Finish(false, ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        private void Finish(bool installed, string error)
        {
            if (installed && OnInstalledCompletedEvent != null)
                OnInstalledCompletedEvent(this, EventArgs.Empty);
            if (!installed && OnFailedEvent != null)
                OnFailedEvent(this, new I4EventArgs(Define.Status.ComponentsReady, error));
            // Posted to the UI thread. The IsLoaded check skips closing a window that was never
            // shown or is already closed.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { if (IsLoaded) Close(); }));
        }
    }
}
