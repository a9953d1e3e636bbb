/*
 * Downloads from the update server through URLs built by ServerFile.Url: component version
 * lookups, component update packages written to the Update folder and recorded in update.xml, and
 * store images held in memory. Each class reports its outcome by raising its completed or failed
 * event synchronously on the calling thread, and failures carry an I4EventArgs. AppManagerBinary
 * also returns a bool.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using static I4Framework.Serializable;

namespace APPManager.Download
{
    /// <summary>非同步網路要求的狀態 (FinishWebRequest 取回 request)</summary>
    public class WebRequestState
    {
        public HttpWebRequest request = null;
    }

    /// <summary>向伺服器的下載：ServerURL + 指令 + 參數，存成檔案</summary>
    internal static class ServerFile
    {
        /// <summary>
        /// args are name/value pairs. A pair whose value is null or empty is skipped, and a
        /// trailing name with no value is ignored. The first kept pair is joined with ? unless the
        /// URL already contains one, and only the values are escaped. Example: Url("AppBinary",
        /// "ID", "a1", "VER", "", "LOCAL", "2") gives ServerURL + "AppBinary?ID=a1&amp;LOCAL=2".
        /// </summary>
        public static string Url(string command, params string[] args)
        {
            StringBuilder url = new StringBuilder(MainContent.ServerURL + command);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (string.IsNullOrEmpty(args[i + 1]))
                    continue;
                url.Append(url.ToString().Contains("?") ? "&" : "?");
                url.Append(args[i] + "=" + Uri.EscapeDataString(args[i + 1]));
            }
            return url.ToString();
        }

        /// <summary>
        /// Writes to file.part first and moves it over the target only after DownloadFile returns,
        /// so a failed download throws before any existing file is deleted. The configured proxy is
        /// applied when one is set.
        /// </summary>
        public static void DownloadTo(string url, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (WebClient client = new WebClient())
            {
                if (MainContent.m_proxy != null)
                    client.Proxy = MainContent.m_proxy;
                client.DownloadFile(url, file + ".part");
            }
            if (File.Exists(file))
                File.Delete(file);
            File.Move(file + ".part", file);
        }
    }

    /// <summary>系統元件 (AppManager、TCore、PermanentData、Files、UpdateManager) 在伺服器上的版本</summary>
    public class AppManagerInfo
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public string version = "";

        /// <summary>向伺服器查詢 id 的版本 (AppManagerInfoMulti)；查不到即失敗</summary>
        public void Download(string id)
        {
            // Runs synchronously, so the lookup happens on the caller's thread and the event fires
            // before Download returns. When id is missing from the result, TryGetValue leaves
            // version null and the failed event carries the id.
            Dictionary<string, string> result = new AppManagerInfoSync().CheckAndDownload(id);
            if (result.TryGetValue(id, out version))
            {
                if (OnCompletedEvent != null)
                    OnCompletedEvent(this, EventArgs.Empty);
            }
            else if (OnFailedEvent != null)
            {
                OnFailedEvent(this, new I4EventArgs(Define.Status.ComponentsReady, id));
            }
        }
    }

    /// <summary>
    /// 系統元件的更新包：下載 id.version.zip 至 Update\，成功後 update.xml 的 newVerKey 記為 version
    /// (下次啟動由更新程式套用)。
    /// </summary>
    public class AppManagerBinary
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public string zipFile = "";

        /// <summary>
        /// newVerKey is written to update.xml only after the zip is fully downloaded, so a failed
        /// download leaves update.xml unchanged. Any exception, whether from the download or from
        /// reading or writing update.xml, is logged, raises OnFailedEvent with its message and
        /// returns false.
        /// </summary>
        public bool Download(string id, string version, string newVerKey, string currVersion = "")
        {
            try
            {
                zipFile = Prop.AppRootPath + "Update\\" + id + "." + version + ".zip";
                ServerFile.DownloadTo(ServerFile.Url("AppManagerBinary", "NAME", id, "VER", version, "CUR", currVersion), Func.LocalPath(zipFile));
                Property<string, string> updateData = Common.ReadUpdateXml();
                updateData[newVerKey] = version;
                Common.WriteUpdateXml(updateData);
                if (OnDownloadCompletedEvent != null)
                    OnDownloadCompletedEvent(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[AppManagerBinary] " + id + " " + version + " " + ex.Message);
                if (OnFailedEvent != null)
                    OnFailedEvent(this, new I4EventArgs(Define.Status.ComponentsReady, ex.Message));
                return false;
            }
        }
    }

    /// <summary>應用程式商店的圖片 (標籤圖示等)：下載至 ImageMemStream，imageFileName 為檔名</summary>
    public class AppScreen
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public int index = 0;
        public string name = "";
        public string imageFileName = "";
        public MemoryStream ImageMemStream = null;

        /// <summary>
        /// When isReview is false an empty REVIEW value is sent, and Url drops it from the query.
        /// The whole image is read into ImageMemStream, which replaces any earlier stream.
        /// </summary>
        public void Download(string source, bool isReview, string fileName)
        {
            try
            {
                imageFileName = fileName;
                using (WebClient client = new WebClient())
                    ImageMemStream = new MemoryStream(client.DownloadData(ServerFile.Url("AppScreen", "FILE", fileName, "SRC", source, "REVIEW", isReview ? "1" : "")));
                if (OnCompletedEvent != null)
                    OnCompletedEvent(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                if (OnFailedEvent != null)
                    OnFailedEvent(this, new I4EventArgs(Define.Status.ComponentsReady, "[AppScreen] " + fileName + " " + ex.Message));
            }
        }
    }
}
