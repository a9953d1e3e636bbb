/*
 * Queries the server for the versions and update notes of a named package set and returns a map
 * from each returned id to its version. CheckAndDownload posts a gzip-compressed JSON body and
 * decodes the JSON reply. It then walks the reply's INFO entries, comparing them with the
 * AppManager and TCore keys read from update.xml and with the current versions held by
 * CheckSystemUpdateSync.self. Results also land in shared static state on MainContent: per-id
 * versions and notes, two binary-format flags, per-category update titles and notes, the
 * connection-error counter and the update timer. Collected notes are written to UpdateInfo.txt;
 * any failure yields an empty map, and network failures also count toward a tray alert.
 */
using I4Framework;
using static I4Framework.Define;
using static I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace APPManager.Download
{
    class AppManagerInfoSync
    {
        /// <summary>
        /// CheckAndDownload stores its argument here before building the request body, where it is
        /// sent as NAME.
        /// </summary>
        private string name = "";
        public string version = "";

        /// <summary>
        /// Returns the version for key, or "" when the server sent no entry for it, so the titles
        /// below can be built without a KeyNotFoundException. Example: with local_appm "X" and no
        /// "X.Files" entry, the Files title becomes "X.Files " with a trailing space.
        /// </summary>
        private static string VersionOrEmpty(Dictionary<string, string> versions, string key)
        {
            string value;
            return versions.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Returns id-to-version pairs for every INFO entry, SVER included; a repeated id keeps the
        /// last version. The map is empty when the status is not OK, when the body is null or
        /// deserializes to null, and on any exception. Side effects applied before a failure, such
        /// as the counter reset or the cleared notes, stay in place.
        /// </summary>
        public Dictionary<string, string> CheckAndDownload(string Name)
        {
            Func.SystemLogger(LogStatus.Trace, this, "[CheckAndDownload] start");

            name = Name;

            try
            {
                // A new request object is built per call; the endpoint is ServerURL with
                // AppManagerInfoMulti appended as is, with no separator inserted.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(MainContent.ServerURL + "AppManagerInfoMulti");

                // Proxy 처리
                if (MainContent.m_proxy != null)
                {
                    request.Proxy = MainContent.m_proxy;
                    Func.SystemLogger(LogStatus.Trace, this, "Proxy is enable");
                    Func.SystemLogger(LogStatus.Trace, this, "Proxy Address = " + MainContent.m_proxy.Address);
                }

                // Basic credentials are cached for the server root URI, so they are offered for
                // this endpoint beneath it when the server challenges.
                CredentialCache cc = new CredentialCache();
                cc.Add(new Uri(MainContent.ServerURL), "Basic", new NetworkCredential("servlet", "PASSWORD_PLACEHOLDER"));

                request.Credentials = cc;
                request.Method = "POST";
                request.KeepAlive = false;
                // Timeout in milliseconds comes from the WebRequestHelper_TimeOut2 property, 5000
                // when unset; a non-numeric value makes Convert.ToInt32 throw, which the general
                // catch turns into an empty result.
                request.Timeout = Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut2", "5000"));
                // Sends the body at once instead of first waiting for a 100-Continue reply.
                request.ServicePoint.Expect100Continue = false;

                // NoCacheNoStore keeps any cached response from answering the check, so each call
                // reaches the server.
                System.Net.Cache.RequestCachePolicy policy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.CachePolicy = policy;

                // REL is "0" or "1": UpdateBeta "2" always sends "0", UpdateBeta "1" sends "0"
                // only when the OnlyRelease property (default "1") is "0", and any other
                // UpdateBeta sends "1". Example: UpdateBeta "1" with OnlyRelease "1" sends "1".
                string onlyRelease = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    onlyRelease = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    onlyRelease = "0";
                }
                else
                {
                    onlyRelease = "1";
                }

                // With UpdateBeta "0" the persisted OnlyRelease is reset to "1"; REL has already
                // been chosen, so this only affects later calls.
                if (MainContent.UpdateBeta == "0")
                {
                    Func.SetAppCommonProperty("OnlyRelease", "1", false, null);
                }

                Func.SystemLogger(LogStatus.Trace, null, "5 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));

                // Example body: {"NAME":"X","REL":"1"}. A serialized dictionary is never empty, so
                // the block below always runs.
                string sendStr = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "NAME", name },
                    { "REL", onlyRelease }
                });

                Dictionary<string, string> result = new Dictionary<string, string>();

                if (!String.IsNullOrEmpty(sendStr))
                {
                    byte[] buf = System.Text.Encoding.UTF8.GetBytes(sendStr);

                    // The body is the gzip of the UTF-8 JSON, flagged by Content-Encoding;
                    // Accept-Encoding allows a gzipped reply, which the ContentEncoding check
                    // further down unpacks.
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.Headers.Add("Content-Encoding", "gzip");
                    request.Headers.Add("Accept-Encoding", "gzip");

                    using (Stream stream = request.GetRequestStream())
                    {
                        if (stream == null)
                        {
                            stream.Close();
                            Func.SystemLogger(LogStatus.Trace, this, "request.GetRequestStream() is null");
                        }
                        else
                        {
                            // Closing the GZipStream writes the gzip trailer into the request
                            // stream; without it the server would get a truncated body.
                            GZipStream packStream = new GZipStream(stream, CompressionMode.Compress);
                            packStream.Write(buf, 0, buf.Length);
                            packStream.Close();

                            stream.Close();
                        }
                    }

                    // GetResponse throws WebException for error statuses and timeouts, which lands
                    // in the WebException handler below; the else branch only sees other non-OK
                    // statuses that do not throw.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Func.SystemLogger(LogStatus.Trace, this, "[CheckAndDownload] get response ok");

                            // An OK reply ends a run of failures: the counter that the catch below
                            // increments is reset to zero.
                            MainContent.appstore_connect_error_count = 0;
                            Func.SystemLogger(LogStatus.Trace, this, "[CheckAndDownload] RESET appstore_connect_error_count=" + MainContent.appstore_connect_error_count);

                            // The timer is rearmed only while the main window instance exists;
                            // GetSystemUpdateTimerTime supplies both the due time and the period,
                            // so the next check runs one full period from now.
                            if (MainContent.self != null)
                            {
                                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                                if (MainContent.updateTimer != null)
                                {
                                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                                    Func.SystemLogger(LogStatus.Trace, this, "[CheckAndDownload] set updateTimer update time=" + MainContent.timerStartTime);
                                }
                            }

                            using (Stream writer = response.GetResponseStream())
                            {
                                String responseXml = null;

                                // Only an exact "gzip" ContentEncoding is decompressed. The reply
                                // charset picks the decoder, UTF-8 when none is given; an unknown
                                // charset name makes Encoding.GetEncoding throw, ending in an
                                // empty result.
                                if (response.ContentEncoding == "gzip")
                                {
                                    StreamReader tmpReader = new StreamReader(new GZipStream(writer, CompressionMode.Decompress), String.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                    responseXml = tmpReader.ReadToEnd();
                                    tmpReader.Close();
                                }
                                else
                                {
                                    StreamReader tmpReader = new StreamReader(writer, String.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                    responseXml = tmpReader.ReadToEnd();
                                    tmpReader.Close();
                                }

                                writer.Close();
                                response.Close();

                                if (responseXml != null)
                                {
                                    // The reply must be a JSON object whose every value is an
                                    // array. Only the INFO array is used, and a reply without INFO
                                    // throws KeyNotFoundException, which is caught below and gives
                                    // an empty result.
                                    Dictionary<string, JArray> info = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(responseXml);

                                    if (info != null)
                                    {
                                        string updatefile = Prop.AppRootPath + "update.xml";
                                        string local_appm = "";
                                        string local_tcore = "";
                                        string pdata_alias = "PermanentData";
                                        string files_alias = "Files";

                                        // Without update.xml both local keys stay empty, and no
                                        // package then counts as local.
                                        if (File.Exists(updatefile))
                                        {
                                            Property<string, string> xml = Common.ReadUpdateXml();
                                            local_appm = xml["AppManagerKey"];
                                            local_tcore = xml["TCoreKey"];
                                        }

                                        // Notes are rebuilt from this reply, so ids missing from
                                        // it lose their notes; the version, FVER and FUPDINFO maps
                                        // are not cleared and keep ids from earlier replies.
                                        MainContent.manager_update_info.Clear();

                                        // update_info collects a "[Tag]" line plus notes for each
                                        // changed category, with a blank line between sections.
                                        // The ainfo group will hold titles and the anoti group the
                                        // notes, each note preceded by a newline.
                                        string update_info = "";

                                        string ainfo = "";
                                        string tinfo = "";
                                        string pinfo = "";
                                        string finfo = "";

                                        string anoti = "";
                                        string tnoti = "";
                                        string pnoti = "";
                                        string fnoti = "";

                                        foreach (JToken token in info["INFO"])
                                        {
                                            // AppManager
                                            Dictionary<string, string> dict = ((JObject)token).Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                                            string id   = dict["NAME"];
                                            string ver  = dict["VER"];

                                            MainContent.manager_update_ver[id] = ver;

                                            string fver = "";
                                            string finfo2 = "";

                                            if (dict.ContainsKey("FVER"))
                                            {
                                                fver = dict["FVER"];
                                            }

                                            if (dict.ContainsKey("FUPDINFO"))
                                            {
                                                finfo2 = dict["FUPDINFO"];
                                            }

                                            MainContent.manager_update_fver[id]  = fver;
                                            MainContent.manager_update_finfo[id] = finfo2;

                                            // The SVER entry carries a server version rather than
                                            // a package: each threshold for which CompareVersion2
                                            // returns false sets the matching binary flag. This
                                            // method only ever sets these flags, never clears
                                            // them, and SVER skips the notes handling below.
                                            if (id == "SVER")
                                            {
                                                string sver = ver;
                                                Trace.WriteLine("sver = " + sver);

                                                if (!MainContent.CompareVersion2("17.11.15.0", sver))
                                                {
                                                    MainContent.useAppManagerBinaryEx = true;
                                                }

                                                if (!MainContent.CompareVersion2("19.01.10.00", sver))
                                                {
                                                    MainContent.useAppBinaryEx = true;
                                                }
                                            }
                                            else if (dict.ContainsKey("UPDINFO"))
                                            {
                                                string info2 = dict["UPDINFO"];
                                                if (info2 == "NULL") info2 = "";

                                                // Notes are kept per id, with "NULL" read as empty.
                                                // The chain below files the entry under at most one
                                                // category, tried in order: exact AppManager key,
                                                // exact TCore key, id containing "PermanentData", id
                                                // containing "Files". A category counts only when
                                                // the version held by CheckSystemUpdateSync.self
                                                // differs from the server's, in either direction.
                                                // Example: with local_appm "X", id "X.PermanentData"
                                                // fails the first test and, if its version differs,
                                                // lands under PermanentData.
                                                MainContent.manager_update_info[id] = info2;

                                                // local check
                                                if (id == local_appm && CheckSystemUpdateSync.self.appm_ver != ver)
                                                {
                                                    // Example after two changed categories:
                                                    // "[AppManager]", newline, notesA, blank line,
                                                    // "[TCore]", newline, notesB.
                                                    if (update_info.Length > 0)
                                                    {
                                                        update_info += Environment.NewLine;
                                                        update_info += Environment.NewLine;
                                                    }
                                                    update_info += "[AppManager]";
                                                    update_info += Environment.NewLine;
                                                    update_info += info2;

                                                    anoti += Environment.NewLine;
                                                    anoti += info2;
                                                }
                                                else if (id == local_tcore && CheckSystemUpdateSync.self.tcore_ver != ver)
                                                {
                                                    if (update_info.Length > 0)
                                                    {
                                                        update_info += Environment.NewLine;
                                                        update_info += Environment.NewLine;
                                                    }
                                                    update_info += "[TCore]";
                                                    update_info += Environment.NewLine;
                                                    update_info += info2;

                                                    tnoti += Environment.NewLine;
                                                    tnoti += info2;
                                                }
                                                else if (id.Contains(pdata_alias) && CheckSystemUpdateSync.self.PermanentDataCurrVer != ver)
                                                {
                                                    if (update_info.Length > 0)
                                                    {
                                                        update_info += Environment.NewLine;
                                                        update_info += Environment.NewLine;
                                                    }
                                                    update_info += "[PermanentData]";
                                                    update_info += Environment.NewLine;
                                                    update_info += info2;

                                                    pnoti += Environment.NewLine;
                                                    pnoti += info2;
                                                }
                                                else if (id.Contains(files_alias) && CheckSystemUpdateSync.self.FilesCurrVer != ver)
                                                {
                                                    if (update_info.Length > 0)
                                                    {
                                                        update_info += Environment.NewLine;
                                                        update_info += Environment.NewLine;
                                                    }
                                                    update_info += "[Files]";
                                                    update_info += Environment.NewLine;
                                                    update_info += info2;

                                                    fnoti += Environment.NewLine;
                                                    fnoti += info2;
                                                }
                                            }

                                            // Every entry reaches the result, whether or not it
                                            // matched a category.
                                            result[id] = ver;
                                        }

                                        // UpdateInfo.txt (save checked version only)
                                        try
                                        {
                                            // StreamWriter overwrites the file on each call and
                                            // receives the text with the bracketed tags, since
                                            // those are replaced only after writing; a write error
                                            // is logged and processing continues.
                                            using (StreamWriter sw = new StreamWriter(Prop.AppRootPath + "UpdateInfo.txt"))
                                            {
                                                sw.WriteLine(update_info);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        // An AppManager, TCore, PermanentData or Files entry the
                                        // server did not return for the local keys gives an empty
                                        // version in these titles.
                                        update_info = update_info.Replace("[AppManager]",     local_appm + " " + VersionOrEmpty(result, local_appm));
                                        // Example: local_tcore "T" with T at "2.1" in the reply
                                        // turns "[TCore]" into "T 2.1". PermanentData and Files
                                        // titles are named after the AppManager key, not after
                                        // their own ids.
                                        update_info = update_info.Replace("[TCore]",          local_tcore + " " + VersionOrEmpty(result, local_tcore));
                                        update_info = update_info.Replace("[PermanentData]",  local_appm + ".PermanentData " + VersionOrEmpty(result, local_appm + ".PermanentData"));
                                        update_info = update_info.Replace("[Files]",          local_appm + ".Files " + VersionOrEmpty(result, local_appm + ".Files"));

                                        // Titles are built even for categories without notes; only
                                        // the ones guarded below are published.
                                        ainfo = local_appm    + " " + VersionOrEmpty(result, local_appm);
                                        tinfo = local_tcore   + " " + VersionOrEmpty(result, local_tcore);
                                        pinfo = local_appm    + ".PermanentData " + VersionOrEmpty(result, local_appm + ".PermanentData");
                                        finfo = local_appm    + ".Files " + VersionOrEmpty(result, local_appm + ".Files");

                                        // A category is written to the shared title and note maps
                                        // only when it collected notes in this call; entries for
                                        // other categories from earlier calls are left as they
                                        // were.
                                        if (anoti != "")
                                        {
                                            MainContent.dict_system_update_title["appm"] = ainfo;
                                            MainContent.dict_system_update_info["appm"]  = anoti;
                                        }
                                        if (tnoti != "")
                                        {
                                            MainContent.dict_system_update_title["tcore"] = tinfo;
                                            MainContent.dict_system_update_info["tcore"]  = tnoti;
                                        }
                                        if (pnoti != "")
                                        {
                                            MainContent.dict_system_update_title["pdata"] = pinfo;
                                            MainContent.dict_system_update_info["pdata"]  = pnoti;
                                        }
                                        if (fnoti != "")
                                        {
                                            MainContent.dict_system_update_title["files"] = finfo;
                                            MainContent.dict_system_update_info["files"]  = fnoti;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A non-OK status that did not throw is logged, and the still empty
                            // result is returned.
                            Func.SystemLogger(LogStatus.Error, this, response.ToString());
                            response.Close();
                        }
                    }
                }

                // Abort releases the connection; this is reached only when no exception occurred.
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                return result;
            }
            catch (WebException exc)
            {
                // Timeouts, connection failures and HTTP error statuses all arrive here.
                Func.SystemLogger(LogStatus.Error, this, "WebException " + exc.Message + Environment.NewLine + exc.StackTrace);

                // Counts failed checks since the last OK reply. Unlike on the success path, the
                // timer is rearmed here even when MainContent.self is null.
                MainContent.appstore_connect_error_count++;

                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                if (MainContent.updateTimer != null)
                {
                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                }
                Func.SystemLogger(LogStatus.Trace, this, "[CheckAndDownload] ADD appstore_connect_error_count=" + MainContent.appstore_connect_error_count.ToString() + " update time=" + MainContent.timerStartTime);

                // The alert fires on the third consecutive failure and again on every later one
                // until an OK reply resets the counter. Example: failures 1 and 2 are silent,
                // while 3 and 4 both alert. It also needs the main window and SystemAlertMessage
                // set to "1", the default.
                if (MainContent.appstore_connect_error_count >= 3)
                {
                    try
                    {
                        if (MainContent.self != null && Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                        {
                            string systemStoreConnectMessage = Func.GetResource("APPM.k944", "").ToString();

                            // An empty localized text falls back to the exception message.
                            if (systemStoreConnectMessage == "")
                            {
                                systemStoreConnectMessage = exc.Message;
                            }

                            // The title is the app name plus a culture-specific postfix; any
                            // exception while showing it is swallowed, so the empty result is
                            // still returned.
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false), systemStoreConnectMessage, "", "", "", false, 0, 0, "", "", "", "", true);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return new Dictionary<string, string>();
            }
            catch (Exception exc)
            {
                // Any other failure, such as malformed JSON, missing keys, a bad charset or a bad
                // timeout value, is only logged; the error counter and the timer are left
                // untouched.
                Func.SystemLogger(LogStatus.Error, this, exc.Message + Environment.NewLine + exc.StackTrace);

                return new Dictionary<string, string>();
            }
        }
    }
}
