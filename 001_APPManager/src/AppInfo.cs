/*
 * Reads the XML description file of an app or component into a key-to-value property map. It
 * returns null when the file is absent or cannot be read, and the store and installed-list items
 * treat that null as "not installed".
 */
using I4Framework;
using System;
using System.IO;
using System.Xml;

namespace APPManager
{
    /// <summary>應用程式 (AppFiles\id\AppInfo.xml) 與元件 (info.xml、SettingInfo.xml) 的描述檔</summary>
    public static class AppInfo
    {
        /// <summary>
        /// 讀出描述檔的 property (key → value)；檔案不存在或無法讀取時為 null。
        /// logError 為 true 時讀取失敗記入 log。
        /// </summary>
        public static Serializable.Property<string, string> GetAppInfoMap(string path, object sender, bool logError = false)
        {
            try
            {
                // The path is resolved once, and both the existence check and the reader use the
                // resolved path.
                string file = Func.LocalPath(path);
                // A missing file returns null quietly; only a failed read can reach the logger.
                if (!File.Exists(file))
                    return null;
                Serializable.Property<string, string> property = new Serializable.Property<string, string>();
                using (XmlReader reader = XmlReader.Create(file))
                    property.ReadXml(reader);
                return property;
            }
            catch (Exception ex)
            {
                // Read errors are swallowed and logged only when logError is true; the calls in
                // this document leave it false, so their failures are silent.
                if (logError)
                    Func.SystemLogger(Define.LogStatus.ERROR, sender, "[GetAppInfoMap] " + path + " " + ex.Message);
                return null;
            }
        }
    }
}
