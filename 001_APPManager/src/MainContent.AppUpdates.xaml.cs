using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        public System.Threading.Timer autoUpdateTimer;

        public static MainContent self;

        public static String TCSystemName;
        public static String login_id;
        public static String DoNotShowMainWindow;

        public static Dictionary<String, String> dict_force_update = null;
        public static String NewAppManager = "";
        public static String MainWindowPostfix = "";

        public static List<AppListItem> list_appListItemBig2 = new List<AppListItem>();
        public static List<AppListItemSmall> list_appListItemSmall = new List<AppListItemSmall>();

        public static List<String> update_queue = new List<String>();

        public static Boolean isFirstLoadDefaultAppLayout = true;

        private void AutoUpdateApp(object state)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, "[AutoUpdateApp] start");
                APPManager.Download.DownloadingApp.cancelDownload = false;

                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemSmall each in AppManagement.self.stackPanel.Children)
                            {
                                if (each.btn_update.Visibility == Visibility.Visible)
                                {
                                    if (!update_queue.Contains(each.appId))
                                    {
                                        update_queue.Add(each.appId);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    RemoveFromUpdateQueue();

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                            {
                                if (update_queue.Contains(item.appId))
                                {
                                    item.btn_update.IsEnabled = false;
                                    item.btn_delete.IsEnabled = false;

                                    if (item.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString())
                                        item.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                }
                            }

                            if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                foreach (AppListItem item in list_appListItemBig2)
                                {
                                    if (update_queue.Contains(item.appId))
                                    {
                                        item.btn_execute.Visibility = Visibility.Collapsed;
                                        item.btn_install.Visibility = Visibility.Visible;
                                        item.btn_install.IsEnabled = false;

                                        if (item.btn_execute.Content.ToString() == Func.GetResource("APPM.k2005", "Go").ToString() ||
                                            item.btn_execute.Content.ToString() == Func.GetResource("APPM.k2001", "Execute").ToString())
                                            item.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }
                                }
                            }

                            if (Common.version_type == Common.VersionType.AlgoStarsOEM && !TCSystemName.StartsWith("AlgoMaster"))
                            {
                                foreach (Object item in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem ai_app = item as AppListItem;
                                    if (ai_app != null)
                                    {
                                        if (update_queue.Contains(ai_app.appId))
                                        {
                                            ai_app.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                            ai_app.text_status.Visibility = Visibility.Visible;
                                            ai_app.border_highlight.Visibility = Visibility.Collapsed;
                                            ai_app.grid.Cursor = Cursors.Arrow;
                                        }
                                    }
                                }
                            }

                            CheckUpdateQueue();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (NewAppManager == "0")
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (Object item in AppList.self.stackPanel1.Children)
                            {
                                AppListItem ai_app = item as AppListItem;
                                if (ai_app != null)
                                {
                                    if (ai_app.hasNewVersion)
                                    {
                                        if (!update_queue.Contains(ai_app.appId))
                                        {
                                            update_queue.Add(ai_app.appId);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    RemoveFromUpdateQueue();

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            foreach (Object item in AppList.self.stackPanel1.Children)
                            {
                                AppListItem ai_app = item as AppListItem;
                                if (ai_app != null)
                                {
                                    if (update_queue.Contains(ai_app.appId))
                                    {
                                        ai_app.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString();
                                        ai_app.text_status.Visibility = Visibility.Visible;
                                        ai_app.border_highlight.Visibility = Visibility.Collapsed;
                                        ai_app.grid.Cursor = Cursors.Arrow;
                                    }
                                }
                            }

                            CheckUpdateQueue();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                if (autoUpdateTimer != null)
                {
                    autoUpdateTimer.Dispose();
                    autoUpdateTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RemoveFromForceUpdateQueue()
        {
            foreach (Process pp in Process.GetProcesses())
            {
                try
                {
                    if (dict_force_update != null)
                    {
                        foreach (String key in dict_force_update.Keys.ToList<String>())
                        {
                            if (pp.MainModule.FileName.ToString().StartsWith(Prop.AppRootPath + "AppFiles\\" + key + "\\"))
                            {
                                dict_force_update.Remove(key);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void RemoveFromUpdateQueue()
        {
            foreach (Process pp in Process.GetProcesses())
            {
                try
                {
                    if (update_queue != null)
                    {
                        foreach (String each in update_queue.ToList<String>())
                        {
                            if (pp.MainModule.FileName.ToString().StartsWith(Prop.AppRootPath + "AppFiles\\" + each + "\\"))
                            {
                                update_queue.Remove(each);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void CheckForceUpdateQueue()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, "[CheckForceUpdateQueue] dict_force_update.count=" + dict_force_update.Count.ToString());

                if (AppList.self == null)
                {
                    foreach (AppListItemSmall item in list_appListItemSmall)
                    {
                        if (item.isUpdateing)
                        {
                            return;
                        }
                    }

                    String delete_key = "";
                    foreach (String app_id in dict_force_update.Keys.ToList<String>())
                    {
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.appId == app_id)
                            {
                                delete_key = app_id;

                                Boolean show_lb_cancel = false;
                                Boolean show_dialog = false;

                                if (Common.version_type == Common.VersionType.TW || DoNotShowMainWindow == "1")
                                {
                                    show_dialog = true;
                                }

                                Func.SystemLogger(Define.LogStatus.Debug, this, "[CheckForceUpdateQueue] 強制更新 " + app_id + " ver=" + dict_force_update[app_id]);
                                item.DoUpdate(dict_force_update[app_id], 2, false, false, show_dialog, show_lb_cancel);

                                dict_force_update.Remove(delete_key);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void CheckUpdateQueue()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, "[CheckUpdateQueue] update_queue.count=" + update_queue.Count.ToString());

                if (Common.version_type == Common.VersionType.TW)
                {
                    if (isFirstLoadDefaultAppLayout && update_queue.Count <= 0)
                    {
                        isFirstLoadDefaultAppLayout= false;
                        if (login_id != "")
                        {
                            LoadDefaultAppLayout();
                        }
                        Func.SystemLogger(Define.LogStatus.Debug, this, "LoadDefaultAppLayout...........5");
                        return;
                    }
                }

                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    foreach (AppListItemSmall item in list_appListItemSmall)
                    {
                        if (item.isUpdateing)
                        {
                            return;
                        }
                    }

                    String delete_key = "";

                    foreach (String app_id in update_queue.ToList<String>())
                    {
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.appId == app_id)
                            {
                                delete_key = app_id;

                                Boolean show_lb_cancel = true;
                                if (update_queue.Contains(app_id))
                                {
                                    show_lb_cancel = false;
                                }

                                Boolean show_dialog = false;

                                if (Common.version_type == Common.VersionType.TW || DoNotShowMainWindow == "1")
                                {
                                    show_dialog = true;
                                }

                                item.DoUpdate(null, 2, false, false, show_dialog, show_lb_cancel);

                                update_queue.Remove(delete_key);
                                return;
                            }
                        }
                    }
                }
                else if (NewAppManager == "0")
                {
                    foreach (Object item in AppList.self.stackPanel1.Children)
                    {
                        AppListItem ai_app = item as AppListItem;
                        if (ai_app != null)
                        {
                            if (ai_app.isUpdateing)
                            {
                                return;
                            }
                        }
                    }

                    String delete_key = "";

                    foreach (String app_id in update_queue.ToList<String>())
                    {
                        foreach (Object item in AppList.self.stackPanel1.Children)
                        {
                            AppListItem ai_app = item as AppListItem;
                            if (ai_app != null)
                            {
                                if (ai_app.appId == app_id)
                                {
                                    delete_key = app_id;
                                    ai_app.DoUpdate(2, false, false);
                                    update_queue.Remove(delete_key);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)((APPManager.Download.WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = resp.GetResponseStream())
                        {
                            String content = null;
                            if (resp.ContentEncoding == "gzip")
                            {
                                using (StreamReader reader = new StreamReader(new GZipStream(stream, CompressionMode.Decompress), String.IsNullOrEmpty(resp.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(resp.CharacterSet)))
                                {
                                    content = reader.ReadToEnd();
                                    reader.Close();
                                }
                            }
                            else
                            {
                                using (StreamReader reader = new StreamReader(stream, String.IsNullOrEmpty(resp.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(resp.CharacterSet)))
                                {
                                    content = reader.ReadToEnd();
                                    reader.Close();
                                }
                            }
                            stream.Close();
                            resp.Close();

                            if (content != null)
                            {
                                UpdateAppListFromJsonString(content, false, "");
                                CheckFavoriteApps();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
