/*
 * Static state and helpers shared by the app manager. LoginData notifies bindings from every
 * setter, and static fields hold login and session values. update.xml is read and written under
 * one ReaderWriterLock; an encrypted file is decrypted into, or encrypted from, a temporary
 * "_decrypt.xml" beside it, and a file counts as plain by its first line. A small INI reader
 * reparses the whole file on each call and WriteString rewrites it in full. Other helpers store
 * product names as JSON, compute the update-check interval, build the update tooltip and split
 * spread symbols.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using static I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// 應用程式管理員的共用資料與工具：版本類型、登入資料、update.xml、INI 檔、商品代碼。
    /// </summary>
    public static class Common
    {
        public enum VersionType { TW, MCTrader, EvviViaOEM, JALRELOR, ObvaRo, AlgoStars, AlgoStarsOEM, AlgoStars404, AlgoSTEP, Other }

        /// <summary>
        /// Starts as Other until set elsewhere.
        /// </summary>
        public static VersionType version_type = VersionType.Other;

        /// <summary>登入畫面繫結的資料</summary>
        public class LoginData : INotifyPropertyChanged
        {
            private bool loginEnable = true;
            private bool registerEnable = true;
            private string errMsg = "";
            private string id = "";
            private string mobileSection = "";

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Each setter raises PropertyChanged even when the new value equals the old one.
            /// </summary>
            public bool LoginEnable { get { return loginEnable; } set { loginEnable = value; Changed("LoginEnable"); } }
            public bool RegisterEnable { get { return registerEnable; } set { registerEnable = value; Changed("RegisterEnable"); } }
            public string ErrMsg { get { return errMsg; } set { errMsg = value; Changed("ErrMsg"); } }
            public string Id { get { return id; } set { id = value; Changed("Id"); } }
            public string MobileSection { get { return mobileSection; } set { mobileSection = value; Changed("MobileSection"); } }

            private void Changed(string name)
            {
                // Copying the delegate to a local before the null check keeps a handler removed
                // between the check and the call from causing a NullReferenceException.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The single instance the login screen binds to; the id property below reads through it.
        /// </summary>
        public static LoginData loginData = new LoginData();
        /// <summary>登入的會員帳號</summary>
        public static string id { get { return loginData.Id; } }
        /// <summary>登入密碼逐字經 memberAPI.IceEncode 編碼，以 "|" 連接 (記住密碼時存為 MemberPwd2 "ice:...")</summary>
        public static string pwd_ice = "";
        /// <summary>MultiCharts PRO 帳號登入 (2) 時密碼不存、改密碼走網頁；此版本無此登入方式</summary>
        public static int LoginMCPRO = 0;
        public static string tac_server_name = "";
        /// <summary>手機登入的區碼：顯示名稱 → 區碼</summary>
        public static Dictionary<string, string> list_mobile_section = new Dictionary<string, string>();
        public static string oem_enable_auto_login = "";
        /// <summary>說明頁下載遠端協助後，由 MCgo 設定視窗要求再開啟 MCgo</summary>
        public static bool install_teamviewer_enable_mcgo = false;
        /// <summary>風控商品代碼 → 自訂名稱 (RiskSetting 的 "Name")</summary>
        public static Dictionary<string, string> dict_product_name = new Dictionary<string, string>();
        /// <summary>登入方式 (Define.LoginType.UserPwdLogin 為帳號密碼)</summary>
        public static int loginType = Define.LoginType.UserPwdLogin;
        /// <summary>登入密碼的 Base64(MD5)</summary>
        public static string pwd_md5 = "";
        /// <summary>交給核心的通行碼：隱藏於缺漏的程式碼中，此處無值</summary>
        public static string pass_code = "";
        public static bool isCTP = false;
        public static string TradeBrokerID = "";
        /// <summary>update.xml 的 AES 金鑰：隱藏於缺漏的程式碼中，此處無值，因此加密的 update.xml 無法讀寫 (明文的 update.xml 照常)</summary>
        public static string cryptoKey = "";
        public static DialogWindow loadingDialog;
        /// <summary>
        /// Readers of update.xml may overlap, while a writer excludes all readers and other
        /// writers.
        /// </summary>
        public static ReaderWriterLock _readerWriterLock_updateXml = new ReaderWriterLock();

        /// <summary>
        /// 服務金鑰的 RSA 解密：私鑰隱藏於缺漏的程式碼中，此處無法解密，一律傳回空字串
        /// (呼叫端即改用原字串比對)。
        /// </summary>
        public static string RSADecrypt(string data)
        {
            return "";
        }

        public static void AesEncryptFile(string sourceFile, string encryptFile, string key)
        {
            new EncryptLib.Encrypt().AesEncryptFile(sourceFile, encryptFile, key);
        }

        public static void AesDecryptFile(string encryptFile, string decryptFile, string key)
        {
            new EncryptLib.Encrypt().AesDecryptFile(encryptFile, decryptFile, key);
        }

        /// <summary>
        /// 交易帳號密碼欄位存的字元還原成輸入的字元：ConnectSettingWindow 存入的即是輸入的字元，
        /// 原樣傳回 (再由 memberAPI.IceEncode 編碼後送出)。
        /// </summary>
        public static char DecryptChar(char ch)
        {
            return ch;
        }

        /// <summary>MD5 的十六進位字串 (大寫)</summary>
        public static string CreateMD5Hash(string input)
        {
            // A null input is hashed as the empty string.
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
            // "X2" writes each of the 16 bytes as two uppercase hex digits, giving 32 characters.
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }

        /// <summary>變更會員密碼：開啟 ChangePwdUrl 網頁</summary>
        public static void ChangePwd()
        {
            // The page address comes from the global permanent data "ChangePwdUrl", which defaults
            // to empty.
            MainContent.self.ShowWebPage(System.Windows.Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false), true, false);
        }

        /// <summary>讀出記下的風控商品名稱 (PermanentData ProductKeyName，JSON 物件)</summary>
        public static void ReadProductKeyName()
        {
            try
            {
                // Text that is not a JSON object gives no JObject and loads nothing; names found
                // are merged into the existing dictionary, which is not cleared first.
                Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.JsonConvert.DeserializeObject(Func.GetAppPermanentData("ProductKeyName", "")) as Newtonsoft.Json.Linq.JObject;
                if (jo != null)
                    foreach (Newtonsoft.Json.Linq.JProperty p in jo.Properties())
                        dict_product_name[p.Name] = p.Value.ToString();
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Only JsonException is caught and logged; other exceptions reach the caller.
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[ReadProductKeyName] " + ex.Message);
            }
        }

        /// <summary>記下一個商品名稱 (key 非空時) 並存下全部</summary>
        public static void SaveProductName(string key, string name)
        {
            // An empty key stores nothing new and only re-saves the current dictionary.
            if (key != "")
                dict_product_name[key] = name;
            Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
            // The whole dictionary is written compactly on every call, from a ToList snapshot.
            foreach (KeyValuePair<string, string> p in dict_product_name.ToList())
                jo[p.Key] = p.Value;
            Func.SetAppPermanentData("ProductKeyName", jo.ToString(Newtonsoft.Json.Formatting.None));
        }

        #region trading-core items
        /// <summary>
        /// Each getter returns a new, empty item instance.
        /// </summary>
        public static TCTradeAccountAPILib.InvestorItem Get_TCTradeAccountAPILib_InvestorItem() { return new TCTradeAccountAPILib.InvestorItem(); }
        public static TCTradeAccountAPILib.GroupAccountItem Get_TCTradeAccountAPILib_GroupAccountItem() { return new TCTradeAccountAPILib.GroupAccountItem(); }
        public static TCTradeAccountAPILib.AccountItem Get_TCTradeAccountAPILib_AccountItem() { return new TCTradeAccountAPILib.AccountItem(); }
        public static TCTradeAccountAPILib.TradeAlertItem Get_TCTradeAccountAPILib_TradeAlertItem() { return new TCTradeAccountAPILib.TradeAlertItem(); }
        public static TCTradeAccountAPILib.BrokerItem Get_TCTradeAccountAPILib_BrokerItem() { return new TCTradeAccountAPILib.BrokerItem(); }
        public static TCTradeAdvAPILib.OrderSecurityItem Get_TCTradeAdvAPILib_OrderSecurityItem() { return new TCTradeAdvAPILib.OrderSecurityItem(); }
        public static TCTradeAdvAPILib.MCGORTMonitorSettingItem Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem() { return new TCTradeAdvAPILib.MCGORTMonitorSettingItem(); }
        public static TCQuoteAccountAPILib.QuoteItem Get_TCQuoteAccountAPILib_QuoteItem() { return new TCQuoteAccountAPILib.QuoteItem(); }
        public static TCQuoteAdvAPILib.GreeksParameters Get_TCQuoteAdvAPILib_GreeksParameters() { return new TCQuoteAdvAPILib.GreeksParameters(); }
        #endregion

        #region update.xml
        /// <summary>
        /// Recomputed on each access from Prop.AppRootPath.
        /// </summary>
        private static string UpdateXmlPath { get { return Func.LocalPath(Prop.AppRootPath + "update.xml"); } }

        /// <summary>update.xml 第一行是 &lt;root&gt; 時為明文，否則為加密檔</summary>
        private static bool IsPlainUpdateXml(string path)
        {
            // Only the first line is read. Example: "<root>" or " <ROOT>" counts as plain, while
            // an XML declaration or an empty file counts as encrypted.
            string first = File.ReadLines(path).FirstOrDefault();
            return first != null && first.Trim().ToLower().Contains("<root>");
        }

        /// <summary>讀出 update.xml 的所有 property (檔案不存在或無法解密時為空)</summary>
        public static Property<string, string> ReadUpdateXml()
        {
            Property<string, string> property = new Property<string, string>();
            string path = UpdateXmlPath;
            // Dropping the last four characters, ".xml", turns "update.xml" into
            // "update_decrypt.xml" in the same folder.
            string tmp = path.Substring(0, path.Length - 4) + "_decrypt.xml";
            // A timeout of -1 waits for the lock with no limit.
            _readerWriterLock_updateXml.AcquireReaderLock(-1);
            try
            {
                // A missing file returns an empty property; the finally block still releases the
                // lock.
                if (!File.Exists(path))
                    return property;
                if (!IsPlainUpdateXml(path))
                {
                    AesDecryptFile(path, tmp, cryptoKey);
                    path = tmp;
                }
                // The existence check is repeated because the decryption step may not have
                // produced the temporary file.
                if (File.Exists(path))
                    using (XmlReader reader = XmlReader.Create(path))
                        property.ReadXml(reader);
            }
            catch (Exception ex)
            {
                // Any failure is logged, and whatever was read so far (possibly nothing) is
                // returned.
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[ReadUpdateXml] " + ex.Message);
            }
            finally
            {
                // The decrypted copy is deleted on every path, including the early return, so no
                // plain copy is left behind; this also removes one left by a failed write.
                if (File.Exists(tmp))
                    File.Delete(tmp);
                _readerWriterLock_updateXml.ReleaseReaderLock();
            }
            return property;
        }

        /// <summary>寫回 update.xml：原為明文 (或尚無檔案) 則寫明文，否則加密</summary>
        public static void WriteUpdateXml(Property<string, string> property)
        {
            string path = UpdateXmlPath;
            string tmp = path.Substring(0, path.Length - 4) + "_decrypt.xml";
            _readerWriterLock_updateXml.AcquireWriterLock(-1);
            try
            {
                // Whether to encrypt follows the existing file; when no file exists yet it is
                // written plain.
                bool plain = !File.Exists(path) || IsPlainUpdateXml(path);
                // Omitting the declaration matters because IsPlainUpdateXml checks only the first
                // line for "<root>", and a declaration there would make the plain file count as
                // encrypted.
                using (XmlWriter writer = XmlWriter.Create(plain ? path : tmp, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                    property.WriteXml(writer);
                if (!plain)
                {
                    // The plain temporary file is encrypted onto update.xml and then deleted.
                    AesEncryptFile(tmp, path, cryptoKey);
                    File.Delete(tmp);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[WriteUpdateXml] " + ex.Message);
            }
            finally
            {
                _readerWriterLock_updateXml.ReleaseWriterLock();
            }
        }
        #endregion

        #region update timer and button
        /// <summary>系統更新檢查間隔 (毫秒)：CheckUpdateInterval 分鐘 (預設 30)，商店連線失敗後 1 分鐘再試</summary>
        public static int GetSystemUpdateTimerTime()
        {
            // After any store connection error the check runs again in one minute.
            if (MainContent.appstore_connect_error_count > 0)
                return 60000;
            int minutes;
            // Example: "15" gives 900000 ms; "abc", "0" or "-5" fall back to 30 minutes, which is
            // 1800000 ms.
            if (!int.TryParse(Func.GetAppGlobalPermanentData("CheckUpdateInterval", "30"), out minutes) || minutes <= 0)
                minutes = 30;
            return minutes * 60000;
        }

        /// <summary>更新按鈕的提示：待更新的系統元件與說明</summary>
        public static void ShowUpdateButtonToolTip()
        {
            if (MainContent.self == null)
                return;
            // Each system update title is followed by its info, if any, with a blank line between
            // entries.
            string tip = string.Join(Environment.NewLine + Environment.NewLine, MainContent.dict_system_update_title.Keys
                .Select(k => MainContent.dict_system_update_title[k] + (MainContent.dict_system_update_info.ContainsKey(k) ? MainContent.dict_system_update_info[k] : "")));
            // With no titles, the tooltip lists the hash_update_system2 entries as "key value",
            // one per line.
            if (tip == "")
                tip = string.Join(Environment.NewLine, MainContent.hash_update_system2.Keys.Cast<object>().Select(k => k + " " + MainContent.hash_update_system2[k]));
            MainContent.self.btn3.ToolTip = tip;
            MainContent.self.menu_systemUpdate.ToolTip = tip;
        }
        #endregion

        #region INI
        private static List<KeyValuePair<string, List<string>>> ReadIni(string path)
        {
            // Sections are kept in file order, and a name that appears twice gives two entries.
            List<KeyValuePair<string, List<string>>> sections = new List<KeyValuePair<string, List<string>>>();
            if (!File.Exists(path))
                return sections;
            List<string> current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Lines are trimmed first; lines before the first header, blank lines and ';'
                // comments are dropped, so WriteString also loses them when it rewrites the file.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new List<string>();
                    sections.Add(new KeyValuePair<string, List<string>>(line.Substring(1, line.Length - 2), current));
                }
                else if (current != null && line != "" && !line.StartsWith(";"))
                {
                    current.Add(line);
                }
            }
            return sections;
        }

        /// <summary>INI 檔的所有區段名稱</summary>
        public static string[] ReadSections(string path)
        {
            return ReadIni(path).Select(s => s.Key).ToArray();
        }

        /// <summary>區段內的 "key=value" 各行</summary>
        public static string[] ReadKeyValuePairs(string section, string path)
        {
            // Section names match case-insensitively, and the lines of every section with that
            // name are joined.
            return ReadIni(path).Where(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase)).SelectMany(s => s.Value).ToArray();
        }

        /// <summary>區段內 key 的值 (沒有時為空字串)</summary>
        public static string ReadValue(string section, string key, string path)
        {
            foreach (string pair in ReadKeyValuePairs(section, path))
            {
                // Lines with no '=' or with '=' as their first character are skipped; the first
                // matching key wins. Example: "Port = 80" with key "port" returns "80".
                int at = pair.IndexOf('=');
                if (at > 0 && string.Equals(pair.Substring(0, at).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(at + 1).Trim();
            }
            return "";
        }

        /// <summary>寫入 key=value；key 為 null 時刪除整個區段，value 為 null 時刪除該 key</summary>
        public static void WriteString(string section, string key, string value, string path, string encoding = "")
        {
            // The whole file is read into memory, changed there and written back.
            List<KeyValuePair<string, List<string>>> sections = ReadIni(path);
            // When no section matches, found is the default pair whose Value is null, which the
            // check below relies on.
            KeyValuePair<string, List<string>> found = sections.FirstOrDefault(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase));
            if (key == null)
            {
                // A null key removes every section with that name; this is not an error when there
                // is none.
                sections.RemoveAll(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                if (found.Value == null)
                {
                    found = new KeyValuePair<string, List<string>>(section, new List<string>());
                    sections.Add(found);
                }
                // Only the first section with the name is edited, and in it only the first line
                // whose key matches.
                int index = found.Value.FindIndex(p => p.IndexOf('=') > 0 && string.Equals(p.Substring(0, p.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase));
                // A null value removes the key but keeps the section, and creates it if it was
                // missing; a replaced line is written as key=value, losing its original spacing.
                if (value == null)
                {
                    if (index >= 0)
                        found.Value.RemoveAt(index);
                }
                else if (index >= 0)
                    found.Value[index] = key + "=" + value;
                else
                    found.Value.Add(key + "=" + value);
            }
            // Every section is written back, with Encoding.Default unless an encoding name is
            // given.
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, List<string>> s in sections)
            {
                sb.AppendLine("[" + s.Key + "]");
                foreach (string line in s.Value)
                    sb.AppendLine(line);
            }
            // No byte-order mark: the apps read these files with GetPrivateProfileString, which misses a first section behind one.
            File.WriteAllBytes(path, (encoding == "" ? Encoding.Default : Encoding.GetEncoding(encoding)).GetBytes(sb.ToString()));
        }
        #endregion

        /// <summary>
        /// 價差商品的兩隻腳：'^' 之後的欄位取代 '^' 之前商品代碼的最後幾個欄位。
        /// 例如 TC.F.TWF.FITX.202612^202701 為 TC.F.TWF.FITX.202612 與 TC.F.TWF.FITX.202701；不是價差時 SymbolB 為空。
        /// </summary>
        public static void GetSymbolAB(string symbol, ref string SymbolA, ref string SymbolB)
        {
            // A null symbol is treated as empty; without '^' the whole symbol is SymbolA and
            // SymbolB is empty.
            int at = (symbol ?? "").IndexOf('^');
            if (at < 0)
            {
                SymbolA = symbol ?? "";
                SymbolB = "";
                return;
            }
            SymbolA = symbol.Substring(0, at);
            string[] left = SymbolA.Split('.');
            string[] right = symbol.Substring(at + 1).Split('.');
            // Example: "A.B.C^D.E" gives SymbolA "A.B.C" and SymbolB "A.D.E", because two fields
            // on the right replace the last two on the left; if the right side has more fields
            // than the left, SymbolB is the right side alone.
            SymbolB = string.Join(".", left.Take(Math.Max(0, left.Length - right.Length)).Concat(right));
        }
    }
}
