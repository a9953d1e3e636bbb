// Stand-in for the host program (the framework's exe), not the host itself: it sets Prop from its folder,
// its .config and its command line, applies a system update the launcher downloaded, loads the resource
// dictionaries, creates the main window, and shows either the launcher (raising its three start stages) or,
// when the launcher started it as an app, that app's component, obeying the launcher's topics to its apps.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using I4Framework;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.GetFullPath(Path.Combine(exeDir, ConfigurationManager.AppSettings["Root"] ?? "."));
            string[] component = (ConfigurationManager.AppSettings["Component"] ?? "").Split(',');
            Prop.AppID = ConfigurationManager.AppSettings["AppID"] ?? "APPManager";
            Prop.CommandLineArguments = args;
            Prop.FinalExeName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            Prop.SetRoot(root, exeDir);

            // Started by the launcher (MainContent.ExecuteApp), always with at least four arguments:
            // "<system> <appId>,<serviceKey>,<culture>,<login_id>,<isAPP>,<profile>[,<pwd_md5>] <uid> <layout|_> [param]"
            if (args.Length >= 4 && args[1].Contains(","))
            {
                string[] app = args[1].Split(',');
                Prop.AppID = app[0];
                Prop.AppServiceKey = app.Length > 1 ? app[1] : "";
                if (app.Length > 2 && app[2] != "")
                    Prop.AppCulture = app[2];
            }
            else
            {
                ApplySystemUpdate(Prop.AppRootPath);
                string culture = Func.GetAppGlobalPermanentData("AppCulture", "");
                // The language chosen in the launcher's language tab (003_LangChanger) or its settings' language row,
                // stored as its app property P05 ("" for zh-CHS), is the culture of this start, stored as AppCulture.
                object chosen = Func.GetAppProperty("P05");
                if (chosen != null)
                    culture = chosen.ToString() == "" ? "zh-CHS" : chosen.ToString();
                if (culture != "")
                    Prop.AppCulture = culture;
                if (Func.GetAppGlobalPermanentData("AppCulture", "") != Prop.AppCulture)
                    Func.SetAppGlobalPermanentData("AppCulture", Prop.AppCulture);
            }
            Prop.SetRoot(root, exeDir);
            Func.ReloadProperties();
            // The running app's own users' folder (Users\<AppID>\), where its parts keep their files.
            Directory.CreateDirectory(Func.LocalPath(Prop.AppUsersRootPath));

            Application application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            LoadDictionaries(Prop.AppDictionariesRPath);
            LoadDictionaries(Prop.AppCulturePath);
            if (Prop.AppDictionariesAPath != Prop.AppDictionariesRPath)
                LoadDictionaries(Prop.AppDictionariesAPath);

            MainWindow window = new MainWindow();
            Prop.MainWindow = window;
            application.MainWindow = window;
            window.LoadParts();

            Type type = Assembly.LoadFrom(Path.Combine(exeDir, component[0])).GetType(component[1].Trim(), true);
            MethodInfo initialize = type.GetMethod("I4EventInitialize", BindingFlags.Public | BindingFlags.Static);
            if (initialize != null)
                StartLauncher(application, window, type, initialize);
            else
                StartApp(application, window, type);
            return application.Run();
        }

        /// <summary>
        /// The framework's update step at start. The launcher's DoSystemUpdate sets NeedUpdate 1 in update.xml and starts
        /// the host again once it has downloaded Update\&lt;id&gt;.&lt;NewVer&gt;.zip for a system part (update manager, core,
        /// launcher, its PermanentData and Files, ids as the launcher's update check names them): each such zip is
        /// unpacked over the program root and the part's CurrVer becomes its NewVer, so the next check finds that
        /// version installed (and deletes the zip); then NeedUpdate is 0. A part whose zip does not unpack keeps its
        /// CurrVer. An encrypted update.xml can't be read here (its key is hidden) and is left as it is.
        /// </summary>
        private static void ApplySystemUpdate(string root)
        {
            string file = Func.LocalPath(Path.Combine(root, "update.xml"));
            if (!File.Exists(file) || !(File.ReadLines(file).FirstOrDefault() ?? "").ToLower().Contains("<root>"))
                return;
            Serializable.Property<string, string> update = new Serializable.Property<string, string>();
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file))
                update.ReadXml(reader);
            string value;
            if (!update.TryGetValue("NeedUpdate", out value) || value != "1")
                return;
            string appm = update.TryGetValue("AppManagerKey", out value) ? value : "";
            string[][] parts = {
                new[] { "UpdateManager", update.TryGetValue("UpdateManagerKey", out value) ? value : "" },
                new[] { "TCore", update.TryGetValue("TCoreKey", out value) ? value : "" },
                new[] { "AppManager", appm },
                new[] { "PermanentData", appm + ".PermanentData" },
                new[] { "Files", appm + ".Files" } };
            foreach (string[] part in parts)
            {
                string newVer = update.TryGetValue(part[0] + "NewVer", out value) ? value : "";
                string zip = Func.LocalPath(Path.Combine(root, "Update\\" + part[1] + "." + newVer + ".zip"));
                if (newVer == "" || (update.TryGetValue(part[0] + "CurrVer", out value) && value == newVer) || !File.Exists(zip))
                    continue;
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(zip))
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                            if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                            {
                                Directory.CreateDirectory(path);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                    update[part[0] + "CurrVer"] = newVer;
                    Func.SystemLogger(Define.LogStatus.INFO, "Host", "[ApplySystemUpdate] " + part[1] + " " + newVer);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, "Host", "[ApplySystemUpdate] " + zip + " " + ex.Message);
                }
            }
            update["NeedUpdate"] = "0";
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(file, new System.Xml.XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                update.WriteXml(writer);
        }

        private static void LoadDictionaries(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder, "*.xaml"))
                Func.LoadResourceDictionary(file);
        }

        private static void StartLauncher(Application application, MainWindow window, Type type, MethodInfo initialize)
        {
            object content = Activator.CreateInstance(type);
            Prop.MainPage = content as FrameworkElement;
            window.LauncherMode = true;
            initialize.Invoke(null, new object[] { new I4EventArgs(Define.Status.ComponentsReady) });
            window.main_frame.Content = content;
            // The launcher says at MainWindowReady whether the window is shown now (it shows it itself after log-in).
            initialize.Invoke(null, new object[] { new I4EventArgs(Define.Status.MainWindowReady) });
            bool activated = false;
            window.Activated += (s, e) =>
            {
                if (activated)
                    return;
                activated = true;
                initialize.Invoke(null, new object[] { new I4EventArgs(Define.Status.MainWindowActived) });
            };
            if (Prop.IsShowMainWindow)
                window.Show();
        }

        private static void StartApp(Application application, MainWindow window, Type type)
        {
            object content = Activator.CreateInstance(type);
            Prop.MainPage = content as FrameworkElement;
            window.Title = Prop.AppID;
            window.main_frame.Content = content;
            window.Show();
            HearLauncher(window);
        }

        /// <summary>
        /// The launcher's topics to the framework of each app process, heard through a member client of the core:
        /// App_CloseApp (all apps) and App_CloseApp_&lt;AppID&gt; close the main window, so the app's own closing code
        /// runs before the launcher's kill; AppManager_Command 5 (its menu's lock) locks the process with 006's lock.
        /// </summary>
        private static void HearLauncher(MainWindow window)
        {
            TCMemberLoginAPILib.MemberLoginAPI member = new TCMemberLoginAPILib.MemberLoginAPI();
            member.OnSetTopic += (string topic, int lParam, string param, ref object value) =>
            {
                if (topic == "App_CloseApp" || topic == "App_CloseApp_" + Prop.AppID)
                    window.Dispatcher.BeginInvoke(new Action(window.Close));
                else if (topic == "AppManager_Command" && lParam == 5)
                    window.Dispatcher.BeginInvoke(new Action(window.Lock));
            };
            member.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), Prop.CommandLineArguments.FirstOrDefault());
        }
    }
}
