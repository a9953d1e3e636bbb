/*
 * Compares the component versions recorded in update.xml with the versions a server query returns,
 * and downloads and applies the components the server reports as newer. CheckAvailableTC is the
 * entry point. It backs up update.xml, reads each key and local version into instance fields, gets
 * server versions from AppManagerInfoSync, keeps them in static fields, opens a modal
 * DownloadWindow for each outdated component and then calls MainContent.DoSystemUpdate. The update
 * manager takes a separate path: AppManagerBinary downloads it, and the completion event runs
 * UpdateManager, which unzips the package over the application root and records the new version.
 */
#region using directives

using System;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using I4Framework;
using static I4Framework.Serializable;
using System.Collections.Generic;

#endregion

namespace APPManager.Download
{
    /// <summary>
    /// Holds the state of one check run. Instance fields keep the key and the current and new
    /// versions read from update.xml for each component. Static fields keep the server versions,
    /// which are shared by all instances and can be read after the instance that fetched them is
    /// gone.
    /// </summary>
    internal class CheckTCoreUpdateSync
    {
    	public static CheckTCoreUpdateSync self = null;
    	/// <summary>
    	/// Server versions from the last server reply. An empty value skips the version comparison
    	/// for that component. FilesServerVer is assigned only when the reply contains FilesKey.
    	/// </summary>
    	public static string uptm_server_ver = "";
        public static string tcore_server_ver = "";
        public static string appm_server_ver = "";
        public static string PermanentDataServerVer = "";
        public static string FilesServerVer = "";
        
		/// <summary>
		/// Key, current version and new version of the update manager entry in update.xml. The key
		/// is also the lookup key in the server reply.
		/// </summary>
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
        /// PermanentDataKey is not read from update.xml. It is built from the AppManagerKey entry,
        /// so key "A" gives "A.PermanentData".
        /// </summary>
        public string PermanentDataKey = "";
        public string PermanentDataCurrVer = "";
        public string PermanentDataNewVer = "";
        
        /// <summary>
        /// FilesKey is built the same way, so "A" gives "A.Files". Its two version fields may be
        /// missing from update.xml; in that case they become empty strings.
        /// </summary>
        public string FilesKey = "";
        public string FilesCurrVer = "";
        public string FilesNewVer = "";

        /// <summary>
        /// Runs the whole check. It returns without updating when update.xml is missing, when the
        /// server reply lacks a required key, or in debug mode. Any exception is logged and
        /// update.xml is restored from the backup.
        /// </summary>
        public void CheckAvailableTC()
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "CheckTCoreUpdateSync.CheckAvailableTC");
            // Declared outside the try so that the catch block can close the reader if reading
            // fails partway through.
            XmlTextReader fs = null;
            try
            {
                // "update.xml" is appended directly, so Prop.AppRootPath must end with a path
                // separator for the file to sit in the root folder.
                string filePath = Prop.AppRootPath + "update.xml";
                if (!File.Exists(filePath))
                {
                    // Without update.xml there is nothing to compare. update.xml.bak is copied
                    // back, if it exists, so the next run has a file to read.
                    RestoreUpdateXml();
                    return;
                }
                
                // The backup is taken before parsing so that the catch block below has a copy to
                // restore.
                BackUpdateXml(filePath);
                Property<string, string> data = new Property<string, string>();

                fs = new XmlTextReader(filePath);
                data.ReadXml(fs);
                // The reader is closed before the same file may be rewritten below. Setting it to
                // null keeps the catch block from closing it a second time.
                fs.Close();
                fs = null;

                Func.SystemLogger(Define.LogStatus.INFO, this, "================start================");

                uptm_id = data["UpdateManagerKey"];
                uptm_ver = data["UpdateManagerCurrVer"];
                uptm_new_ver = data["UpdateManagerNewVer"];
                
                tcore_id = data["TCoreKey"];
                tcore_ver = data["TCoreCurrVer"];
                tcore_new_ver = data["TCoreNewVer"];
                
                appm_id = data["AppManagerKey"];
                appm_ver = data["AppManagerCurrVer"];
                appm_new_ver = data["AppManagerNewVer"];
                
                PermanentDataKey = data["AppManagerKey"] + ".PermanentData";
                PermanentDataCurrVer = data["PermanentDataCurrVer"];
                PermanentDataNewVer = data["PermanentDataNewVer"];

                FilesKey = data["AppManagerKey"] + ".Files";
                // The Files entries are optional. When they are missing, they are added as empty
                // values and update.xml is rewritten, so later runs find both entries.
                if(data.ContainsKey("FilesCurrVer")) {
                    FilesCurrVer = data["FilesCurrVer"];
                    FilesNewVer = data["FilesNewVer"];
                } else {
                	FilesCurrVer = "";
                	FilesNewVer = "";
                	data["FilesCurrVer"] = "";
                	data["FilesNewVer"] = "";
                	var testWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                	testWriter.Formatting = Formatting.Indented;
                	data.WriteXml(testWriter);
                	testWriter.Close();
                }

                // All five keys are joined with commas for a single server query; for example, ids
                // U, T and A give "U,T,A,A.PermanentData,A.Files".
                string checkKey = "";
                checkKey = uptm_id + "," + tcore_id + "," + appm_id + "," + PermanentDataKey + "," + FilesKey;

                AppManagerInfoSync sync = new AppManagerInfoSync();
                Dictionary<string, string> ret = sync.CheckAndDownload(checkKey);
                // Only the first four keys must be present in the reply. FilesKey is optional and
                // is looked up separately further below.
                if (!ret.ContainsKey(uptm_id) || !ret.ContainsKey(tcore_id) || !ret.ContainsKey(appm_id) || !ret.ContainsKey(PermanentDataKey))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[CheckAvailableTC] update key not found");
                    return;
                }

