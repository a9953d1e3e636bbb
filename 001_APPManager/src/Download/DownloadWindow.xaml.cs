/*
 * Downloads the system component update packages on a background thread when the window loads,
 * then records the overall outcome in CheckSystemUpdateSync and closes itself. Callers set the id
 * and version fields before the window loads, and a component whose id is empty is skipped.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace APPManager.Download
{
    /// <summary>
    /// 系統更新的下載視窗：下載設定了 id 與伺服器版本的元件 (TCore、AppManager、PermanentData、Files) 更新包，
    /// 全部成功時 CheckSystemUpdateSync.force_downloadSuccess 為 true，任一失敗時 downloadError 為 true，然後關閉。
    /// </summary>
    public partial class DownloadWindow : Window
    {
        public string tcore_id = "", tcore_server_ver = "", tcore_curr_ver = "";
        public string appm_id = "", appm_server_ver = "", appm_curr_ver = "";
        public string pdata_id = "", pdata_server_ver = "", pdata_curr_ver = "";
        public string files_id = "", files_server_ver = "", files_curr_ver = "";

        public DownloadWindow(string name, string version, string text, bool showCancel)
        {
            InitializeComponent();
            text_name.Text = name + " " + version;
            text_msg.Text = text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                bool ok = true;
                // &= does not short-circuit, so every component that has an id is still downloaded
                // after an earlier one fails. If no ids are set, ok stays true and success is
                // reported.
                if (tcore_id != "") ok &= new AppManagerBinary().Download(tcore_id, tcore_server_ver, "TCoreNewVer", tcore_curr_ver);
                if (appm_id != "") ok &= new AppManagerBinary().Download(appm_id, appm_server_ver, "AppManagerNewVer", appm_curr_ver);
                if (pdata_id != "") ok &= new AppManagerBinary().Download(pdata_id, pdata_server_ver, "PermanentDataNewVer", pdata_curr_ver);
                if (files_id != "") ok &= new AppManagerBinary().Download(files_id, files_server_ver, "FilesNewVer", files_curr_ver);
                if (ok)
                    CheckSystemUpdateSync.force_downloadSuccess = true;
                else
                    CheckSystemUpdateSync.downloadError = true;
                // Close must run on the UI thread, so it is posted to the window's dispatcher from
                // the worker thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Close));
            }) { IsBackground = true }.Start();
        }
    }
}
