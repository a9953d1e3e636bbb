// Stand-in for the host framework's start-up values (I4Framework.Prop), not the framework itself:
// the host (stubs/Host) sets them at start; the paths end with a directory separator.
using System;
using System.IO;

namespace I4Framework
{
    public static class Prop
    {
        static Prop()
        {
            SetRoot(AppDomain.CurrentDomain.BaseDirectory, "");
        }

        /// <summary>Sets every path from the installation root and the running app's folder.</summary>
        public static void SetRoot(string root, string appPath)
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            AppRootPath = root.EndsWith(sep) ? root : root + sep;
            AppPath = string.IsNullOrEmpty(appPath) ? AppRootPath : (appPath.EndsWith(sep) ? appPath : appPath + sep);
            AppManagerPath = AppRootPath;
            AppGlobalRootPath = AppRootPath;
            AppUsersRootPath = AppRootPath + "Users" + sep + (AppID ?? "") + sep;
            AppUsersPath = AppUsersRootPath;
            AppDictionariesRPath = AppRootPath + "Dictionaries" + sep;
            AppDictionariesAPath = AppPath + "Dictionaries" + sep;
            AppCulturePath = AppDictionariesRPath + AppCulture + sep;
            AppConfituresPath = AppPath;
            CommonComPath = AppRootPath + "CommonCom" + sep;
        }

        /// <summary>The installation root: the launcher's folder.</summary>
        public static string AppRootPath;
        /// <summary>The running app's own folder (AppFiles\&lt;id&gt;\ for an app, the root for the launcher).</summary>
        public static string AppPath;
        public static string AppManagerPath;
        public static string AppGlobalRootPath;
        /// <summary>The running app's own folder under the users' folder (Users\&lt;AppID&gt;\); its parent holds the other apps' folders.</summary>
        public static string AppUsersRootPath;
        public static string AppUsersPath;
        public static string AppDictionariesAPath;
        public static string AppDictionariesRPath;
        public static string AppCulturePath;
        public static string AppConfituresPath;
        public static string CommonComPath;
        public static string FinalExeName = "";

        public static string AppID = "APPManager";
        public static int AppSerialNumber = 1;
        public static string AppServiceKey = "";
        public static string AppCulture = "en-US";
        public static string[] CommandLineArguments = new string[0];
        public static string LocalNetworkStatus = "0";
        public static bool IsShowMainWindow = true;
        public static bool IsLocalizationToolMode = false;

        /// <summary>The host's main window (a System.Windows.Window).</summary>
        public static System.Windows.Window MainWindow;
        /// <summary>The page the host shows for the running app.</summary>
        public static System.Windows.FrameworkElement MainPage;
    }
}