                uptm_server_ver = ret[uptm_id];
                tcore_server_ver = ret[tcore_id];
                appm_server_ver = ret[appm_id];
                PermanentDataServerVer = ret[PermanentDataKey];
                
                Func.SystemLogger(Define.LogStatus.INFO, this, "uptm_id=" + uptm_id);
                Func.SystemLogger(Define.LogStatus.INFO, this, "uptm_ver=" + uptm_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "uptm_new_ver=" + uptm_new_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "uptm_server_ver=" + uptm_server_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "tcore_id=" + tcore_id);
                Func.SystemLogger(Define.LogStatus.INFO, this, "tcore_ver=" + tcore_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "tcore_new_ver=" + tcore_new_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "tcore_server_ver=" + tcore_server_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "appm_id=" + appm_id);
                Func.SystemLogger(Define.LogStatus.INFO, this, "appm_ver=" + appm_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "appm_new_ver=" + appm_new_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "appm_server_ver=" + appm_server_ver);
                Func.SystemLogger(Define.LogStatus.INFO, this, "PermanentDataKey=" + PermanentDataKey);
                Func.SystemLogger(Define.LogStatus.INFO, this, "PermanentDataCurrVer=" + PermanentDataCurrVer);
                Func.SystemLogger(Define.LogStatus.INFO, this, "PermanentDataNewVer=" + PermanentDataNewVer);
                Func.SystemLogger(Define.LogStatus.INFO, this, "PermanentDataServerVer=" + PermanentDataServerVer);

                if(ret.ContainsKey(FilesKey)) {
                    FilesServerVer = ret[FilesKey];
                }
                Func.SystemLogger(Define.LogStatus.INFO, this, "FilesKey=" + FilesKey);
                Func.SystemLogger(Define.LogStatus.INFO, this, "FilesCurrVer=" + FilesCurrVer);
                Func.SystemLogger(Define.LogStatus.INFO, this, "FilesNewVer=" + FilesNewVer);
                Func.SystemLogger(Define.LogStatus.INFO, this, "FilesServerVer=" + FilesServerVer);

                // Each flag stays false when its server version is empty. Otherwise it takes the
                // result of MainContent.CompareVersion, called with the server version first and
                // the local current version second.
                bool bUptmUpdate = false;
                if(uptm_server_ver != "") {
                    bUptmUpdate = MainContent.CompareVersion(uptm_server_ver, uptm_ver);
                }

                bool bTCoreUpdate = false;
                if(tcore_server_ver != "") {
                    bTCoreUpdate = MainContent.CompareVersion(tcore_server_ver, tcore_ver);
                }

