// Stand-in for the host program (the framework's exe), not the host itself: it sets Prop from its folder,
// its .config and its command line, loads the resource dictionaries, creates the main window, and shows
// either the launcher (raising its three start stages) or, when the launcher started it as an app, that
// app's component.
using System;
using System.Configuration;
using System.IO;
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

            // Started by the launcher (MainContent.ExecuteApp):
            // "<system> <appId>,<serviceKey>,<culture>,<login_id>,<isAPP>,<profile>[,<pwd_md5>] <uid> <layout|_> [param]"
            if (args.Length >= 2 && args[1].Contains(","))
            {
                string[] app = args[1].Split(',');
                Prop.AppID = app[0];
                Prop.AppServiceKey = app.Length > 1 ? app[1] : "";
                if (app.Length > 2 && app[2] != "")
                    Prop.AppCulture = app[2];
            }
            else
            {
                string culture = Func.GetAppGlobalPermanentData("AppCulture", "");
                if (culture != "")
                    Prop.AppCulture = culture;
                else
                    Func.SetAppGlobalPermanentData("AppCulture", Prop.AppCulture);
            }
            Prop.SetRoot(root, exeDir);
            Func.ReloadProperties();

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
            initialize.Invoke(null, new object[] { new I4EventArgs(Define.Status.ComponentsReady) });
            window.main_frame.Content = content;
            window.Loaded += (s, e) => initialize.Invoke(null, new object[] { new I4EventArgs(Define.Status.MainWindowReady) });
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
        }
    }
}
