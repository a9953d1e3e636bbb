/*
 * Checks a server for newer versions of five components recorded in the local update.xml: the
 * UpdateManager tool, TCore, the AppManager, permanent data and parameter files. It then starts
 * their downloads. CheckAvailableUpdate reads the local ids and versions, filling in defaults, and
 * queries AppManagerInfoSync on a worker thread. It stores the server versions and per-component
 * decision flags in static fields, then queues a UI-thread step for the tool download and any
 * forced updates. ShowUpdateDialog reads the same flags afterwards, asks the user and opens a
 * modal DownloadWindow per component. UpdateManager installs a downloaded tool package and
 * rewrites update.xml under the shared writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using I4Framework;
using static I4Framework.Serializable;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Text;
using System.Windows.Media.Animation;
using System.Threading;
using APPManager.Download;
using System.Diagnostics;

namespace APPManager.Download
{
    /// <summary>
    /// Holds the state of one update check. Instance fields keep the local ids and versions read
    /// from update.xml. Static fields keep the server versions and decision flags, so
    /// ShowUpdateDialog and DownloadWindow see the results of the latest CheckAvailableUpdate
    /// whichever instance ran it.
    /// </summary>
    class CheckSystemUpdateSync
    {
        public string uptm_id = "";
        public string uptm_ver = "";
        public string uptm_new_ver = "";
        public string tcore_id = "";
        public string tcore_ver = "";
        public string tcore_new_ver = "";
        public string appm_id = "";
        public string appm_ver = "";
        public string appm_new_ver = "";
        /// <summary>
        /// PermanentDataKey and FilesKey are not read from update.xml under their own names. They
        /// are built from the AppManager key (or TCSystemName) plus the suffix ".PermanentData" or
        /// ".Files".
        /// </summary>
        public string PermanentDataKey = "";
        public string PermanentDataCurrVer = "";
        public string PermanentDataNewVer = "";
        /// <summary>
        /// The Files versions may be empty: they are kept only when both FilesCurrVer and
        /// FilesNewVer exist in update.xml, otherwise both are stored as "".
        /// </summary>
        public string FilesKey = "";
        public string FilesCurrVer = "";
        public string FilesNewVer = "";
        public static CheckSystemUpdateSync self = null;
        /// <summary>
        /// Server versions from the last check. They stay "" until a check returns their keys, and
        /// the comparison step skips any component whose server version is empty.
        /// </summary>
        public static string uptm_server_ver = "";
        public static string tcore_server_ver = "";
        public static string appm_server_ver = "";
        public static string PermanentDataServerVer = "";
        public static string FilesServerVer = "";
        public static bool firstCheck = true;
        /// <summary>
        /// Checked and cleared by ShowUpdateDialog after the download windows close; while true,
        /// DoSystemUpdate is skipped there.
        /// </summary>
        public static bool downloadError = false;
        /// <summary>
        /// This class only ever sets it to false. After the forced download windows close, it must
        /// be true for DoSystemUpdate to run.
        /// </summary>
        public static bool force_downloadSuccess = false;
        /// <summary>
        /// Decision flags filled by the worker thread: 0 is the UpdateManager tool, 1 TCore, 2
        /// AppManager, 3 permanent data, 4 parameter files. Flag 0 is acted on right after the
        /// check in afterCheck; flags 1 to 4 drive ShowUpdateDialog and may be cleared by the
        /// forced-update branch.
        /// </summary>
        private static bool do_update0 = false;
        private static bool do_update1 = false;
        private static bool do_update2 = false;
        private static bool do_update3 = false;
        private static bool do_update4 = false;

        /// <summary>
        /// Starts the update check without blocking the caller. File and network reads happen on a
        /// worker thread. afterCheck, which opens windows, is queued on the WPF dispatcher when the
        /// thread ends. MainContent.flag_CheckUpdate_0 is set when update.xml is missing and in the
        /// thread's finally block. An exception thrown before the thread starts is logged, and
        /// update.xml is handed to MainContent.RestoreUpdateXml.
        /// </summary>
        public void CheckAvailableUpdate()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "CheckTCoreUpdateSync.CheckAvailableTC");

            XmlTextReader xmlReader = null;
            
            if (firstCheck)
            {
                firstCheck = false;
            }
            try
            { 
                //檢查update.xml是否存在，4.16版做升級後，自動更新要本機已經有update.xml。
                string updatexml = Prop.AppRootPath + "update.xml"; ;
                // Without a local update.xml there is nothing to compare against. RestoreUpdateXml
                // is called, the check is marked finished, and no thread is started.
                if (!File.Exists(updatexml))
                {
                    MainContent.RestoreUpdateXml();               
                    MainContent.flag_CheckUpdate_0 = true;
                    return;
                }

                //略過線上檢查時，會用到
                MainContent.BackUpdateXml(updatexml);
                
                // All decision flags are reset before the thread starts, so the results of a
                // previous check cannot trigger downloads if this check ends early.
                do_update0 = false;
                do_update1 = false;
                do_update2 = false;
                do_update3 = false;
                do_update4 = false;              
                // Declared null here and assigned further down, before Start. The thread's
                // delegate captures the variable itself, not its current value, so the finally
                // block sees the assigned delegate.
                Action afterCheck = null;
                Thread thread_update = new Thread(delegate()
                {                    
                    try
                    {
                    // Everything below runs on the worker thread and writes into this instance's
                    // fields and the static fields shared with ShowUpdateDialog.
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "CheckTCoreUpdateSync start thread");

                    //讀進update.xml
                    Property<string, string> updateData = Common.ReadUpdateXml();
                    
                    //讀出所有server需要的值                                
                    string tcsystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "================start================");

                    //---------------------------
                    //先初始化 uptm來作更新 2015.6.3 add
                    //---------------------------

                    bool needWriteUpdateXml = false;

                    // Each missing entry gets a default that is also written back into updateData.
                    // needWriteUpdateXml records that the file must be saved once all components
                    // have been read.
                    if (updateData.ContainsKey("UpdateManagerKey"))
                    {
                        uptm_id = updateData["UpdateManagerKey"];
                    }
                    else
                    {
                        // Default tool key used when update.xml has none.
                        uptm_id = "UpdateManager2";
                        updateData["UpdateManagerKey"] = uptm_id;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("UpdateManagerCurrVer"))
                    {
                        uptm_ver = updateData["UpdateManagerCurrVer"];
                    }
                    else
                    {
                        uptm_ver = "0.0.0.0";
                        updateData["UpdateManagerCurrVer"] = uptm_ver;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("UpdateManagerNewVer"))
                    {
                        uptm_new_ver = updateData["UpdateManagerNewVer"];
                    }
                    else
                    {
                        uptm_new_ver = "0.0.0.0";
                        updateData["UpdateManagerNewVer"] = uptm_new_ver;
                        needWriteUpdateXml = true;
                    }



                    //--------------------
                    //initial TCore value
                    //--------------------

                    if (updateData.ContainsKey("TCoreKey"))
                    {
                        tcore_id = updateData["TCoreKey"];
                    }
                    else
                    {
                        // Default TCore key is built from TCSystemName; for example, "ABC" gives
                        // "ABC.TCoreRelease".
                        tcore_id = tcsystemName + ".TCoreRelease";
                        updateData["TCoreKey"] = tcore_id;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("TCoreCurrVer"))
                    {
                        tcore_ver = updateData["TCoreCurrVer"];
                    }
                    else
                    {
                        tcore_ver = "0.0.0.0";
                        updateData["TCoreCurrVer"] = tcore_ver;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("TCoreNewVer"))
                    {
                        tcore_new_ver = updateData["TCoreNewVer"];
                    }
                    else
                    {
                        tcore_new_ver = "0.0.0.0";
                        updateData["TCoreNewVer"] = tcore_new_ver;
                        needWriteUpdateXml = true;
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    "tcore_ver=" + tcore_ver);

                    //--------------------
                    //initial AppManager value
                    //--------------------

                    if (updateData.ContainsKey("AppManagerKey"))
                    {
                        appm_id = updateData["AppManagerKey"];
                    }
                    else
                    {
                        // The default AppManager key is TCSystemName itself. After this block,
                        // updateData always holds AppManagerKey.
                        appm_id = tcsystemName;
                        updateData["AppManagerKey"] = appm_id;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("AppManagerCurrVer"))
                    {
                        appm_ver = updateData["AppManagerCurrVer"];
                    }
                    else
                    {
                        appm_ver = "0.0.0.0";
                        updateData["AppManagerCurrVer"] = appm_ver;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("AppManagerNewVer"))
                    {
                        appm_new_ver = updateData["AppManagerNewVer"];
                    }
                    else
                    {
                        appm_new_ver = "0.0.0.0";
                        updateData["AppManagerNewVer"] = appm_new_ver;
                        needWriteUpdateXml = true;
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    "appm_ver=" + appm_ver);

                     //--------------------
                     //initial setting data
                     //--------------------

                    if (updateData.ContainsKey("AppManagerKey"))
                    {
                        // For example, AppManagerKey "ABC" gives "ABC.PermanentData". This derived
                        // key is not written back into update.xml.
                        PermanentDataKey = updateData["AppManagerKey"] + ".PermanentData";
                    }
                    else
                    {
                        PermanentDataKey = tcsystemName + ".PermanentData";
                    }

                    if (updateData.ContainsKey("PermanentDataCurrVer"))
                    {
                        PermanentDataCurrVer = updateData["PermanentDataCurrVer"];
                    }
                    else
                    {
                        PermanentDataCurrVer = "0.0.0.0";
                        updateData["PermanentDataCurrVer"] = PermanentDataCurrVer;
                        needWriteUpdateXml = true;
                    }

                    if (updateData.ContainsKey("PermanentDataNewVer"))
                    {
                        PermanentDataNewVer = updateData["PermanentDataNewVer"];
                    }
                    else
                    {
                        PermanentDataNewVer = "0.0.0.0";
                        updateData["PermanentDataNewVer"] = PermanentDataNewVer;
                        needWriteUpdateXml = true;
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    "PermanentDataCurrVer=" + PermanentDataCurrVer);

                    //--------------------
                    //initial parameter file value
                    //--------------------
                    if (updateData.ContainsKey("AppManagerKey"))
                    {
                        // Derived the same way as PermanentDataKey: "ABC" gives "ABC.Files".
                        FilesKey = updateData["AppManagerKey"] + ".Files";
                    }
                    else
                    {
                        FilesKey = tcsystemName + ".Files";
                    }

                    // Both Files versions must exist together. If either is missing, both are
                    // reset to "". The forced Files check then skips, and the normal check
                    // compares the server version against an empty current version.
                    if (updateData.ContainsKey("FilesCurrVer") && updateData.ContainsKey("FilesNewVer"))
                    {
                        FilesCurrVer = updateData["FilesCurrVer"];
                        FilesNewVer = updateData["FilesNewVer"];
                    }
                    else
                    {
                        FilesCurrVer = "";
                        FilesNewVer = "";
                        updateData["FilesCurrVer"] = "";
                        updateData["FilesNewVer"] = "";
                        needWriteUpdateXml = true;
                    }

                    // Saved once, and only when a default was added, so update.xml ends up holding
                    // every key this method reads.
                    if (needWriteUpdateXml)
                    {
                        Common.WriteUpdateXml(updateData);
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    "FilesCurrVer=" + FilesCurrVer); 

                    //check update
                    
                    String checkid = "";
                    // One comma-separated request for all five keys, for example
                    // "UpdateManager2,ABC.TCoreRelease,ABC,ABC.PermanentData,ABC.Files".
                    checkid = uptm_id + "," + tcore_id + "," + appm_id + "," + PermanentDataKey + "," + FilesKey;
                    

                    AppManagerInfoSync am = new AppManagerInfoSync();

                    // The result maps each key the server knows to its server version.
                    Dictionary<string, string> results = am.CheckAndDownload(checkid);

                    // The first four keys are required. If any is missing, the thread returns
                    // without setting server versions. Its finally block still queues afterCheck
                    // and sets the finish flag, with all decision flags still false from the
                    // reset, so only the force-update branch can act.
                    if (!results.ContainsKey(uptm_id) ||
                        !results.ContainsKey(tcore_id) ||
                        !results.ContainsKey(appm_id) ||
                        !results.ContainsKey(PermanentDataKey))
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this,"[CheckAvailableTC] update key not found");
                        return ;
                    }

                    uptm_server_ver = results[uptm_id];
                    tcore_server_ver = results[tcore_id];
                    appm_server_ver = results[appm_id];
                    PermanentDataServerVer = results[PermanentDataKey];

                    // The id, installed, pending and server versions of each component are logged
                    // together, so the log shows every value its decision rests on.
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "uptm_id=" + uptm_id);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "uptm_ver=" + uptm_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "uptm_new_ver=" + uptm_new_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "uptm_server_ver=" + uptm_server_ver);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "tcore_id=" + tcore_id);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "tcore_ver=" + tcore_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "tcore_new_ver=" + tcore_new_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "tcore_server_ver=" + tcore_server_ver);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "appm_id=" + appm_id);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "appm_ver=" + appm_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "appm_new_ver=" + appm_new_ver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "appm_server_ver=" + appm_server_ver);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "PermanentDataKey=" + PermanentDataKey);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "PermanentDataCurrVer=" + PermanentDataCurrVer);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "PermanentDataNewVer=" + PermanentDataNewVer);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "PermanentDataServerVer=" + PermanentDataServerVer);

                    //--------------------
                    //get parameter file version
                    //--------------------
                    if (results.ContainsKey(FilesKey))
                    {
                        // Files are optional: when the server omits the key, FilesServerVer keeps
                        // the value it already had.
                        FilesServerVer = results[FilesKey];
                    }
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FilesKey=" + FilesKey);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FilesCurrVer=" + FilesCurrVer);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FilesNewVer=" + FilesNewVer);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FilesServerVer=" + FilesServerVer);

                    // Each flag takes the result of MainContent.CompareVersion(server version,
                    // installed version). An empty server version leaves the flag false without
                    // comparing.
                    do_update0 = false;
                    if (uptm_server_ver != "")
                    {
                        do_update0 = MainContent.CompareVersion(uptm_server_ver, uptm_ver);
                    }

                    do_update1 = false;
                    if (tcore_server_ver != "")
                    {
                        do_update1 = MainContent.CompareVersion(tcore_server_ver, tcore_ver);
                    }

                    do_update2 = false;
                    if (appm_server_ver != "")
                    {
                        do_update2 = MainContent.CompareVersion(appm_server_ver, appm_ver);
                    }

                    do_update3 = false;
                    if (PermanentDataServerVer != "")
                    {
                        do_update3 = MainContent.CompareVersion(PermanentDataServerVer, PermanentDataCurrVer);
                    }
                    
                    do_update4 = false;
                    if (FilesServerVer != "")
                    {
                        do_update4 = MainContent.CompareVersion(FilesServerVer, FilesCurrVer);
                    }

                    }
                    catch (Exception ex)
                    {
                        // Failures on the worker thread are only logged. finally still runs, so
                        // the UI step and the finish flag happen even after an error.
                        Func.SystemLogger(Define.LogStatus.ERROR, this,
                            ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        // The rest of the check runs on the UI thread once these results are
                        // in, queued ahead of the update dialog that waits for the flag.
                        Application.Current.Dispatcher.BeginInvoke(afterCheck);
                        //通知主線程下載好了
                        MainContent.flag_CheckUpdate_0 = true;
                    }
                });
                // The worker uses the multithreaded apartment. All window work is left to
                // afterCheck, which Application.Current.Dispatcher runs on the application's UI
                // thread.
                thread_update.SetApartmentState(ApartmentState.MTA);
                // Runs on the dispatcher after the worker finishes. It starts the tool download if
                // flag 0 is set. When force update is enabled, it compares the forced versions and
                // runs those download windows at once, instead of waiting for ShowUpdateDialog.
                afterCheck = delegate
                {
                try
                {
                // The tool download reports back through events: on completion UpdateManager
                // installs the package, and on failure only a log line is written.
                if (do_update0)
                {
                    // 判斷工具版本是否要執行更新
                    AppManagerBinary filesAgentBinary = new AppManagerBinary();
                    filesAgentBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
                    filesAgentBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);

                    // UpdateManager later reads UpdateManagerNewVer and UpdateManagerCurrVer from
                    // update.xml to decide whether to install, so the pending version must be
                    // recorded there by the time the completion event fires.
                    filesAgentBinary.Download(uptm_id, uptm_server_ver, "UpdateManagerNewVer", uptm_ver);
                }

                // Force update runs unless the EnableForceUpdate setting holds something other
                // than "1"; the default passed for it is "1".
                if (Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false) == "1")
                {
                    String tcore_server_fver = "";
                    String appm_server_fver = "";
                    String PermanentData_server_fver = "";
                    String Files_server_fver = "";
                    
                    // Forced versions come from MainContent.manager_update_fver, keyed by the same
                    // ids as the check. An id that is absent leaves its forced version empty,
                    // which disables that component's forced update.
                    if (MainContent.manager_update_fver.ContainsKey(tcore_id))
                    {
                        tcore_server_fver = MainContent.manager_update_fver[tcore_id];
                    }
                    
                    if (MainContent.manager_update_fver.ContainsKey(appm_id))
                    {
                       appm_server_fver = MainContent.manager_update_fver[appm_id];
                    }
                    
                    if (MainContent.manager_update_fver.ContainsKey(PermanentDataKey))
                    {
                        PermanentData_server_fver = MainContent.manager_update_fver[PermanentDataKey];
                    }

                    if (MainContent.manager_update_fver.ContainsKey(FilesKey))
                    {
                        Files_server_fver = MainContent.manager_update_fver[FilesKey];
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "============ force update version ============");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "tcore_server_fver=" + tcore_server_fver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "appm_server_fver=" + appm_server_fver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "PermanentDataServerFVer=" + PermanentData_server_fver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FilesServerFVer=" + Files_server_fver);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "==============================================");
                    
                    bool doTCoreForceUpdate = false;
                    bool doAppForceUpdate = false;
                    bool doPermanentDataForceUpdate = false;
                    bool doFilesForceUpdate = false;  

                    // A forced update is considered only when both the forced version and the
                    // installed version are non-empty. The decision comes from
                    // MainContent.CompareVersion2, not from the CompareVersion used for normal
                    // updates.
                    if (!string.IsNullOrEmpty(tcore_server_fver) && !string.IsNullOrEmpty(tcore_ver))
                    {
                        doTCoreForceUpdate = MainContent.CompareVersion2(tcore_server_fver, tcore_ver);
                    }

                    if (!string.IsNullOrEmpty(appm_server_fver) && !string.IsNullOrEmpty(appm_ver))
                    {
                        doAppForceUpdate = MainContent.CompareVersion2(appm_server_fver, appm_ver);
                    }

                    if (!string.IsNullOrEmpty(PermanentData_server_fver) && !string.IsNullOrEmpty(PermanentDataCurrVer))
                    {
                        doPermanentDataForceUpdate = MainContent.CompareVersion2(PermanentData_server_fver, PermanentDataCurrVer);
                    }

                    if (!string.IsNullOrEmpty(Files_server_fver) && !string.IsNullOrEmpty(FilesCurrVer))
                    {
                        doFilesForceUpdate = MainContent.CompareVersion2(Files_server_fver, FilesCurrVer);
                    }

                    // Forced downloads run in a fixed order: TCore, AppManager, permanent data,
                    // Files. Before each one the start window and splash screen are closed, then
                    // the code blocks on a modal DownloadWindow for the forced version.
                    if (doTCoreForceUpdate || doAppForceUpdate || doPermanentDataForceUpdate || doFilesForceUpdate)
                    {
                        // Cleared before any window opens, so only a success reported during these
                        // downloads lets DoSystemUpdate run.
                        force_downloadSuccess = false;

                        if (doTCoreForceUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();

                            CheckTCoreUpdate(tcore_server_fver);
                        }
                        
                        if (doAppForceUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();

                            CheckAppManagerUpdate(appm_server_fver);
                        }

                         if (doPermanentDataForceUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();

                            CheckPermanentDataUpdate(PermanentData_server_fver);
                        }

                        if (doFilesForceUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();

                            CheckFilesUpdate(Files_server_fver);
                        }

                        // DoSystemUpdate is reached here only when force_downloadSuccess became
                        // true while the forced windows were open.
                        if (force_downloadSuccess)
                        {
                            //start apps or system auto update
                            MainContent.DoSystemUpdate();
                        }
                        else
                        {
                            downloadError = false;

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CheckAvailableUpdate] 下載更新發生 error，不執行強制更新");

                            if (tcore_server_fver == tcore_server_ver)
                            {
                                //下載不成功，版本一樣，不更新
                                do_update1 = false;
                            }
                            
                            if (appm_server_fver == appm_server_ver)
                            {
                                //下載不成功，版本一樣，不更新
                                do_update2 = false;
                            }
                            
                            if (PermanentData_server_fver == PermanentDataServerVer)
                            {
                                //下載不成功，版本一樣，不更新
                                do_update3 = false;
                            }

                            if (Files_server_fver == FilesServerVer)
                            {
                                //下載不成功，版本一樣，不更新
                                do_update4 = false;
                            }
                        }
                    }
                }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this,
                        e.Message + Environment.NewLine + e.StackTrace);
                    // A failure in the UI step is logged, and update.xml is handed to
                    // MainContent.RestoreUpdateXml.
                    MainContent.RestoreUpdateXml();
                }
                };
                // Started only after afterCheck has been assigned; otherwise the thread's finally
                // block could queue a null delegate.
                thread_update.Start();
            }

            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this,
                    e.Message + Environment.NewLine + e.StackTrace);
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                MainContent.RestoreUpdateXml();
            }
        }

        /// <summary>
        /// Must run after MainContent.flag_CheckUpdate_0 is set, since it reads the static flags
        /// and server versions from the check. Flag 0 plays no part here. The chosen server
        /// versions are recorded in MainContent.hash_update_system2 under fixed names before any
        /// prompt appears.
        /// </summary>
        public void ShowUpdateDialog()
        {
            if (do_update1 || do_update2 || do_update3 || do_update4)
            {
                if (do_update1)
                {
                    MainContent.hash_update_system2["TCore"] = tcore_server_ver;
                }

                if (do_update2)
                {
                    MainContent.hash_update_system2["AppManager"] = appm_server_ver;
                }

                if (do_update3)
                {
                    MainContent.hash_update_system2["PermanentData"] = PermanentDataServerVer;
                }

                if (do_update4)
                {
                    MainContent.hash_update_system2["SettingFile"] = FilesServerVer;
                }


                // The confirmation prompt is shown unless VersionType is "TW"; with "TW" the
                // updates proceed without asking.
                if (Func.GetAppGlobalPermanentData("VersionType", "", false) != "TW")
                {
                    DialogWindow DW_CheckUpdate = new DialogWindow(57, true, "App.CheckUpdateTitle", "App.NewSystemReinstalled", true);
                    
                    // Centered on the start window only when that window exists and is loaded,
                    // otherwise on the screen.
                    if (MainContent.startWin != null && MainContent.startWin.IsLoaded)
                    {
                        DW_CheckUpdate.Owner = MainContent.startWin;
                        DW_CheckUpdate.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        DW_CheckUpdate.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    DW_CheckUpdate.ShowInTaskbar = true;

                    // The title is the login-window title resource followed by a postfix setting
                    // for the current culture.
                    DW_CheckUpdate.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);

                    // ShowDialog blocks until the prompt closes. Only an explicit false result
                    // cancels; a null DialogResult goes on to the downloads.
                    DW_CheckUpdate.ShowDialog();

                    //取消不執行任何動作
                    if (DW_CheckUpdate.DialogResult != null &&
                        DW_CheckUpdate.DialogResult == false)
                    {
                        return;
                    }
                }

                // Each chosen component closes the start window and splash screen, then blocks on
                // its own modal DownloadWindow using the server version. The components run one
                // after another in this order.
                if (do_update1)
                {
                    //close main app
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }

                    Func.CloseSplashScreen();

                    CheckTCoreUpdate();
                }

                if (do_update2)
                {
                    //close main app
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }

                    Func.CloseSplashScreen();

                    CheckAppManagerUpdate();
                }

                if (do_update3)
                {
                    //close main app
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }

                    Func.CloseSplashScreen();

                    CheckPermanentDataUpdate();
                }

                if (do_update4)
                {
                    //close main app
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }

                    Func.CloseSplashScreen();

                    CheckFilesUpdate();
                }

                // If downloadError is true once the windows have closed, it is cleared for the
                // next check and DoSystemUpdate is skipped.
                if (downloadError)
                {
                    downloadError = false;
                    Func.SystemLogger(Define.LogStatus.DEBUG, "[CheckAvailableUpdate] 下載更新發生 error，直接進入登入畫面");
                    return;
                }

                //start apps or system auto update
                MainContent.DoSystemUpdate();
            }
        }

        /// <summary>
        /// A failed tool download only writes a log line. UpdateManager is not run, so update.xml
        /// is not changed on this path.
        /// </summary>
        void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "updateManagerBinary_OnFailedEvent");
        }

        /// <summary>
        /// A completed tool download is installed at once through UpdateManager.
        /// </summary>
        void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            UpdateManager();
        }

        /// <summary>
        /// Installs a downloaded tool package. It reads UpdateManagerKey, UpdateManagerCurrVer and
        /// UpdateManagerNewVer from update.xml. If the new version is set and differs from the
        /// current one, Update\&lt;key&gt;.&lt;newver&gt;.zip is unpacked into Update\Unzip and
        /// copied into the app root, and both zip and folder are removed. It then sets
        /// UpdateManagerCurrVer to the new version, updates AppVersion in the tool's .exe.config
        /// files, and saves update.xml in the plain or encrypted form it was read in.
        /// </summary>
        private void UpdateManager()
        {
            try
            {
                String keyCollection = "";
                String currVerCollection = "";
                String newVerCollection = "";

                string xmlPath = Prop.AppRootPath + "update.xml";
                string xmlPathTmp = Prop.AppRootPath + "update_decrypt.xml";
                // With no update.xml there is nothing to install, so the method returns before
                // taking the lock.
                if (!File.Exists(xmlPath))
                {
                    return;
                }

                // -1 waits with no timeout. The writer lock is held through reading, installing
                // and saving, so other users of this lock wait for the whole install.
                Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
                
                // Only the first line is inspected. If it contains "<root>" in any letter case,
                // the file is plain XML and loaded directly. Otherwise it is decrypted with
                // Common.cryptoKey into update_decrypt.xml and that copy is loaded. An empty file
                // makes the [0] index throw, which the outer catch logs after releasing the lock.
                XmlDocument xmlDoc = new XmlDocument();                               

                //if update.xml is first line is <Root>, that UpdateManager.exe update xml is decrypt, 
                //then Common.AesDecryptFile will make error. 
                //so if that, we update.xml to decrypt update.xml
                if (File.ReadLines(xmlPath).ToList()[0].Trim().ToLower().Contains("<root>"))
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[UpdateManager] update.xml is decrypt file");
                    xmlDoc.Load(xmlPath);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[UpdateManager] update.xml is encrypt file");
                    Common.AesDecryptFile(xmlPath, xmlPathTmp, Common.cryptoKey);
                    xmlDoc.Load(xmlPathTmp);
                }

                // Each property element is read by attribute position: attribute 0 is the entry
                // name and attribute 1 its value. Entry names other than the three tool entries
                // are ignored.
                XmlNodeList nodes = xmlDoc.SelectNodes("//property");

                foreach (XmlNode node in nodes)
                {
                    XmlAttributeCollection collection = node.Attributes;

                    switch (collection[0].Value)
                    {
                        case "UpdateManagerKey":
                            {
                                keyCollection = collection[1].Value;
                                break;
                            }
                        case "UpdateManagerCurrVer":
                            {
                                currVerCollection = collection[1].Value;
                                break;
                            }
                        case "UpdateManagerNewVer":
                            {
                                newVerCollection = collection[1].Value;
                                break;
                            }
                    }
                }

                bool needWriteUpdateXml = false;

                if (keyCollection != "" && newVerCollection != "" && currVerCollection != newVerCollection)
                {
                    //若傳送過來的update_xx.zip(new_ver) 那個new_ver和現在使用中的ver不同，就做更新
                    string rootDir = Prop.AppRootPath;
                    string toFileDir = Prop.AppRootPath + "Update";
                    string unzipDir = Prop.AppRootPath + @"Update\Unzip";

                    string file_full_name_up = toFileDir + "\\" + keyCollection + "." + newVerCollection + ".zip";

                    FileInfo f_up = new FileInfo(file_full_name_up);

                    // do { } while (false) runs exactly once. The break after a failed copy leaves
                    // it early and goes straight to the update.xml save step.
                    do
                    {
                        if (File.Exists(file_full_name_up))
                        {
                            if (f_up.Length > 0)
                            {
                                /* 檔案存在， 並且長度不為0 才做解壓動作
                                                            * 避免長程同步時壓縮檔 和xml 檔目錄建立時出現 racing condition
                                                            * 的情況*/
                                #region 解壓縮檔案
                                if (Directory.Exists(unzipDir))
                                {
                                    // Any leftover unzip folder is cleared first, so files from an
                                    // earlier package are not copied along with this one.
                                    MainContent.DeleteDirectory(unzipDir, null);
                                }
                                Directory.CreateDirectory(unzipDir);
                                // 解壓縮檔案   

                                Encoding encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                                // Zip entry names are decoded with the encoding named by the
                                // AppBinaryEncoding property, default "UTF-8". If unzipping fails,
                                // the zip and the unzip folder are deleted and update.xml stays
                                // unchanged.
                                if (MainContent.UnZip(file_full_name_up, unzipDir, encoding))
                                {
                                    try
                                    {
                                        // These checks only log; the copy is attempted either way.
                                        if (!Directory.Exists(unzipDir))
                                        { Func.SystemLogger(Define.LogStatus.DEBUG, this, "unzipDir not exist   " + unzipDir); }

                                        if (!Directory.Exists(rootDir))
                                        { Func.SystemLogger(Define.LogStatus.DEBUG, this, "rootDir not exist   " + rootDir); }
                                        // Copies the unpacked tree into the app root; the zip is
                                        // removed only after this succeeds.
                                        MainContent.CopyTo(new DirectoryInfo(unzipDir), rootDir, true);

                                        //delete update_xxx.zip 
                                        if (File.Exists(file_full_name_up))
                                        {
                                            File.Delete(file_full_name_up);
                                        }

                                        //delete update/unzip dir
                                        if (Directory.Exists(unzipDir))
                                        {
                                            MainContent.DeleteDirectory(unzipDir, null);
                                        }

                                        //change self update.xml
                                        foreach (XmlNode node in nodes)
                                        {
                                            XmlAttributeCollection collection = node.Attributes;

                                            if (collection[0].Value == "UpdateManagerCurrVer")
                                            {
                                                collection[1].Value = newVerCollection;
                                                needWriteUpdateXml = true;
                                            }
                                        }

                                        //UpdateManager2.exe.config need set new version
                                        {
                                            // The tool may have two config files. Each block tries
                                            // the "Upt" file name first and falls back to the
                                            // "Update" name, then sets the value of the setting
                                            // named AppVersion to the new version. A failure in
                                            // one block is logged and does not stop the other.
                                            string appConfigRelativePath = @"UptI4Framework.exe.config";
                                            String appConifgFullPath = rootDir + appConfigRelativePath;
                                            if (!File.Exists(appConifgFullPath))
                                            {
                                                appConfigRelativePath = @"UpdateI4Framework.exe.config";
                                                appConifgFullPath = rootDir + appConfigRelativePath;
                                            }
                                            if (File.Exists(appConifgFullPath))
                                            {
                                                try
                                                {
                                                    XDocument appConfigXmlDoc = XDocument.Load(appConifgFullPath);

                                                    XElement appVersionSetting =
                                                        appConfigXmlDoc.Descendants("setting")
                                                            .Where(element => (string)element.Attribute("name") == "AppVersion")
                                                            .FirstOrDefault();
                                                    // A config file without an AppVersion setting is
                                                    // left untouched.
                                                    if (appVersionSetting != null)
                                                    {
                                                        appVersionSetting.Element("value").Value = newVerCollection;
                                                        appConfigXmlDoc.Save(appConifgFullPath);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                                }
                                            }
                                        }
                                        {
                                            // Same steps for the second pair of tool config names.
                                            string appConfigRelativePath = @"UptI4Framework2.exe.config";
                                            String appConifgFullPath = rootDir + appConfigRelativePath;
                                            if (!File.Exists(appConifgFullPath))
                                            {
                                                appConfigRelativePath = @"UpdateI4Framework2.exe.config";
                                                appConifgFullPath = rootDir + appConfigRelativePath;
                                            }
                                            if (File.Exists(appConifgFullPath))
                                            {
                                                try
                                                {
                                                    XDocument appConfigXmlDoc = XDocument.Load(appConifgFullPath);

                                                    XElement appVersionSetting =
                                                        appConfigXmlDoc.Descendants("setting")
                                                            .Where(element => (string)element.Attribute("name") == "AppVersion")
                                                            .FirstOrDefault();
                                                    if (appVersionSetting != null)
                                                    {
                                                        appVersionSetting.Element("value").Value = newVerCollection;
                                                        appConfigXmlDoc.Save(appConifgFullPath);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                                }
                                            }
                                        }
                                        //UpdateManager2.exe.config need set new version                        
                                    }
                                    catch (Exception e)
                                    {
                                        // Reached when copying or cleanup throws.
                                        // UpdateManagerCurrVer is not changed on this path, so
                                        // update.xml is not rewritten.
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);

                                        /* 更新可能crash ，至少把 下載的檔案移除 和update/unzip移除避免有
                                                                           * crash訊息產生，下次更新會出現更新放在update/unzip 檔案一起更新的異常
                                                                         */
                                        if (File.Exists(file_full_name_up))
                                        {
                                            File.Delete(file_full_name_up);
                                        }
                                        //delete update/unzip dir
                                        if (Directory.Exists(unzipDir))
                                        {
                                            MainContent.DeleteDirectory(unzipDir, null);
                                        }

                                        break; //end do while
                                    }
                                    #endregion
                                }
                                else
                                {
                                    //delete update_xxx.zip 
                                    if (File.Exists(file_full_name_up))
                                    {
                                        File.Delete(file_full_name_up);
                                    }

                                    //delete update/unzip dir
                                    if (Directory.Exists(unzipDir))
                                    {
                                        MainContent.DeleteDirectory(unzipDir, null);
                                    }
                                }
                            }
                            else
                            {
                                //delete empty file
                                File.Delete(file_full_name_up);
                            }
                        }

                    } while (false); //end UpdateManager
                }
                // Saved in the form it was read in. update_decrypt.xml exists after decryption, so
                // the document is saved there, encrypted over update.xml, and the temporary copy
                // deleted. Otherwise update.xml is saved as plain XML. Save errors are swallowed,
                // and the lock is still released below.
                try
                {
                    if (needWriteUpdateXml)
                    {
                        //強制排除循序讀寫 pool 鎖
                        if (File.Exists(xmlPathTmp))
                        {
                            xmlDoc.Save(xmlPathTmp);
                            Common.AesEncryptFile(xmlPathTmp, xmlPath, Common.cryptoKey);

                            File.Delete(xmlPathTmp);
                        }
                        else
                        {
                            xmlDoc.Save(xmlPath);
                        }                        
                    }
                }
                catch (Exception)
                {
                    //nothing to do
                }
                // Released on the normal path. The catch below releases it only if it is still
                // held, because an exception may occur before the lock is taken.
                Common._readerWriterLock_updateXml.ReleaseWriterLock();
            }
            catch (Exception e)
            {
                if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
                {
                    Common._readerWriterLock_updateXml.ReleaseWriterLock();
                }
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    e.Message + Environment.NewLine + e.StackTrace);
            }

        }

        /// <summary>
        /// Opens the TCore DownloadWindow modally and returns when it closes. Without
        /// downloadVersion (a normal update) it uses the static tcore_server_ver. With one (a
        /// forced update) that version is passed both to the constructor and as tcore_server_ver.
        /// The display name is the TCoreName setting, default "TCore".
        /// </summary>
        private void CheckTCoreUpdate(string downloadVersion = null)
        {
            string tcName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);

            if (string.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(tcName, tcore_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false)
                {
                    tcore_id = this.tcore_id,
                    tcore_server_ver = CheckSystemUpdateSync.tcore_server_ver,
                    tcore_curr_ver = this.tcore_ver,
                    ShowInTaskbar = true
                };

                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(tcName, downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false)
                {
                    tcore_id = this.tcore_id,
                    tcore_server_ver = downloadVersion,
                    tcore_curr_ver = this.tcore_ver,
                    ShowInTaskbar = true
                };

                downloadWindow.ShowDialog();
            }            
        }

        /// <summary>
        /// Same pattern for the AppManager: a null or empty downloadVersion uses appm_server_ver,
        /// otherwise the forced version. The window also receives the AppManager id and installed
        /// version from this instance.
        /// </summary>
        private void CheckAppManagerUpdate(string downloadVersion = null)
        {
            if (string.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("App.Name", "APP Manager").ToString(), appm_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false)
                {
                    appm_id = this.appm_id,
                    appm_server_ver = CheckSystemUpdateSync.appm_server_ver,
                    appm_curr_ver = this.appm_ver,
                    ShowInTaskbar = true
                };

                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("App.Name", "APP Manager").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false)
                {
                    appm_id = this.appm_id,
                    appm_server_ver = downloadVersion,
                    appm_curr_ver = this.appm_ver,
                    ShowInTaskbar = true
                };

                downloadWindow.ShowDialog();
            }            
        }

        /// <summary>
        /// Same pattern for permanent data, with the window's properties set after construction.
        /// The id is PermanentDataKey, so it follows the AppManager key read during the last check.
        /// </summary>
        private void CheckPermanentDataUpdate(string downloadVersion = null)
        {
            if (string.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), PermanentDataServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                
                downloadWindow.ShowInTaskbar = true;

                downloadWindow.pdata_id = this.PermanentDataKey;
                downloadWindow.pdata_server_ver = PermanentDataServerVer;
                downloadWindow.pdata_curr_ver = this.PermanentDataCurrVer;

                downloadWindow.ShowInTaskbar = true;

                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                
                downloadWindow.ShowInTaskbar = true;

                downloadWindow.pdata_id = this.PermanentDataKey;
                downloadWindow.pdata_server_ver = downloadVersion;
                downloadWindow.pdata_curr_ver = this.PermanentDataCurrVer;

                downloadWindow.ShowInTaskbar = true;

                downloadWindow.ShowDialog();
            }           
        }

        /// <summary>
        /// Same pattern for parameter files. files_curr_ver may be "" when update.xml lacked either
        /// Files version.
        /// </summary>
        private void CheckFilesUpdate(string downloadVersion = null)
        {
            if (string.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), FilesServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);

                downloadWindow.ShowInTaskbar = true;

                downloadWindow.files_id = this.FilesKey;
                downloadWindow.files_server_ver = FilesServerVer;
                downloadWindow.files_curr_ver = this.FilesCurrVer;
                downloadWindow.ShowInTaskbar = true;

                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                
                downloadWindow.ShowInTaskbar = true;
                
                downloadWindow.files_id = this.FilesKey;
                downloadWindow.files_server_ver = downloadVersion;
                downloadWindow.files_curr_ver = this.FilesCurrVer;
                downloadWindow.ShowInTaskbar = true;

                downloadWindow.ShowDialog();
            }            
        }
    }   //end class
}