                bool bAppManagerUpdate = false;
                if(appm_server_ver != "") {
                    bAppManagerUpdate = MainContent.CompareVersion(appm_server_ver, appm_ver);
                }

                bool bPermanentDataUpdate = false;
                if(PermanentDataServerVer != "") {
                    bPermanentDataUpdate = MainContent.CompareVersion(PermanentDataServerVer, PermanentDataCurrVer);
                }

            	bool bFilesUpdate = false;
                if(FilesServerVer != "") {
                    bFilesUpdate = MainContent.CompareVersion(FilesServerVer, FilesCurrVer);
                }
                
                // The update manager does not go through the dialogs below. AppManagerBinary
                // fetches its package and UpdateManager applies it when the completion event
                // fires. bUptmUpdate on its own never leads to DoSystemUpdate.
                if(bUptmUpdate) {
                    AppManagerBinary updateManagerBinary = new AppManagerBinary();
                    updateManagerBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
                    updateManagerBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
                    updateManagerBinary.Download(uptm_id, uptm_server_ver, "UpdateManagerNewVer");                    
                }
                
                string name = "";
                if(bTCoreUpdate) {                
                    string tcoreName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
                    name += tcoreName + " " + tcore_server_ver;
                }
                if(bAppManagerUpdate) {                
                    if(name.Length > 0) {
                        name += Environment.NewLine;
                    }
                    name += Func.GetResource("App.Name", "APP Manager").ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false) + " " + appm_server_ver;
                }
                if(bPermanentDataUpdate) {                
                    if(name.Length > 0) {
                        name += Environment.NewLine;
                    }
                    name += Func.GetResource("APPM.k942", "Setting File").ToString() + " " + PermanentDataServerVer;
                }
                if(bFilesUpdate) {                
                    if(name.Length > 0) {
                        name += Environment.NewLine;
                    }
                    name += Func.GetResource("APPM.k946", "Parameter Files").ToString() + " " + FilesServerVer;
                }
                
                // Only TCore, app manager, setting-file and parameter-file updates enter this
                // block.
                if (bTCoreUpdate || bAppManagerUpdate || bPermanentDataUpdate || bFilesUpdate)
                {
                    // When DebugMode.txt exists in the root, every file and subfolder inside the
                    // Update folder is deleted and the method returns. No dialog opens and
                    // DoSystemUpdate is not called.
                    if(File.Exists(Prop.AppRootPath + "DebugMode.txt")) {
                        DirectoryInfo rootDir = new DirectoryInfo(Prop.AppRootPath + "Update");
                        foreach (FileInfo f in rootDir.GetFiles())
                        {
                            f.Delete();
                        }
                        foreach (DirectoryInfo d in rootDir.GetDirectories())
                        {
                            d.Delete(true);
                        }
                        return;
                    }
                    // Each DownloadWindow is shown with ShowDialog, which blocks. The downloads
                    // therefore run one after another in this order, and DoSystemUpdate starts
                    // only after the last dialog closes.
                    if (bTCoreUpdate)
                    {
                        CheckTCoreUpdate();
                    }
                    if (bAppManagerUpdate)
                    {
                        CheckAppManagerUpdate();
                    }
                    if (bPermanentDataUpdate)
                    {
                        CheckPermanentDataUpdate();
                    }
                    if (bFilesUpdate)
                    {
                        CheckFilesUpdate();
                    }
                    MainContent.DoSystemUpdate();
                }
                
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a malformed update.xml or an exception from the
                // server query. update.xml is then overwritten from update.xml.bak.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                if (fs != null)
                {
                    fs.Close();
                }
                RestoreUpdateXml();
            }
        }

        /// <summary>
        /// Only logs. A failed update manager download leaves update.xml unchanged.
        /// </summary>
        void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "updateManagerBinary_OnFailedEvent");
        }

        /// <summary>
        /// Subscribed in CheckAvailableTC; applies the downloaded update manager package.
        /// </summary>
        void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            UpdateManager();            
        }
        
        /// <summary>
        /// Applies the update manager package found at Update\&lt;key&gt;.&lt;newVer&gt;.zip. It
        /// reads the key and both versions from update.xml, extracts the zip into Update\Unzip and
        /// copies the extracted tree into the application root. It then removes the temporary files
        /// and records newVer as the current version.
        /// </summary>
        private void UpdateManager() {
            try
            {
                string key = "";
                string currVer = "";
                string newVer = "";
                                
                string filePath = Prop.AppRootPath + "update.xml";
                if (!File.Exists(filePath))
                {
                    return;
                }
                
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);

                // Each property node is read by attribute position. The first attribute is taken
                // as the entry name and the second as its value, so the attribute order in
                // update.xml matters here.
                XmlNodeList root = doc.SelectNodes("//property");
                foreach (XmlNode xn in root)
                {
                    XmlAttributeCollection xa = xn.Attributes;

                    switch (xa[0].Value)
                    {
                        case "UpdateManagerKey":
                            key = xa[1].Value;
                            continue;
                        case "UpdateManagerCurrVer":
                            currVer = xa[1].Value;
                            continue;
                        case "UpdateManagerNewVer":
                            newVer = xa[1].Value;
                            continue;
                    }
                }
                doc.Save(filePath);
                
                // For example, CurrVer 1.0 and NewVer 1.1 go ahead. Equal versions mean the
                // package has already been applied, so nothing happens.
                if (key != "" && newVer != "" && currVer != newVer)
                {
                	string rootDir = Prop.AppRootPath;
                    string workDir = Prop.AppRootPath + "Update";
                    string unzipDir = Prop.AppRootPath + "Update\\" + "Unzip";
                    
                    // For example, key K and newVer 1.1 give <root>Update\K.1.1.zip. Only a zip
                    // named for exactly this key and version is applied, and a missing file ends
                    // the method quietly.
                    string zipPath = workDir + "\\" + key + "." + newVer + ".zip";
                    FileInfo fileInfo = new FileInfo(zipPath);
                    if (File.Exists(zipPath))
                    {
                        // A zero-length file is treated as a broken download and is only deleted.
                        if (fileInfo.Length > 0)
                        {
                            // Any leftover extraction folder is removed first so that stale files
                            // from an earlier run are not copied into the root.
                            if (Directory.Exists(unzipDir))
                            {
                                MainContent.DeleteDirectory(unzipDir, null);
                            }
                            Directory.CreateDirectory(unzipDir);
                            // The encoding for the zip's entry names comes from the
                            // AppBinaryEncoding property, with UTF8 as the default.
                            // Encoding.GetEncoding throws for an unknown name, and the outer catch
                            // logs that.
                            Encoding enc = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF8").ToString());
                            bool bSuccess = MainContent.UnZip(zipPath, unzipDir, enc);
                            if (bSuccess)
                            {
                                try
                                {
                                    // These checks only log; the copy below runs either way.
                                    if (!Directory.Exists(unzipDir))
                                    {
                                        Func.SystemLogger(Define.LogStatus.INFO, this, "unzipDir not exist   " + unzipDir);
                                    }
                                    if (!Directory.Exists(rootDir))
                                    {
                                        Func.SystemLogger(Define.LogStatus.INFO, this, "rootDir not exist   " + rootDir);
                                    }

                                    DirectoryInfo fi = new DirectoryInfo(unzipDir);
                                    MainContent.CopyTo(fi, rootDir, true);

                                    // The zip and the extraction folder are removed only after the
                                    // copy returns. If any step in this block throws, the catch
                                    // below removes them instead and UpdateManagerCurrVer keeps
                                    // its old value.
                                    if (File.Exists(zipPath))
                                    {
                                        File.Delete(zipPath);
                                    }
                                    if (Directory.Exists(unzipDir))
                                    {
                                        MainContent.DeleteDirectory(unzipDir, null);
                                    }

                                    // The node list from the already loaded document is reused, so
                                    // the save below changes only the UpdateManagerCurrVer value.
                                    foreach (XmlNode xn in root)
                                    {
                                        XmlAttributeCollection xa = xn.Attributes;

                                        if(xa[0].Value == "UpdateManagerCurrVer") {
                                            xa[1].Value = newVer;
                                        }
                                    }
                                    doc.Save(filePath);

                                    // The AppVersion setting in each of the two config files,
                                    // where the file and setting exist, is set to newVer. A
                                    // failure in one file is logged and does not stop the other.
                                    string uiConfigFilePath = rootDir + "UpdateI4Framework.exe.config";
                                    if(File.Exists(uiConfigFilePath)) {
                                        try
                                        {
                                            var xdoc = XDocument.Load(uiConfigFilePath);
                                            var xe = xdoc.Descendants("setting").Where(element => (string)element.Attribute("name") == "AppVersion").FirstOrDefault();
                                            if (xe != null)
                                            {
                                                xe.Element("value").Value = newVer;
                                                xdoc.Save(uiConfigFilePath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                    uiConfigFilePath = rootDir + "UpdateI4Framework2.exe.config";
                                    if(File.Exists(uiConfigFilePath)) {
                                        try
                                        {
                                            var xdoc = XDocument.Load(uiConfigFilePath);
                                            var xe = xdoc.Descendants("setting").Where(element => (string)element.Attribute("name") == "AppVersion").FirstOrDefault();
                                            if (xe != null)
                                            {
                                                xe.Element("value").Value = newVer;
                                                xdoc.Save(uiConfigFilePath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Cleanup after a failure that follows extraction. update.xml
                                    // still holds the old current version.
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (File.Exists(zipPath))
                                    {
                                        File.Delete(zipPath);
                                    }
                                    if (Directory.Exists(unzipDir))
                                    {
                                        MainContent.DeleteDirectory(unzipDir, null);
                                    }
                                }
                            }
                            else
                            {
                                // Extraction reported failure, so the zip and any partial
                                // extraction are discarded.
                                if (File.Exists(zipPath))
                                {
                                    File.Delete(zipPath);
                                }
                                if (Directory.Exists(unzipDir))
                                {
                                    MainContent.DeleteDirectory(unzipDir, null);
                                }
                            }
                        }
                        else
                        {
                            File.Delete(zipPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }        
        
        /// <summary>
        /// Overwrites update.xml.bak with the current file. A failed copy is only logged, so
        /// reading continues without a fresh backup.
        /// </summary>
        private void BackUpdateXml(string filePath) {
            try
            {
                string distPath = filePath + ".bak";
                File.Copy(filePath, distPath, true);
                Func.SystemLogger(Define.LogStatus.INFO, this, "Backup " + filePath);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Copies update.xml.bak over update.xml when the backup exists; otherwise it only logs the
        /// failure.
        /// </summary>
        private void RestoreUpdateXml() {
            try
            {
                string distPath = Prop.AppRootPath + "update.xml";
                string srcPath = distPath + ".bak";
                if (File.Exists(srcPath))
                {
                    File.Copy(srcPath, distPath, true);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "Restore " + distPath);
                } else {
                	Func.SystemLogger(Define.LogStatus.INFO, this, "Restore " + distPath + " failed!! .bak not exist!!");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Opens a modal DownloadWindow captioned with the component name, server version and a
        /// localized status text, falling back to "TCore" for the name. Only this component's id
        /// and server version are passed to the window; the other three Check methods follow the
        /// same pattern for their own components.
        /// </summary>
        private void CheckTCoreUpdate() {
            string tcoreName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
            var downloader = new DownloadWindow(tcoreName, tcore_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
            downloader.tcore_id = tcore_id;
            downloader.tcore_server_ver = tcore_server_ver;
            downloader.ShowDialog();
            downloader.Activate();
        }        

        private void CheckAppManagerUpdate() {
            var downloader = new DownloadWindow(Func.GetResource("App.Name", "APP Manager").ToString(), appm_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
            downloader.appm_id = appm_id;
            downloader.appm_server_ver = appm_server_ver;
            downloader.ShowDialog();
            downloader.Activate();
        }
        
        private void CheckPermanentDataUpdate() {
            var downloader = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), PermanentDataServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
            // Unlike the TCore and app manager dialogs, this window sets ShowInTaskbar to true,
            // and so does the parameter-file window below.
            downloader.ShowInTaskbar = true;
            downloader.pdata_id = PermanentDataKey;
            downloader.pdata_server_ver = PermanentDataServerVer;
            downloader.ShowDialog();
            downloader.Activate();
        }

        private void CheckFilesUpdate() {
            var downloader = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), FilesServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
            downloader.ShowInTaskbar = true;
            downloader.files_id = FilesKey;
            downloader.files_server_ver = FilesServerVer;
            downloader.ShowDialog();
            downloader.Activate();
        }
        
    }
}
