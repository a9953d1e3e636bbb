// Stand-in for the host framework's services (I4Framework.Func), not the framework itself: the log file,
// the property stores, resources, the message bus, assembly loading and image helpers, written plainly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace I4Framework
{
    public static partial class Func
    {
        #region Log
        private static readonly object logLock = new object();

        /// <summary>Log path of this app: AppRootPath\Logs\&lt;AppID&gt;[.n].txt, the file 007_LogViewer reads.</summary>
        public static string LogFilePath
        {
            get { return Prop.AppRootPath + "Logs\\" + Prop.AppID + (Prop.AppSerialNumber > 1 ? "." + Prop.AppSerialNumber : "") + ".txt"; }
        }

        /// <summary>Appends one line "[time][Type][Component] message" to the app's log.</summary>
        public static void SystemLogger(Define.LogStatus status, object sender, params string[] message)
        {
            string component = sender == null ? "" : (sender as string ?? sender.GetType().Name);
            string text = string.Join(" ", message ?? new string[0]).Replace("\r\n", "{,}").Replace("\n", "{,}").Replace("\r", "{,}");
            string line = "[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "][" + LogType(status) + "][" + component.Replace("[", "").Replace("]", "") + "] " + text;
            try
            {
                lock (logLock)
                {
                    string path = LocalPath(LogFilePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                        writer.WriteLine(line);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>Maps a level name to the four types the log viewer filters on.</summary>
        public static string LogType(Define.LogStatus status)
        {
            string name = status.ToString().ToLowerInvariant();
            foreach (string s in new[] { "err", "fatal", "fail", "exception", "exeception", "critical", "錯誤" })
                if (name.Contains(s)) return "Exception";
            foreach (string s in new[] { "debug", "trace", "trc", "verbose", "detail", "lv" })
                if (name.Contains(s)) return "Debug";
            if (name.StartsWith("sys") || name == "framework" || name == "api")
                return "Framework";
            return "Info";
        }
        #endregion

        #region Property stores
        private static readonly Dictionary<string, Serializable.Property<string, string>> stores = new Dictionary<string, Serializable.Property<string, string>>();

        private static string GlobalPermanentFile { get { return Prop.AppGlobalRootPath + "GlobalPermanentData.xml"; } }
        private static string CommonPropertyFile { get { return Prop.AppRootPath + "Users\\AppCommonProperty.xml"; } }
        private static string CommonDefaultPropertyFile { get { return Prop.AppRootPath + "AppCommonDefaultProperty.xml"; } }
        private static string AppPropertyFile { get { return Prop.AppUsersPath + "AppProperty.xml"; } }
        private static string AppDefaultPropertyFile { get { return Prop.AppPath + "AppProperty.xml"; } }
        private static string AppPermanentFile { get { return Prop.AppUsersPath + "PermanentData.xml"; } }

        /// <summary>On a machine whose paths use '/', the backslashes the callers write are turned into it.</summary>
        public static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static readonly Dictionary<string, DateTime> storeTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// The file's store, taken again when the file changed on disk since it was read (the launcher and each app
        /// process share the files), so that a read sees and a write keeps what another process stored.
        /// </summary>
        private static Serializable.Property<string, string> Store(string file)
        {
            file = LocalPath(file);
            lock (stores)
            {
                Serializable.Property<string, string> store;
                DateTime time = File.GetLastWriteTimeUtc(file), read; // 1601-01-01 for a file that isn't there
                if (!stores.TryGetValue(file, out store))
                    stores[file] = store = new Serializable.Property<string, string>();
                else if (storeTimes.TryGetValue(file, out read) && read == time)
                    return store;
                lock (store)
                {
                    store.Clear();
                    if (File.Exists(file))
                        using (FileStream stream = Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                            Load(store, stream);
                }
                storeTimes[file] = time;
                return store;
            }
        }

        private static string Read(string file, string key, string defaultValue)
        {
            Serializable.Property<string, string> store = Store(file);
            lock (store)
            {
                string value;
                return store.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        private static void Write(string file, string key, string value)
        {
            Serializable.Property<string, string> store = Store(file);
            lock (store)
            {
                string path = LocalPath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    store.Clear();
                    Load(store, stream);
                    store[key] = value ?? "";
                    stream.SetLength(0);
                    using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
                        store.WriteXml(writer);
                }
            }
        }

        /// <summary>Adds the keys of a property file to its store; a file is empty only while another process is making it.</summary>
        private static void Load(Serializable.Property<string, string> store, Stream stream)
        {
            if (stream.Length > 0)
                using (XmlReader reader = XmlReader.Create(stream))
                    store.ReadXml(reader);
        }

        /// <summary>
        /// Opens a property file as a write (held alone, its contents taken again inside the hold) or a read (shared
        /// with reads) needs it; while another process holds it, waits a moment and tries again.
        /// </summary>
        private static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            for (int tries = 1; ; tries++)
                try { return new FileStream(path, mode, access, share); }
                catch (IOException e) when (e.GetType() == typeof(IOException) && tries < 500) { System.Threading.Thread.Sleep(10); }
        }

        /// <summary>Forgets the loaded stores, so that the next read takes the files again (after the paths change).</summary>
        public static void ReloadProperties()
        {
            lock (stores) stores.Clear();
        }

        public static string GetAppGlobalPermanentData(string key, string defaultValue = "", bool reload = false)
        {
            return Read(GlobalPermanentFile, key, defaultValue);
        }

        public static void SetAppGlobalPermanentData(string key, string value)
        {
            Write(GlobalPermanentFile, key, value);
        }

        public static object GetAppCommonDefaultProperty(string key, object defaultValue = null)
        {
            return Read(CommonDefaultPropertyFile, key, null) ?? defaultValue;
        }

        public static object GetAppCommonProperty(string key, object defaultValue = null)
        {
            return Read(CommonPropertyFile, key, null) ?? GetAppCommonDefaultProperty(key, defaultValue);
        }

        /// <summary>Stores a common property; with notify, receivers of the key's group hear AppCommonPropertyChanged.</summary>
        public static void SetAppCommonProperty(string key, string value, bool notify = false, object sender = null)
        {
            Write(CommonPropertyFile, key, value);
            if (notify)
                SendMessage(sender, Define.MessageType.AppCommonPropertyChanged, value, key);
        }

        public static object GetAppProperty(string key, object defaultValue = null)
        {
            return Read(AppPropertyFile, key, null) ?? Read(AppDefaultPropertyFile, key, null) ?? defaultValue;
        }

        public static void SetAppProperty(string key, string value, bool notify = false, object sender = null)
        {
            Write(AppPropertyFile, key, value);
            if (notify)
                SendMessage(sender, Define.MessageType.AppCommonPropertyChanged, value, key);
        }

        public static string GetAppPermanentData(string key, string defaultValue = "")
        {
            return Read(AppPermanentFile, key, defaultValue);
        }

        public static void SetAppPermanentData(string key, string value)
        {
            Write(AppPermanentFile, key, value);
        }
        #endregion

        #region Message bus
        private static readonly Dictionary<string, List<object>> receivers = new Dictionary<string, List<object>>();

        /// <summary>Registers obj to hear the group's messages through its OnFrameworkMessageEx; once per group.</summary>
        public static void RegisterMessage(object obj, string group, bool unique = true)
        {
            lock (receivers)
            {
                List<object> list;
                if (!receivers.TryGetValue(group ?? "", out list))
                    receivers[group ?? ""] = list = new List<object>();
                if (!list.Contains(obj))
                    list.Add(obj);
            }
        }

        public static void UnRegisterMessage(object obj, string group)
        {
            lock (receivers)
            {
                List<object> list;
                if (receivers.TryGetValue(group ?? "", out list))
                    list.Remove(obj);
            }
        }

        public static void SendMessage(object sender, Define.MessageType type, object data, object group = null)
        {
            Deliver(sender, type, data, group, null);
        }

        /// <summary>As SendMessage; a receiver that lives on a dispatcher gets it at the given DispatcherPriority.</summary>
        public static void SendMessage(object sender, Define.MessageType type, object data, object priority, object group)
        {
            Deliver(sender, type, data, group, priority);
        }

        private static void Deliver(object sender, Define.MessageType type, object data, object group, object priority)
        {
            object[] targets;
            lock (receivers)
            {
                List<object> list;
                if (!receivers.TryGetValue(group == null ? "" : group.ToString(), out list))
                    return;
                targets = list.ToArray();
            }
            object[] args = { sender, type, data, group };
            foreach (object target in targets)
            {
                MethodInfo method = target.GetType().GetMethod("OnFrameworkMessageEx", new[] { typeof(object), typeof(Define.MessageType), typeof(object), typeof(object) });
                if (method == null)
                    continue;
                if (IsDispatcherObject(target))
                    Wpf.Invoke(target, method, args, priority);
                else
                    method.Invoke(target, args);
            }
        }

        private static bool IsDispatcherObject(object target)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                if (t.FullName == "System.Windows.Threading.DispatcherObject")
                    return true;
            return false;
        }
        #endregion

        #region Resources, assemblies, images
        /// <summary>The strings of the loaded dictionaries, where WPF does not load (the tests).</summary>
        private static readonly Dictionary<string, object> plainResources = new Dictionary<string, object>();

        /// <summary>The application's resource of that key, else the default (where no WPF application runs, a loaded string, else the default).</summary>
        public static object GetResource(string key, object defaultValue = null)
        {
            if (Wpf.Available)
                return Wpf.FindResource(key) ?? defaultValue;
            lock (plainResources)
                return key != null && plainResources.ContainsKey(key) ? plainResources[key] : defaultValue;
        }

        /// <summary>Merges a XAML resource dictionary file into the application's resources; without WPF, reads its strings.</summary>
        public static void LoadResourceDictionary(string path)
        {
            if (Wpf.Available)
            {
                Wpf.LoadResourceDictionary(LocalPath(path));
                return;
            }
            XmlDocument dictionary = new XmlDocument();
            dictionary.Load(LocalPath(path));
            lock (plainResources)
                foreach (XmlElement item in dictionary.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "String"))
                    plainResources[item.GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml")] = item.InnerText;
        }

        /// <summary>Creates className from the assembly file dll (relative paths from AppRootPath).</summary>
        public static object LoadAssemblyClass(string dll, string className)
        {
            string path = LocalPath(Path.IsPathRooted(dll) ? dll : Prop.AppRootPath + dll);
            Assembly assembly = Assembly.LoadFrom(path);
            return assembly.CreateInstance(className);
        }

        public static System.Windows.Media.Imaging.BitmapImage GetImageFromFile(object sender, string path, System.Drawing.Imaging.ImageFormat format, bool cache = false)
        {
            return Wpf.LoadImage(LocalPath(path));
        }

        /// <summary>An image of the app's dictionary folder (AppDictionariesAPath\Images\name).</summary>
        public static System.Windows.Media.Imaging.BitmapImage GetBitmapImage(object sender, string name)
        {
            return Wpf.LoadImage(LocalPath(Prop.AppDictionariesAPath + "Images\\" + name));
        }

        public static System.Windows.Media.Imaging.BitmapImage ImageFromBuffer(byte[] buffer)
        {
            return Wpf.ImageFromBuffer(buffer);
        }

        /// <summary>Shows a message to the user, and posts it to the notification panel as SystemNotification {title, text}.</summary>
        public static void ShowMessage(string text, bool isError, bool topMost = false, bool wait = false, string param = "")
        {
            SendMessage(null, Define.MessageType.NotifyMessage, new List<string> { Prop.AppID, string.IsNullOrEmpty(text) ? param : text }, "SystemNotification");
            Wpf.ShowMessage(string.IsNullOrEmpty(text) ? param : text, isError);
        }

        /// <summary>The host shows no splash screen: there is nothing to close.</summary>
        public static void CloseSplashScreen() { }

        /// <summary>Writes a value under HKCU\Software\I4Framework.</summary>
        public static void WriteRegistry(string key, string value)
        {
            using (Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\I4Framework"))
                reg.SetValue(key, value);
        }
        #endregion
    }
}
