/*
 * Turns the app list from the server, or its cached copy, into the catalogue and management
 * panels. UpdateAppListFromJsonString first decides whether the new text replaces the stored list.
 * It then parses that list either as an array of app objects (NewAppManager "2") or as a
 * dictionary with CATE, DEL, HIDE and ADD sections. File work runs on the calling thread, while
 * panel changes are queued on the Dispatcher and awaited one app at a time through Done. Finally
 * it queues reorder and removal passes and refreshes the lists; IsPathUnderFolder guards every
 * deletion.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Xml;
using APPManager.Download;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Windows.Threading;
using System.Runtime.Remoting.Contexts;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Media.Animation;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// data is the fetched list text and appListUrl names its source for counting empty
        /// responses. isCache only stops tags from being reloaded for existing items. Every
        /// exception ends in the outer catch, which logs the stored list. A null data throws at the
        /// first Trim and is handled the same way.
        /// </summary>
        private void UpdateAppListFromJsonString(string data, bool isCache, string appListUrl)
        {
            try
            {
                // New non-empty text replaces json_appIdList and is persisted under AppIdList.
                // Empty text is counted as a failure for its URL. Text equal to the stored value
                // is kept as it is. The rest of the method always parses json_appIdList, not data,
                // so an empty response falls back to the last good list.
                if (this.json_appIdList != data && data.Trim() != "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[UpdateAppListFromJsonString] get app list data ok!!");
                    this.json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", this.json_appIdList);
                    list_applist_error_server.Clear();
                }
                else if (data.Trim() == "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppListFromJsonString] app list data is empty");

                    // Empty responses are counted per source. The first one for a URL only records
                    // it; the second and every later one raise the tray message, until a good
                    // response clears the list and the count restarts. An empty appListUrl is
                    // never recorded or reported.
                    if (appListUrl != "")
                    {
                        if (list_applist_error_server.Contains(appListUrl))
                        {
                            // The tray title is the app name resource followed by a
                            // culture-specific postfix from global permanent data.
                            string sTitle = Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                            string sMessage = Func.GetResource("APPM.k106", "App list error").ToString();
                            ShowSystemTrayMessage(sTitle,sMessage);
                        }
                        else
                        {
                            list_applist_error_server.Add(appListUrl);
                        }
                    }
                }
                else if (data.Trim() == "[]")
                {
                    // This branch is reached only when data equals the stored list, because
                    // differing non-empty text, including "[]", was already taken by the first
                    // branch. So an unchanged empty array still clears the failure list.
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppListFromJsonString] app list data = " + data);
                    this.json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", this.json_appIdList);
                    list_applist_error_server.Clear();
                }

                // Collects the ID of every app the list still carries. The removal passes queued
                // at the end drop every panel item whose ID is missing here, so an app is kept
                // only if it reaches an Add call below.
                List<string> add_appid = new List<string>();
                // NewAppManager "2" expects a JSON array of app objects; every other value expects
                // the dictionary format handled in the else branch.
                if (NewAppManager == "2")
                {
                    JArray array2 = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                    // When the stored list is not a JSON array, an array is rebuilt from the apps
                    // installed under AppRootPath plus AppFiles, and the method calls itself with
                    // it. The rebuilt text differs from the stored one, so the first branch stores
                    // and persists it. The recursive call then parses an array, which ends the
                    // recursion; with no installed apps the text is "[]", still an array.
                    if (array2 == null)
                    {
                        array2 = new JArray();
                        // AllDirectories visits nested folders too, so every subfolder name
                        // becomes a candidate ID. Names ending in _Logs are skipped, and folders
                        // whose AppInfo.xml lacks APPVER add nothing.
                        foreach (string path in Directory.GetDirectories(Prop.AppRootPath + "AppFiles", "*", SearchOption.AllDirectories))
                        {
                            string appid = new DirectoryInfo(path).Name;
                            if (appid.EndsWith("_Logs") == true)
                                continue;
                            JObject next = new JObject();
                            next["appid"] = appid;
                            Serializable.Property<string, string> property = AppInfo.GetAppInfoMap(path + "\\AppInfo.xml", this, true);
                            if (property != null && property.ContainsKey("APPVER"))
                            {
                                next["appname"] = property["APPNAME"];
                                next["target_audience"] = "";
                                next["force_update"] = "";
                                next["category"] = "";

                                JObject release = new JObject();
                                // Rebuilt entries get status_code "12" and the installed version,
                                // so they pass the non-review status filter below.
                                release["status_code"] = "12";
                                release["force_update"] = "";
                                release["version"] = property["APPVER"];
                                release["description"] = property["APPNAME"];
                                release["update_info"] = property["APPNAME"];
                                next["release"] = release;
                                array2.Add(next);
                            }
                        }
                        // Returning right after the recursive call means the finishing steps at
                        // the end of the method run only inside the recursion, not twice.
                        UpdateAppListFromJsonString(array2.ToString(Newtonsoft.Json.Formatting.None, null), false, appListUrl);
                        return;
                    }

                    if (array2 != null)
                    {
                        // Each object must carry appid, appname, target_audience, force_update and
                        // category. A missing one makes the indexer return null, ToString throws,
                        // and because this loop has no try of its own, the outer catch ends the
                        // whole update.
                        foreach (JObject data12 in array2)
                        {
                            string appid = data12["appid"].ToString();
                            string appname = data12["appname"].ToString();
                            // dict_appName overrides the server name for the same ID, for new
                            // items and for updated ones.
                            if (dict_appName.ContainsKey(appid))
                            {
                                appname = dict_appName[appid];
                            }
                            string target_audience = data12["target_audience"].ToString();
                            string force_update = data12["force_update"].ToString();
                            string category = data12["category"].ToString();
                            string status_code = "0";
                            string version = "";
                            string description = "";
                            string updatedAt = "";
                            string update_info = "";
                            JArray jarray_tag = null;
                            // tags is optional; when it is absent, jarray_tag stays null and is
                            // handed to StartLoadTag as it is.
                            if (data12["tags"] != null)
                            {
                                jarray_tag = data12["tags"] as JArray;
                            }

                            string forceBetaVersion = "";
                            string forceReleaseVersion = "";
                            if (data12["forceBetaVersion"] != null)
                            {
                                forceBetaVersion = data12["forceBetaVersion"].ToString();
                            }

                            if (data12["forceReleaseVersion"] != null)
                            {
                                forceReleaseVersion = data12["forceReleaseVersion"].ToString();
                            }
                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " forceBetaVersion=" + forceBetaVersion + " forceReleaseVersion=" + forceReleaseVersion);
                            // The release force version is the default. With isReviewVersion set
                            // and a non-empty forceBetaVersion, the beta value is used when the
                            // release value is empty, or when CompareVersion2(beta, release)
                            // returns true. For example, beta "2.0" with release "" gives "2.0";
                            // an empty beta always keeps the release value.
                            string force_update_ver = forceReleaseVersion;
                            if (isReviewVersion == true && string.IsNullOrEmpty(forceBetaVersion) == false)
                            {
                                if (string.IsNullOrEmpty(forceReleaseVersion))
                                {
                                    force_update_ver = forceBetaVersion;
                                }

                                if (string.IsNullOrEmpty(forceReleaseVersion) == false && CompareVersion2(forceBetaVersion, forceReleaseVersion))
                                {
                                    force_update_ver = forceBetaVersion;
                                }
                            }

                            string appinfo_file = AppFilesPath + appid + "\\" + "AppInfo.xml";

                            // The entry is removed first so that a requirement from an earlier
                            // list never survives. It is re-added below only when the installed
                            // copy calls for it.
                            if (dict_force_update.ContainsKey(appid))
                            {
                                dict_force_update.Remove(appid);
                            }

                            if (File.Exists(appinfo_file))
                            {
                                Serializable.Property<string, string> appInfo = AppInfo.GetAppInfoMap(appinfo_file, Application.Current, true);
                                // An entry is set when both the force version and the installed
                                // APPVER are non-empty and CompareVersion2(force version, APPVER)
                                // returns true. If AppInfo.xml exists but cannot be read or lacks
                                // APPVER, the entry is set unconditionally, even to an empty
                                // string. Apps without AppInfo.xml get no entry.
                                if (appInfo != null && appInfo.ContainsKey("APPVER"))
                                {
                                    if (!string.IsNullOrEmpty(force_update_ver) && !string.IsNullOrEmpty(appInfo["APPVER"]) && CompareVersion2(force_update_ver, appInfo["APPVER"]))
                                    {
                                        dict_force_update[appid] = force_update_ver;
                                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " version=" + appInfo["APPVER"] + " force_ver=" + force_update_ver + " --> 需要強制更新");
                                    }
                                }
                                else
                                {
                                    dict_force_update[appid] = force_update_ver;
                                }
                            }

                            JObject release = null;
                            bool is_review_ver = false;
                            // With isReviewVersion set, the object under the key review takes
                            // precedence over release, and is_review_ver records which one was
                            // chosen because it widens the accepted status codes. If neither
                            // object exists, the app never reaches add_appid and gets no panel
                            // work, so the removal pass drops it.
                            if (isReviewVersion == true && data12["review"] != null)
                            {
                                release = data12["review"] as JObject;
                                is_review_ver = true;
                            }
                            if (release == null && data12["release"] != null)
                            {
                                release = data12["release"] as JObject;
                            }
                            if (release != null)
                            {
                                if (release["status_code"] != null)
                                {
                                    status_code = release["status_code"].ToString();
                                }
                                if (release["force_update"] != null)
                                {
                                    force_update = release["force_update"].ToString();
                                }

                                // Objects taken from the review key are accepted with status 06,
                                // 08 or 12; release objects only with 12. Any other status
                                // continues to the next app before its ID reaches add_appid, which
                                // is how an app with such a status disappears from the panels.
                                if (is_review_ver == true)
                                {
                                    if (status_code == "06" || status_code == "08" || status_code == "12")
                                    {
                                        add_appid.Add(appid);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (status_code == "12")
                                    {
                                        add_appid.Add(appid);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // Version, description, updatedAt and update_info are all optional
                                // in the chosen object and stay empty when missing.
                                if (release["version"] != null)
                                {
                                    version = release["version"].ToString();
                                }
                                if (release["description"] != null)
                                {
                                    description = release["description"].ToString();
                                }
                                if (release["updatedAt"] != null)
                                {
                                    updatedAt = release["updatedAt"].ToString();
                                }
                                if (release["update_info"] != null)
                                {
                                    update_info = release["update_info"].ToString();
                                }

                                // appIsInstalled becomes true only when the local AppInfo.xml
                                // could be read. It decides whether a new item also goes into the
                                // management panels.
                                bool appIsInstalled = false;
                                if (File.Exists(appinfo_file))
                                {
                                    try
                                    {
                                        Serializable.Property<string, string> property = new Serializable.Property<string, string>();
                                        using (XmlTextReader reader = new XmlTextReader(appinfo_file))
                                        {
                                            property.ReadXml(reader);
                                            // The reader is closed before the writer opens the
                                            // same file, since a reader still holding it would
                                            // make the writer fail. FORCE is rewritten only when
                                            // it differs from the server value, so an unchanged
                                            // flag leaves the file untouched.
                                            reader.Close();
                                            if (!property.ContainsKey("FORCE") || property["FORCE"] != force_update)
                                            {
                                                property["FORCE"] = force_update;
                                                using (XmlTextWriter writer = new XmlTextWriter(appinfo_file, Encoding.UTF8))
                                                {
                                                    writer.Formatting = System.Xml.Formatting.Indented;
                                                    property.WriteXml(writer);
                                                    writer.Close();
                                                }
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                // Done is reset before queuing and waited on right after, so this
                                // thread blocks until the Dispatcher has run the panel update for
                                // this app. Done.Set sits in finally, so the wait is released even
                                // when the delegate throws.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            bool isExist = false;
                                            bool isBig2 = false;
                                            AppListItem itemBig2 = null;
                                            AppListItemSmall itemSmall = null;
                                            AppListItemSmall itemSmall2 = null;

                                            // An app counts as existing if it has a big item in
                                            // list_appListItemBig2 or a small item in the
                                            // management panel. Any match gets the new force flag
                                            // before anything else is decided.
                                            foreach (AppListItem itemBig in list_appListItemBig2)
                                            {
                                                if (itemBig == null)
                                                {
                                                    continue;
                                                }
                                                if (itemBig.appId == appid)
                                                {
                                                    isExist = true;
                                                    isBig2 = true;
                                                    itemBig2 = itemBig;
                                                    break;
                                                }
                                            }
                                            if (itemBig2 != null)
                                            {
                                                itemBig2.forceUpdate = force_update;
                                            }

                                            // This foreach casts every child to AppListItemSmall,
                                            // so the management panel must hold only such items,
                                            // or the lookup throws into the catch below.
                                            foreach (AppListItemSmall smallItem in AppManagement.self.stackPanel.Children)
                                            {
                                                if (smallItem.appId == appid)
                                                {
                                                    isExist = true;
                                                    itemSmall = smallItem;
                                                    break;
                                                }
                                            }
                                            if (itemSmall != null)
                                            {
                                                itemSmall.forceUpdate = force_update;
                                            }

                                            // add_appid always contains appid here, since this
                                            // delegate is only queued after the status check added
                                            // it.
                                            if (isExist == false && add_appid.Contains(appid))
                                            {
                                                itemBig2 = new AppListItem(appid, appname, version, status_code, category, force_update, target_audience);
                                                list_appListItemBig2.Add(itemBig2);

                                                itemBig2.appTag.appid = appid; 
                                                itemBig2.appTag.StartLoadTag(jarray_tag);

                                                // When a saved AppItemOrder exists, the wrap panel
                                                // is filled later by the ordering pass instead, so
                                                // new items follow the saved order.
                                                if (AppItemOrder.Count == 0)
                                                {
                                                    AppList.self.AddAppListItem(itemBig2);
                                                }

                                                // The small item is always created and kept in
                                                // list_appListItemSmall, but it is shown in the
                                                // management panels only for installed apps. With
                                                // MainWindowPostfix "4" a second copy is made,
                                                // AppManagement2 receives only the ID, and a menu
                                                // entry is added.
                                                itemSmall = new AppListItemSmall(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                                list_appListItemSmall.Add(itemSmall);
                                                if (MainWindowPostfix == "4")
                                                {
                                                    itemSmall2 = new AppListItemSmall(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                                    list_appListItemSmall2.Add(itemSmall2);
                                                }

                                                if (appIsInstalled)
                                                {
                                                    AppManagement.self.AddItem(itemSmall);
                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        AppManagement2.self.AddItem(appid);
                                                        AddAppMenuItem(appid, appname);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (itemBig2 != null)
                                                {
                                                    // Cached data does not reload tags for existing
                                                    // items; only a fresh list does.
                                                    if (!isCache)
                                                    {
                                                        itemBig2.appTag.appid = appid;
                                                        itemBig2.appTag.StartLoadTag(jarray_tag);
                                                    }
                                                    // An existing big item takes the name, status code,
                                                    // version and target audience from the new list; its
                                                    // force flag was already set above.
                                                    itemBig2.appName = appname;
                                                    itemBig2.text.Text = appname;
                                                    // The category label changes only if hash_cate_des
                                                    // has a text for this category in the current
                                                    // culture; otherwise the old label stays.
                                                    if (hash_cate_des.ContainsKey(category + Prop.AppCulture))
                                                    {
                                                        itemBig2.text_category.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                    }
                                                    itemBig2.statusCode = status_code;
                                                    itemBig2.appNewVersion = version;
                                                    itemBig2.text_targetAudience.Text = target_audience;
                                                }

                                                if (itemSmall != null)
                                                {
                                                    // The small item is refreshed the same way, and
                                                    // SetUpdateInfo receives both update_info and the
                                                    // description.
                                                    itemSmall.appName = appname;
                                                    itemSmall.text.Text = appname;
                                                    itemSmall.statusCode = status_code;
                                                    itemSmall.appNewVersion = version;
                                                    itemSmall.description = description;
                                                    itemSmall.text.Text = itemSmall.appName;
                                                    itemSmall.text_newVersion.Text = itemSmall.appNewVersion;
                                                    // updatedAt keeps only the part before the first
                                                    // space, with hyphens turned into slashes, so a
                                                    // yyyy-MM-dd hh:mm value shows as yyyy/MM/dd. An
                                                    // empty value stays empty.
                                                    itemSmall.text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
                                                    itemSmall.SetUpdateInfo(update_info, itemSmall.description);
                                                    // CheckVersion runs only when a big item for the app
                                                    // was found as well.
                                                    if (isBig2 == true)
                                                    {
                                                        itemSmall.CheckVersion(version);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                        finally
                                        {
                                            Done.Set();
                                        }
                                    }));
                                // Blocking here keeps the per-app panel work in list order. It
                                // also stops the next iteration from overwriting the locals this
                                // delegate still reads.
                                Done.WaitOne();
                            }
                        }
                    }
                }
                else
                {
                    // The dictionary format maps section names to arrays. CATE and HIDE are
                    // optional, while DEL and ADD are read without a key check, so a list without
                    // them throws and the outer catch ends the update.
                    rootdict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(json_appIdList);

                    // hash_cate_des is rebuilt from scratch each time, so a category missing from
                    // this list loses its label.
                    if (this.hash_cate_des != null)
                    {
                        this.hash_cate_des.Clear();
                    }
                    if (rootdict.ContainsKey("CATE"))
                    {
                        foreach (JObject catedict in rootdict["CATE"])
                        {
                            // Each CATE entry needs CATE and DES, with DES holding the English,
                            // zh-CHT and zh-CHS texts separated by '|'. Fewer than three parts
                            // makes des[1] or des[2] throw. Because this loop has no try of its
                            // own, the whole update then ends in the outer catch.
                            Dictionary<string, string> jdict = catedict.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            string cate = jdict["CATE"];
                            string[] des = jdict["DES"].Split('|');
                            // A localized resource AppCategory.k plus the category, when
                            // non-empty, wins for all three cultures. Otherwise an empty Chinese
                            // text falls back to the English one: DES "A||C" gives A for en-US and
                            // zh-CHT and C for zh-CHS.
                            string cate_des = Func.GetResource("AppCategory.k" + cate, "").ToString();

                            if (cate_des != "")
                            {
                                this.hash_cate_des[cate + "en-US"] = cate_des;
                                this.hash_cate_des[cate + "zh-CHT"] = cate_des;
                                this.hash_cate_des[cate + "zh-CHS"] = cate_des;
                            }
                            else
                            {
                                this.hash_cate_des[cate + "en-US"] = des[0];
                                this.hash_cate_des[cate + "zh-CHT"] = des[1] == "" ? des[0] : des[1];
                                this.hash_cate_des[cate + "zh-CHS"] = des[2] == "" ? des[0] : des[2];
                            }
                        }

                        // Relabelling the existing category headers is queued but not awaited. It
                        // only touches the grouped panels of the old layout, NewAppManager "0".
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(delegate
                            {
                                try
                                {
                                    if (NewAppManager == "0" && AppList.self != null)
                                    {
                                        foreach (object obj in AppList.self.stackPanel1.Children)
                                        {
                                            AppListCategoryItem cateItem = obj as AppListCategoryItem;
                                            if (cateItem != null)
                                            {
                                                cateItem.text.Text = hash_cate_des[cateItem.cate + Prop.AppCulture].ToString();
                                            }
                                        }
                                        foreach (object obj in AppList.self.stackPanel2.Children)
                                        {
                                            AppListCategoryItem cateItem = obj as AppListCategoryItem;
                                            if (cateItem != null)
                                            {
                                                cateItem.text.Text = hash_cate_des[cateItem.cate + Prop.AppCulture].ToString();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                    }

                    // Only entries with DELC "1" trigger a removal; all others are ignored. Each
                    // entry has its own try, so one failing deletion does not stop the next.
                    foreach (JObject dict in rootdict["DEL"])
                    {
                        try
                        {
                            // DEL entries need ID, VER and DELC; a missing key throws into this
                            // entry's catch.
                            Dictionary<string, string> jdict = dict.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            string delappid = jdict["ID"];
                            string delver = jdict["VER"];
                            if (jdict["DELC"] == "1")
                            {
                                //當下撤時值為1: delete_app
                                string serverFilesPath = AppFilesPath + delappid + "\\";
                                // The folder is built from an ID in the list, so it must resolve
                                // to a path strictly inside AppFilesPath before anything is read
                                // or deleted. An ID such as ..\x is logged and skipped.
                                if (!IsPathUnderFolder(AppFilesPath, serverFilesPath))
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] invalid app id " + delappid);
                                    continue;
                                }
                                // Without a readable AppInfo.xml nothing happens for this entry,
                                // not even the folder deletion.
                                Serializable.Property<string, string> property = AppInfo.GetAppInfoMap(serverFilesPath + "AppInfo.xml", this, true);
                                if (property != null)
                                {
                                    //remote del app
                                    string remoteApp = serverFilesPath + property["APPDIR"] + "\\" + property["APPEXE"];
                                    // ZIPENCODE from AppInfo.xml wins; otherwise the
                                    // AppBinaryEncoding property is used, with UTF-8 as its
                                    // default.
                                    string zipEncoding = property.ContainsKey("ZIPENCODE") ? property["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                                    //< modified 20210709 - fixed IllegalCharactersException::Ignored is not a valid Encoding codepage identifier.
                                    if (zipEncoding.ToUpper().StartsWith("UTF") == true && zipEncoding.IndexOf("-") < 0)
                                    {
                                        // A name like utf8 becomes UTF-8: upper-cased it starts
                                        // with UTF and has no hyphen, so UTF is replaced by UTF-.
                                        // Values that already contain a hyphen, or do not start
                                        // with UTF, reach GetEncoding unchanged, and an unknown
                                        // name throws into this entry's catch.
                                        zipEncoding = zipEncoding.ToUpper().Replace("UTF", "UTF-");
                                    }
                                    Encoding encodeing = System.Text.Encoding.GetEncoding(zipEncoding);
                                    // appName is only passed to ProcessRunning, and the
                                    // dict_appName override wins here as well.
                                    string appName = property["APPNAME"];
                                    if (dict_appName.ContainsKey(delappid))
                                    {
                                        appName = dict_appName[delappid];
                                    }
                                    // ProcessRunning is given the executable path built from
                                    // APPDIR and APPEXE under the app folder. If it returns true,
                                    // the method returns at once. The remaining DEL entries, the
                                    // HIDE and ADD sections, the ordering and removal passes and
                                    // the finishing calls are then all skipped for this call.
                                    if (ProcessRunning(remoteApp, delappid, appName, false, true))
                                    {
                                        return;
                                    }
                                    // The registry write has its own try, so a failure there still
                                    // lets the folder be deleted.
                                    try
                                    {
                                        Func.WriteRegistry(property["UID"], "temp");
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    Func.SystemLogger(Define.LogStatus.INFO, this, "App下架，並且設定強制移除App " + delappid);
                                    // DeleteDirectory removes the whole app folder, including
                                    // AppInfo.xml, so on the next refresh the app no longer counts
                                    // as installed.
                                    if (Directory.Exists(serverFilesPath))
                                    {
                                        DeleteDirectory(serverFilesPath, this);
                                    }

                                    // Matching items are collected first and removed afterwards,
                                    // because removing from Children inside a foreach over it
                                    // would break the enumeration. The new layouts clear the
                                    // management panels; the old layout clears the installed
                                    // group, stackPanel1.
                                    if (NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        List<AppListItemSmall> l = new List<AppListItemSmall>();
                                        foreach (Object o in AppManagement.self.stackPanel.Children)
                                        {
                                            AppListItemSmall item1 = o as AppListItemSmall;
                                            if (item1 != null)
                                            {
                                                if (item1.appId == delappid)
                                                {
                                                    l.Add(item1);
                                                }
                                            }
                                        }
                                        foreach (AppListItemSmall item1 in l)
                                        {
                                            AppManagement.self.stackPanel.Children.Remove(item1);
                                        }

                                        if (MainWindowPostfix == "4")
                                        {
                                            List<AppListItemSmall> l2 = new List<AppListItemSmall>();
                                            foreach (Object o in AppManagement2.self.stackPanel.Children)
                                            {
                                                AppListItemSmall item2 = o as AppListItemSmall;
                                                if (item2 != null)
                                                {
                                                    if (item2.appId == delappid)
                                                    {
                                                        l2.Add(item2);
                                                    }
                                                }
                                            }
                                            foreach (AppListItemSmall item2 in l2)
                                            {
                                                AppManagement2.self.stackPanel.Children.Remove(item2);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<AppListItem> l = new List<AppListItem>();
                                        foreach (Object o in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem item = o as AppListItem;
                                            if (item != null)
                                            {
                                                if (item.appId == delappid)
                                                {
                                                    l.Add(item);
                                                }
                                            }
                                        }
                                        foreach (AppListItem item in l)
                                        {
                                            AppList.self.stackPanel1.Children.Remove(item);
                                        }
                                    }

                                    // The remote removal is logged with the login, app ID, version
                                    // and regions, tagged REMOTE DEL.
                                    LogMemberAction logMemberAction = new LogMemberAction();
                                    logMemberAction.LogAction(login_id, delappid, delver, AppRegions, "REMOTE DEL");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 3 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // HIDE removes a desktop shortcut named NAME.lnk. Entries without NAME are
                    // skipped, and a name that would resolve outside the desktop folder deletes
                    // nothing.
                    if (rootdict.ContainsKey("HIDE"))
                    {
                        foreach (JObject dict in rootdict["HIDE"])
                        {
                            try
                            {
                                Dictionary<string, string> jdict = dict.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                if (jdict.ContainsKey("NAME"))
                                {
                                    string desktop = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString();
                                    string link = desktop + "\\" + jdict["NAME"] + ".lnk";
                                    if (IsPathUnderFolder(desktop, link) && File.Exists(link) == true)
                                    {
                                        File.Delete(link);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }

                    {
                        // list_controller is cleared before ADD is read. The controller branch
                        // refills it on the Dispatcher with one ID for each entry that has a
                        // negative category.
                        list_controller.Clear();
                        foreach (JObject jobject in rootdict["ADD"])
                        {
                            try
                            {
                                var dict = jobject.Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                                // The ID is recorded before the other fields are read. An entry
                                // missing NAME, VER, CATE, TIME or STATUS therefore throws into
                                // this entry's catch, yet its existing items still survive the
                                // removal pass.
                                add_appid.Add(dict["ID"]);

                                string appid = dict["ID"];
                                string appname = dict["NAME"];

                                if (dict_appName.ContainsKey(appid))
                                {
                                    appname = dict_appName[appid];
                                }

                                string appversion = dict["VER"];
                                string category = dict["CATE"];
                                string time = dict["TIME"];
                                string status = dict["STATUS"];
                                // FORCE is optional and defaults to "0"; this value is written
                                // into AppInfo.xml and onto the items.
                                string force_update = dict.ContainsKey("FORCE") ? dict["FORCE"] : "0";

                                // CATE must be an integer. A negative one sends the entry to the
                                // controllerPath download branch; any other value makes it a
                                // catalogue app. A non-numeric CATE throws into this entry's catch
                                // before Done is reset.
                                if (int.Parse(category) < 0)
                                {
                                    Done.Reset();
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                // hash_controllerVersion stores the server version,
                                                // which is read straight back as server_app_version.
                                                list_controller.Add(appid);
                                                hash_controllerVersion[appid] = appversion;

                                                bool isDownload = false;
                                                bool isFirstInstall = true;

                                                string server_app_version = hash_controllerVersion[appid].ToString();
                                                string local_app_version = "";

                                                string serverFilesPath = controllerPath + appid + "\\";
                                                // A missing folder under controllerPath means a
                                                // first install. Otherwise VERSION from
                                                // SettingInfo.xml is compared through
                                                // CompareVersion(server, local), and a true result
                                                // starts an update with isFirstInstall false. If
                                                // SettingInfo.xml cannot be read, local_app_version
                                                // stays empty and is still compared.
                                                if (!Directory.Exists(serverFilesPath))
                                                {
                                                    isDownload = true;
                                                    isFirstInstall = true;
                                                }
                                                else
                                                {
                                                    Serializable.Property<string, string> property = AppInfo.GetAppInfoMap(serverFilesPath + "SettingInfo.xml", this);
                                                    if (property != null)
                                                    {
                                                        local_app_version = property["VERSION"];
                                                    }
                                                    if (CompareVersion(server_app_version, local_app_version))
                                                    {
                                                        isDownload = true;
                                                        isFirstInstall = false;
                                                    }
                                                }
                                                if (isDownload)
                                                {
                                                    // The download window receives the local version,
                                                    // which is empty on a first install. It is owned by
                                                    // the main window unless DoNotShowMainWindow is "1".
                                                    // Its failure, download and install events go to
                                                    // this class's handlers, attached before
                                                    // StartDownload.
                                                    DownloadingApp downloadingWindow = new DownloadingApp(appid, appname, local_app_version, null, time, status, category, false, isFirstInstall);
                                                    if (DoNotShowMainWindow != "1")
                                                    {
                                                        downloadingWindow.Owner = Application.Current.MainWindow;
                                                    }
                                                    downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                                                    downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                                                    downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                                                    downloadingWindow.StartDownload();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 4 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                            finally
                                            {
                                                Done.Set();
                                            }
                                        }));

                                }
                                else
                                {
                                    // Same FORCE write-back as in the array format: the reader is
                                    // closed before the writer opens the file, and appIsInstalled
                                    // is set only after the file was read.
                                    string appinfo_file = AppFilesPath + appid + "\\" + "AppInfo.xml";
                                    bool appIsInstalled = false;
                                    if (File.Exists(appinfo_file))
                                    {
                                        try
                                        {
                                            Serializable.Property<string, string> property = new Serializable.Property<string, string>();
                                            XmlTextReader reader = new XmlTextReader(appinfo_file);
                                            property.ReadXml(reader);
                                            reader.Close();
                                            if (!property.ContainsKey("FORCE") || property["FORCE"] != force_update)
                                            {
                                                property["FORCE"] = force_update;
                                                using (XmlTextWriter writer = new XmlTextWriter(appinfo_file, Encoding.UTF8))
                                                {
                                                    writer.Formatting = System.Xml.Formatting.Indented;
                                                    property.WriteXml(writer);
                                                    writer.Close();
                                                }
                                            }
                                            appIsInstalled = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }

                                    // The panel work below is awaited through Done exactly as in
                                    // the array format. The single WaitOne after the if/else
                                    // serves both the controller delegate and the catalogue
                                    // delegate.
                                    Done.Reset();

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                #region
                                                // Before the item is placed, both grouped panels get
                                                // a header for its category if they lack one.
                                                // Headers stay collapsed when AppCategoryOrder is
                                                // empty, and their text comes from hash_cate_des for
                                                // the current culture, filled from CATE above.
                                                if (AppList.self != null)
                                                {
                                                    bool hasCategoryBig = false;
                                                    bool hasCategorySmall = false;
                                                    foreach (Object o in AppList.self.stackPanel1.Children)
                                                    {
                                                        AppListCategoryItem cateItem1 = o as AppListCategoryItem;
                                                        if (cateItem1 != null)
                                                        {
                                                            if (cateItem1.cate == category)
                                                            {
                                                                hasCategoryBig = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    foreach (Object o in AppList.self.stackPanel2.Children)
                                                    {
                                                        AppListCategoryItem cateItem1 = o as AppListCategoryItem;
                                                        if (cateItem1 != null)
                                                        {
                                                            if (cateItem1.cate == category)
                                                            {
                                                                hasCategorySmall = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // A new header is appended at the end of its panel,
                                                    // so headers appear in the order their categories
                                                    // are first met in ADD.
                                                    if (!hasCategoryBig)
                                                    {
                                                        AppListCategoryItem cateItem = new AppListCategoryItem();
                                                        cateItem.cate = category;
                                                        cateItem.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                        if (AppCategoryOrder == "")
                                                        {
                                                            cateItem.Visibility = Visibility.Collapsed;
                                                        }
                                                        AppList.self.stackPanel1.Children.Add(cateItem);
                                                    }
                                                    if (!hasCategorySmall)
                                                    {
                                                        AppListCategoryItem cateItem = new AppListCategoryItem();
                                                        cateItem.cate = category;
                                                        cateItem.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                        if (AppCategoryOrder == "")
                                                        {
                                                            cateItem.Visibility = Visibility.Collapsed;
                                                        }
                                                        AppList.self.stackPanel2.Children.Add(cateItem);
                                                    }
                                                }

                                                #endregion
                                                {
                                                    // The needDelete variables hold the items already
                                                    // shown for this ID, one per layout. NewAppManager
                                                    // "1" searches list_appListItemBig and
                                                    // list_appListItemSmall, while "2" or
                                                    // MainWindowPostfix "4" searches
                                                    // list_appListItemBig2 and the management panels.
                                                    // Any match sets isExist and receives the new force
                                                    // flag.
                                                    bool isExist = false;
                                                    bool isDetail = false;
                                                    AppListItem needDeleteItem = null;
                                                    AppListItem needDeleteItemBig = null;
                                                    AppListItem needDeleteItemBig2 = null;
                                                    AppListItemSmall needDeleteItemSmall = null;
                                                    AppListItemSmall needDeleteItemSmall2 = null;

                                                    if (NewAppManager == "1")
                                                    {
                                                        foreach (AppListItem itemBig in list_appListItemBig)
                                                        {
                                                            if (itemBig == null)
                                                            {
                                                                continue;
                                                            }
                                                            if (itemBig.appId == dict["ID"])
                                                            {
                                                                isExist = true;
                                                                isDetail = true;
                                                                needDeleteItemBig = itemBig;
                                                                break;
                                                            }
                                                        }
                                                        if (needDeleteItemBig != null)
                                                        {
                                                            needDeleteItemBig.forceUpdate = force_update;
                                                        }

                                                        // Entries are cast with as but appId is read without
                                                        // a null check, so this list and the management
                                                        // panels searched below must hold only
                                                        // AppListItemSmall items.
                                                        foreach (Object o in list_appListItemSmall)
                                                        {
                                                            AppListItemSmall item = o as AppListItemSmall;
                                                            if (item.appId == dict["ID"])
                                                            {
                                                                isExist = true;
                                                                needDeleteItemSmall = item;
                                                                break;
                                                            }
                                                        }
                                                        if (needDeleteItemSmall != null)
                                                        {
                                                            needDeleteItemSmall.forceUpdate = force_update;
                                                        }

                                                    }
                                                    else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                                    {
                                                        foreach (AppListItem itemBig2 in list_appListItemBig2)
                                                        {
                                                            if (itemBig2 == null)
                                                            {
                                                                continue;
                                                            }
                                                            if (itemBig2.appId == dict["ID"])
                                                            {
                                                                isExist = true;
                                                                isDetail = true;
                                                                needDeleteItemBig2 = itemBig2;
                                                                break;
                                                            }
                                                        }
                                                        if (needDeleteItemBig2 != null)
                                                        {
                                                            needDeleteItemBig2.forceUpdate = force_update;
                                                        }

                                                        foreach (Object o in AppManagement.self.stackPanel.Children)
                                                        {
                                                            AppListItemSmall item = o as AppListItemSmall;
                                                            if (item.appId == dict["ID"])
                                                            {
                                                                isExist = true;
                                                                needDeleteItemSmall = item;
                                                                break;
                                                            }
                                                        }
                                                        if (needDeleteItemSmall != null)
                                                        {
                                                            needDeleteItemSmall.forceUpdate = force_update;
                                                        }

                                                        if (MainWindowPostfix == "4")
                                                        {
                                                            foreach (Object o in AppManagement2.self.stackPanel.Children)
                                                            {
                                                                AppListItemSmall item = o as AppListItemSmall;
                                                                if (item.appId == dict["ID"])
                                                                {
                                                                    isExist = true;
                                                                    needDeleteItemSmall2 = item;
                                                                    break;
                                                                }
                                                            }
                                                            if (needDeleteItemSmall2 != null)
                                                            {
                                                                needDeleteItemSmall2.forceUpdate = force_update;
                                                            }
                                                        }
                                                    }

                                                    #region old appManager
                                                    // Whenever AppList.self exists, the grouped panels
                                                    // are searched in every layout. A match in
                                                    // stackPanel1 also sets isDetail, which later allows
                                                    // CheckVersion; a match in stackPanel2 only marks
                                                    // the app as existing.
                                                    if (AppList.self != null)
                                                    {
                                                        foreach (Object o in AppList.self.stackPanel1.Children)
                                                        {
                                                            AppListItem item = o as AppListItem;
                                                            if (item != null)
                                                            {
                                                                if (item.appId == dict["ID"])
                                                                {
                                                                    isExist = true;
                                                                    isDetail = true;
                                                                    needDeleteItem = item;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        foreach (Object o in AppList.self.stackPanel2.Children)
                                                        {
                                                            AppListItem item = o as AppListItem;
                                                            if (item != null)
                                                            {
                                                                if (item.appId == dict["ID"])
                                                                {
                                                                    isExist = true;
                                                                    needDeleteItem = item;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        if (needDeleteItem != null)
                                                        {
                                                            needDeleteItem.forceUpdate = force_update;
                                                        }

                                                        if (MainWindowPostfix == "4")
                                                        {
                                                            foreach (Object o in AppManagement2.self.stackPanel.Children)
                                                            {
                                                                AppListItemSmall item = o as AppListItemSmall;
                                                                if (item.appId == dict["ID"])
                                                                {
                                                                    isExist = true;
                                                                    needDeleteItemSmall2 = item;
                                                                    break;
                                                                }
                                                            }
                                                            if (needDeleteItemSmall2 != null)
                                                            {
                                                                needDeleteItemSmall2.forceUpdate = force_update;
                                                            }
                                                        }

                                                    }
                                                    #endregion

                                                    // A new app gets items for its layout. These items
                                                    // take NAME from the entry; only the menu entry uses
                                                    // the dict_appName override held in appname.
                                                    if (isExist == false)
                                                    {
                                                        string status2 = "12";
                                                        if (dict.ContainsKey("STATUS"))
                                                        {
                                                            status2 = dict["STATUS"];
                                                        }

                                                        // NewAppManager "1" creates a big item only for
                                                        // installed apps but always adds the small item to
                                                        // the management panel. The other new layout does
                                                        // the reverse: the big item always exists, and the
                                                        // small one is shown only when installed.
                                                        if (NewAppManager == "1")
                                                        {
                                                            if (appIsInstalled)
                                                            {
                                                                needDeleteItemBig = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update);
                                                                list_appListItemBig.Add(needDeleteItemBig);

                                                                if (AppItemOrder.Count == 0)
                                                                {
                                                                    AppList.self.AddAppListItem(needDeleteItemBig);
                                                                }

                                                            }
                                                            // The small item takes DES as its description when
                                                            // present and TIME as its date; the update info
                                                            // starts empty.
                                                            needDeleteItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                            list_appListItemSmall.Add(needDeleteItemSmall);
                                                            AppManagement.self.AddItem(needDeleteItemSmall);
                                                            if (MainWindowPostfix == "4")
                                                            {
                                                                needDeleteItemSmall2 = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                                list_appListItemSmall2.Add(needDeleteItemSmall2);
                                                                // AppManagement2 is given only the ID, while
                                                                // AppManagement receives the item itself.
                                                                AppManagement2.self.AddItem(appid);
                                                                AddAppMenuItem(appid, appname);
                                                            }
                                                        }
                                                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                                        {
                                                            needDeleteItemBig2 = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, "");
                                                            list_appListItemBig2.Add(needDeleteItemBig2);

                                                            // As in the array format, when a saved AppItemOrder
                                                            // exists the wrap panel is left to the ordering
                                                            // pass.
                                                            if (AppItemOrder.Count == 0 && AppList.self != null)
                                                            {
                                                                AppList.self.AddAppListItem(needDeleteItemBig2);
                                                            }

                                                            needDeleteItemSmall = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                            list_appListItemSmall.Add(needDeleteItemSmall);
                                                            if (MainWindowPostfix == "4")
                                                            {
                                                                needDeleteItemSmall2 = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                                list_appListItemSmall2.Add(needDeleteItemSmall2);
                                                            }

                                                            if (appIsInstalled)
                                                            {
                                                                AppManagement.self.AddItem(needDeleteItemSmall);
                                                                if (MainWindowPostfix == "4")
                                                                {
                                                                    AppManagement2.self.AddItem(appid);
                                                                    AddAppMenuItem(appid, appname);
                                                                }
                                                            }
                                                        }

                                                        #region
                                                        // The grouped item is built in every layout while
                                                        // AppList.self exists. Status 06 or 08 selects
                                                        // ItemHighLightBorderStyle2, and for apps not
                                                        // installed also the beta image; every other status
                                                        // uses style 1.
                                                        if (AppList.self != null)
                                                        {
                                                            needDeleteItem = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update);
                                                            if (AppCategoryOrder == "")
                                                            {
                                                                // rect is hidden when no category order is
                                                                // configured, matching the collapsed headers.
                                                                needDeleteItem.rect.Visibility = Visibility.Collapsed;
                                                            }
                                                            if (status2 == "06" || status2 == "08")
                                                            {
                                                                needDeleteItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;
                                                            }
                                                            else
                                                            {
                                                                needDeleteItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;
                                                            }
                                                            // Installed apps go into stackPanel1 and others into
                                                            // stackPanel2, each inserted right after its
                                                            // category header. The header is made visible when
                                                            // AppCategoryOrder is set. Headers were ensured
                                                            // above, so a matching one is there to anchor the
                                                            // insert.
                                                            if (appIsInstalled)
                                                            {
                                                                foreach (Object o in AppList.self.stackPanel1.Children)
                                                                {
                                                                    AppListCategoryItem cateItem = o as AppListCategoryItem;
                                                                    if (cateItem != null)
                                                                    {
                                                                        if (cateItem.cate == category)
                                                                        {
                                                                            if (AppCategoryOrder != "")
                                                                            {
                                                                                cateItem.Visibility = Visibility.Visible;
                                                                            }
                                                                            AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(cateItem) + 1, needDeleteItem);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                foreach (Object o in AppList.self.stackPanel2.Children)
                                                                {
                                                                    AppListCategoryItem cateItem = o as AppListCategoryItem;
                                                                    if (cateItem != null)
                                                                    {
                                                                        if (cateItem.cate == category)
                                                                        {
                                                                            if (AppCategoryOrder != "")
                                                                            {
                                                                                cateItem.Visibility = Visibility.Visible;
                                                                            }
                                                                            AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(cateItem) + 1, needDeleteItem);
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                if (status2 == "06" || status2 == "08")
                                                                {
                                                                    needDeleteItem.image_beta.Visibility = Visibility.Visible;
                                                                }
                                                                else
                                                                {
                                                                    needDeleteItem.image_beta.Visibility = Visibility.Collapsed;
                                                                }
                                                            }
                                                        }
                                                        #endregion
                                                    }
                                                    else
                                                    {

                                                        // Existing items are refreshed in place with the
                                                        // entry's NAME, STATUS and VER. For NewAppManager
                                                        // "1" the small item is updated only together with a
                                                        // big item, and big items are created only for
                                                        // installed apps.
                                                        if (NewAppManager == "1")
                                                        {
                                                            if (needDeleteItemBig != null)
                                                            {
                                                                needDeleteItemBig.appName = dict["NAME"];
                                                                needDeleteItemBig.text.Text = dict["NAME"];

                                                                string status2 = "12";
                                                                if (dict.ContainsKey("STATUS"))
                                                                {
                                                                    status2 = dict["STATUS"];
                                                                }
                                                                needDeleteItemBig.statusCode = status2;
                                                                needDeleteItemBig.appNewVersion = dict["VER"];

                                                                needDeleteItemSmall.appName = dict["NAME"];
                                                                needDeleteItemSmall.text.Text = dict["NAME"];
                                                                needDeleteItemSmall.statusCode = status2;
                                                                needDeleteItemSmall.appNewVersion = dict["VER"];
                                                                needDeleteItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                                needDeleteItemSmall.text.Text = needDeleteItemSmall.appName;
                                                                needDeleteItemSmall.text_newVersion.Text = needDeleteItemSmall.appNewVersion;
                                                                // Only the date part of TIME is shown, with hyphens
                                                                // turned into slashes. The update text is reset to
                                                                // empty and the description passed instead.
                                                                needDeleteItemSmall.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                                needDeleteItemSmall.SetUpdateInfo("", needDeleteItemSmall.description);
                                                                // isDetail is set only when a big item or a
                                                                // stackPanel1 item was found, so CheckVersion runs
                                                                // just for those apps.
                                                                if (isDetail)
                                                                {
                                                                    needDeleteItemSmall.CheckVersion(dict["VER"]);
                                                                }
                                                            }
                                                        }
                                                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                                        {
                                                            if (needDeleteItemBig2 != null)
                                                            {
                                                                needDeleteItemBig2.appName = dict["NAME"];
                                                                needDeleteItemBig2.text.Text = dict["NAME"];
                                                                // The label comes from hash_cate_des for the entry's
                                                                // category in the current culture, so the category
                                                                // must appear in the CATE section to have a text.
                                                                needDeleteItemBig2.text_category.Text = hash_cate_des[dict["CATE"] + Prop.AppCulture].ToString();

                                                                string status2 = "12";
                                                                if (dict.ContainsKey("STATUS"))
                                                                {
                                                                    status2 = dict["STATUS"];
                                                                }
                                                                needDeleteItemBig2.statusCode = status2;
                                                                needDeleteItemBig2.appNewVersion = dict["VER"];

                                                                // In this layout the small item is checked for null,
                                                                // because an app can have a big item without being
                                                                // shown in the management panel.
                                                                if (needDeleteItemSmall != null)
                                                                {
                                                                    needDeleteItemSmall.appName = dict["NAME"];
                                                                    needDeleteItemSmall.text.Text = dict["NAME"];
                                                                    needDeleteItemSmall.statusCode = status2;
                                                                    needDeleteItemSmall.appNewVersion = dict["VER"];
                                                                    needDeleteItemSmall.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                                    needDeleteItemSmall.text.Text = needDeleteItemSmall.appName;
                                                                    needDeleteItemSmall.text_newVersion.Text = needDeleteItemSmall.appNewVersion;
                                                                    needDeleteItemSmall.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                                    needDeleteItemSmall.SetUpdateInfo("", needDeleteItemSmall.description);
                                                                    if (isDetail)
                                                                    {
                                                                        needDeleteItemSmall.CheckVersion(dict["VER"]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // old appManager
                                                            string status2 = "12";
                                                            if (dict.ContainsKey("STATUS"))
                                                            {
                                                                status2 = dict["STATUS"];
                                                            }

                                                            // The old layout also switches the highlight style
                                                            // and beta image here, so a status change from the
                                                            // server shows in place. CheckVersion runs only for
                                                            // items found in stackPanel1.
                                                            if (needDeleteItem != null)
                                                            {
                                                                needDeleteItem.appName = dict["NAME"];
                                                                needDeleteItem.text.Text = dict["NAME"];

                                                                needDeleteItem.statusCode = status2;
                                                                needDeleteItem.appNewVersion = dict["VER"];

                                                                if (status2 == "06" || status2 == "08")
                                                                {
                                                                    needDeleteItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;
                                                                    needDeleteItem.image_beta.Visibility = Visibility.Visible;
                                                                }
                                                                else
                                                                {
                                                                    needDeleteItem.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;
                                                                    needDeleteItem.image_beta.Visibility = Visibility.Collapsed;
                                                                }

                                                                if (isDetail)
                                                                {
                                                                    needDeleteItem.CheckVersion(dict["VER"]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                            finally
                                            {
                                                Done.Set();
                                            }
                                        }));

                                }

                                Done.WaitOne();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }

                // After all entries, the big items are reordered by the saved AppItemOrder. This
                // is queued without waiting, and SaveAppItemOrder runs whether or not an order
                // exists.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // With no saved order nothing is reordered; new items were already
                            // appended to the wrap panel as they were created.
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItem> tt = new List<AppListItem>();
                                List<AppListItem> u = new List<AppListItem>();

                                // Works as an insertion sort. Each listed item goes before the
                                // first collected item with a larger position in AppItemOrder, and
                                // unlisted items are set aside and appended in their original
                                // order. Example: order [B, A] with items [A, C, B] places A, sets
                                // C aside, puts B before A, and gives B, A, C.
                                foreach (AppListItem temp1 in list_appListItemBig)
                                {
                                    if (AppItemOrder.IndexOf(temp1.appId) >= 0)
                                    {
                                        if (tt.Count > 0)
                                        {
                                            bool isExist = false;
                                            foreach (AppListItem temp2 in tt)
                                            {
                                                int i1 = AppItemOrder.IndexOf(temp1.appId);
                                                int i2 = AppItemOrder.IndexOf(temp2.appId);
                                                if (i1 < i2)
                                                {
                                                    tt.Insert(tt.IndexOf(temp2), temp1);
                                                    isExist = true;
                                                    break;
                                                }
                                            }
                                            if (!isExist)
                                            {
                                                tt.Add(temp1);
                                            }
                                        }
                                        else
                                        {
                                            tt.Add(temp1);
                                        }
                                    }
                                    else
                                    {
                                        u.Add(temp1);
                                    }
                                }
                                tt.AddRange(u);
                                // The list itself is replaced by the sorted one, so the removal
                                // pass and the next refresh start from this order.
                                list_appListItemBig = tt;

                                // AddAppListItem skips children already in the wrap panel, so only
                                // items not yet shown are appended in sorted order; items already
                                // shown keep their place.
                                foreach (AppListItem item in list_appListItemBig)
                                {
                                    AppList.self.AddAppListItem(item);
                                }
                            }
                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // Same ordering pass for list_appListItemBig2; here AppList.self is checked
                    // for null before items are added.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (AppItemOrder.Count > 0)
                            {
                                List<AppListItem> tt = new List<AppListItem>();
                                List<AppListItem> u = new List<AppListItem>();

                                foreach (AppListItem temp1 in list_appListItemBig2)
                                {
                                    if (AppItemOrder.IndexOf(temp1.appId) >= 0)
                                    {
                                        if (tt.Count > 0)
                                        {
                                            bool isExist = false;
                                            foreach (AppListItem temp2 in tt)
                                            {
                                                int i1 = AppItemOrder.IndexOf(temp1.appId);
                                                int i2 = AppItemOrder.IndexOf(temp2.appId);
                                                if (i1 < i2)
                                                {
                                                    tt.Insert(tt.IndexOf(temp2), temp1);
                                                    isExist = true;
                                                    break;
                                                }
                                            }
                                            if (!isExist)
                                            {
                                                tt.Add(temp1);
                                            }
                                        }
                                        else
                                        {
                                            tt.Add(temp1);
                                        }
                                    }
                                    else
                                    {
                                        u.Add(temp1);
                                    }
                                }
                                tt.AddRange(u);
                                list_appListItemBig2 = tt;

                                if (AppList.self != null)
                                {
                                    foreach (AppListItem item in list_appListItemBig2)
                                    {
                                        AppList.self.AddAppListItem(item);
                                    }
                                }
                            }
                            SaveAppItemOrder();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                // The removal pass drops every item whose ID is not in add_appid. It runs on the
                // Dispatcher after all awaited per-app delegates, so add_appid is complete by
                // then. Small items whose btn_cancel is visible are kept even when unlisted.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // ToList snapshots are needed because RemoveAppListItem and RemoveItem
                            // change the collections being walked. Items leave the panels only;
                            // list_appListItemBig itself still holds them.
                            foreach (AppListItem o in list_appListItemBig.ToList<AppListItem>())
                            {
                                if (!add_appid.Contains(o.appId))
                                {
                                    AppList.self.RemoveAppListItem(o.appId);
                                }
                            }
                            foreach (Object o in AppManagement.self.stackPanel.Children.Cast<Object>().ToList())
                            {
                                AppListItemSmall item1 = o as AppListItemSmall;
                                if (item1 != null)
                                {
                                    if (!add_appid.Contains(item1.appId) && item1.btn_cancel.Visibility != Visibility.Visible)
                                    {
                                        AppManagement.self.RemoveItem(item1);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Same removal as for NewAppManager "1", applied to
                            // list_appListItemBig2 and AppManagement.
                            foreach (AppListItem o in list_appListItemBig2.ToList<AppListItem>())
                            {
                                if (!add_appid.Contains(o.appId))
                                {
                                    AppList.self.RemoveAppListItem(o.appId);
                                }
                            }
                            foreach (Object o in AppManagement.self.stackPanel.Children.Cast<Object>().ToList())
                            {
                                AppListItemSmall item1 = o as AppListItemSmall;
                                if (item1 != null)
                                {
                                    if (!add_appid.Contains(item1.appId) && item1.btn_cancel.Visibility != Visibility.Visible)
                                    {
                                        AppManagement.self.RemoveItem(item1);
                                    }
                                }
                            }
                            // With MainWindowPostfix "4", unlisted apps also leave AppManagement2,
                            // which works by ID, and their menu entries are removed.
                            if (MainWindowPostfix == "4")
                            {
                                foreach (Object o in AppManagement2.self.stackPanel.Children.Cast<Object>().ToList())
                                {
                                    AppListItemSmall item2 = o as AppListItemSmall;
                                    if (item2 != null)
                                    {
                                        if (!add_appid.Contains(item2.appId) && item2.btn_cancel.Visibility != Visibility.Visible)
                                        {
                                            AppManagement2.self.RemoveItem(item2.appId);
                                            RemoveAppMenuItem(item2.appId);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else
                {
                    // The old layout removes unlisted items from both grouped panels in two queued
                    // passes. Category headers are not AppListItem and stay, even when their group
                    // is empty.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> deleteItemList = new List<AppListItem>();
                            foreach (Object item1 in AppList.self.stackPanel1.Children)
                            {
                                AppListItem item = item1 as AppListItem;
                                if (item != null)
                                {
                                    if (!add_appid.Contains(item.appId))
                                    {
                                        deleteItemList.Add(item);
                                    }
                                }
                            }
                            foreach (AppListItem item in deleteItemList)
                            {
                                AppList.self.stackPanel1.Children.Remove(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            List<AppListItem> deleteItemList = new List<AppListItem>();
                            foreach (Object item1 in AppList.self.stackPanel2.Children)
                            {
                                AppListItem item = item1 as AppListItem;
                                if (item != null)
                                {
                                    if (!add_appid.Contains(item.appId))
                                    {
                                        deleteItemList.Add(item);
                                    }
                                }
                            }
                            foreach (AppListItem item in deleteItemList)
                            {
                                AppList.self.stackPanel2.Children.Remove(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }

                // These steps run on the calling thread right after the passes above are queued,
                // without waiting for them. LoadAppsIdFromServerFinished is sent and both lists
                // are refreshed whether or not anything changed.
                isFirstLoad = false;
                // Both flags are set only when the method gets this far without an exception or an
                // early return.
                this.m_hasLoadedAppId = true;
                Func.SendMessage(this, Define.MessageType.S2C, "", "LoadAppsIdFromServerFinished");
                UpdateAppList();
                UpdateControllerList();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList);
            }
        }

        /// <summary>
        /// Resolves both paths to full paths and checks, case-insensitively, that path lies
        /// strictly below baseFolder. The root gets exactly one trailing backslash. With base
        /// C:\Apps, C:\Apps\x\ passes, C:\AppsOther\x fails the prefix test, C:\Apps itself fails
        /// the strict length test, and C:\Apps\..\x fails because GetFullPath resolves the ..
        /// first. An empty base means the current directory.
        /// </summary>
        private static bool IsPathUnderFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + "\\";
            string full = Path.GetFullPath(path);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
