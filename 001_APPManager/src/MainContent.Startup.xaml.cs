/*
 * Handles start-up for the main control. A static handler reacts to three framework stages in
 * turn. Components-ready reads settings, runs a one-time update check, parses an external-login
 * argument and registers helper components. Main-window-ready wires resizing, position saving and
 * theming. Main-window-activated may hide the window to the tray. Window width and position are
 * stored in permanent app data when a drag ends or the window moves, and read back when
 * MainWindowPostfix is "4". Several helpers find the TCore executable from a registry value keyed
 * by TCSystemName and run batch files beside it, waiting for each one. ReStartAppManager kills the
 * related processes, relaunches with layout or login arguments, then kills the current process.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Shell;
namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        #region I4 Framework
        /// <summary>
        /// Each case handles one start-up stage and ignores any other Status value. The
        /// MainWindowReady branch reads MainWindowPostfix and AppExtendedResources, which the
        /// ComponentsReady branch fills in. It therefore relies on that branch having run first.
        /// </summary>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            // One outer try covers every branch. An exception is logged with its stack trace and
            // swallowed, so the rest of that stage's steps are skipped without any further signal.
            try
            {
                Define.Status status = i4e.Status;
                switch (status)
                {
                    case Define.Status.ComponentsReady:
                        {
                            Trace.WriteLine("[I4EventInitialize] ComponentsReady");
                            Func.SystemLogger(Define.LogStatus.Info, null, "[I4EventInitialize] ComponentsReady");

                            // TCSystemName builds the registry key path used by the component
                            // helpers below. Those helpers may append "_SIM" to it for simulation
                            // sessions.
                            TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                            MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                            AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                            //啟動視窗
                            if (Func.GetAppGlobalPermanentData("ShowStartupScreen", "1", false).ToString() == "1")
                            {
                                if (!extern_login)
                                {
                                    try
                                    {
                                        // A failure to show or activate the start-up window is
                                        // logged and does not stop initialization.
                                        MainContent.startWin.Show();
                                        MainContent.startWin.Activate();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            }
                            // UpdateReview sets the review flag as follows. "1" sets
                            // isReviewVersion only when OnlyRelease is "0". "2" sets it
                            // unconditionally. "0" resets OnlyRelease to "1". Any other value
                            // leaves isReviewVersion untouched. For example, UpdateReview "1" with
                            // OnlyRelease "1" stays on the release channel.
                            UpdateBeta = Func.GetAppGlobalPermanentData("UpdateReview", "0", false).ToString();
                            if (UpdateBeta == "1")
                            {
                                if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                                {
                                    isReviewVersion = true;
                                }
                            }
                            else if (UpdateBeta == "2")
                            {
                                isReviewVersion = true;
                            }
                            else if (UpdateBeta == "0")
                            {
                                try
                                {
                                    // A failure to store OnlyRelease is ignored, so start-up
                                    // continues with whatever value was already saved.
                                    Func.SetAppCommonProperty("OnlyRelease", "1", false, null);
                                }
                                catch (Exception)
                                { }
                            }
                            // Both settings are read again here rather than reusing UpdateBeta.
                            // The log therefore shows what is stored after the possible
                            // OnlyRelease reset above.
                            Func.SystemLogger(Define.LogStatus.Info, null, "8 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false).ToString() + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
                            // alreadyCheckUpdate makes the network and update work run at most
                            // once per process, even if ComponentsReady is raised again. It is set
                            // before the calls, so an exception part way through means no retry on
                            // a later event.
                            if (alreadyCheckUpdate == false)
                            {
                                alreadyCheckUpdate = true;
                                // The region, the .NET version and the properties are loaded
                                // before the web helper and proxy are set up. The update check
                                // below then runs with those values in place.
                                GetRegion();
                                GetNETVersionFromRegistry();
                                LoadProperties();
                                WebRequestHelper.InitWebRequestHelper();
                                try
                                {
                                    // A proxy setup failure is ignored so the update check still
                                    // goes ahead, just without the proxy.
                                    SetProxy();
                                }
                                catch (Exception)
                                { }
                                // Creates the shared update checker on first use. The
                                // MainWindowReady thread tests this same self reference to decide
                                // whether to wait for an update result.
                                if (Download.CheckSystemUpdateSync.self == null)
                                {
                                    Download.CheckSystemUpdateSync.self = new Download.CheckSystemUpdateSync();
                                }
                                Download.CheckSystemUpdateSync.self.CheckAvailableUpdate();
                                PreLoadAppsIdFromServer();
                            }

                            // When captcha is enabled, AutoLogin is forced off, so a saved
                            // automatic login cannot bypass the captcha step.
                            if (Func.GetAppGlobalPermanentData("EnableCaptcha", "0", false).ToString() == "1")
                            {
                                Func.SetAppCommonProperty("AutoLogin", "0", false, null);
                            }

                            //同步於外部登入
                            try
                            {
                                // External login data is read only when there is exactly one
                                // command-line argument. Inside it, "[,]" separates the fields.
                                // For example, "u[,]p[,]b[,]a" splits into id "u", password "p",
                                // broker "b" and account "a". Plain spaces also split fields.
                                if (Prop.CommandLineArguments.Length == 1)
                                {
                                    var extern_args = Prop.CommandLineArguments[0].Replace("[,]", " ").Split(' ');
                                    if (extern_args.Length >= 2)
                                    {
                                        extern_id = extern_args[0];
                                        extern_pwd = extern_args[1];
                                        if (extern_args.Length >= 3)
                                        {
                                            extern_broker = extern_args[2];
                                        }
                                        if (extern_args.Length >= 4)
                                        {
                                            extern_account = extern_args[3];
                                        }
                                        // extern_login and the stored raw argument are set only
                                        // when both id and password are non-empty. With fewer than
                                        // two fields, nothing is set except that the log line
                                        // still runs.
                                        if (extern_id != "" && extern_pwd != "")
                                        {
                                            extern_login = true;
                                            // The raw argument is kept so ReStartAppManager can
                                            // pass it unchanged to the relaunched process.
                                            MainContent.extern_args = Prop.CommandLineArguments[0];
                                        }
                                    }
                                    // The argument is replaced with asterisks in the log, so
                                    // credentials are never written there.
                                    Func.SystemLogger(Define.LogStatus.Info, null, "extern_args = " + (string.IsNullOrEmpty(MainContent.extern_args) ? "" : "******"));
                                }
                            }
                            catch {

                            }
                            // GetVersionType runs before component registration.
                            // RegisterTCoreComponents blocks this stage until its batch file
                            // exits. Setting pages are created last, on the instance held in self.
                            GetVersionType();
                            RegisterTCoreComponents();
                            self.CreateSettingPages();

                            break;
                        }

                    case Define.Status.MainWindowReady:
                        {
                            Trace.WriteLine("[I4EventInitialize] MainWindowReady");
                            Func.SystemLogger(Define.LogStatus.Info, null, "[I4EventInitialize] MainWindowReady");

                            // IsShowMainWindow is cleared as the main window first becomes ready.
                            Prop.IsShowMainWindow = false;
                            // The TimeChanged subscription is on a static system event, so it
                            // stays active for the life of the process.
                            System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;
                            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
                            // CheckSessionType is skipped when LoginWindowKey is empty or equals
                            // "Algo".
                            string LoginWindowKey = Func.GetAppGlobalPermanentData("LoginWindowKey", "", false);
                            if (LoginWindowKey != "Algo" && LoginWindowKey != "")
                            {
                                CheckSessionType();
                            }

                            // This thread polls flag_CheckUpdate_0 every 200 ms without a time
                            // limit, then marshals ShowUpdateDialog onto the UI thread through the
                            // dispatcher. flag_CheckUpdate_1 marks that the dialog step has
                            // finished. It is set immediately when no update checker exists. If
                            // the dialog throws, the error is logged and the flag is left
                            // unchanged.
                            Thread doSonethingWhenShowLoginWindow = new Thread(() =>
                            {
                                if (Download.CheckSystemUpdateSync.self != null)
                                {
                                    while (!flag_CheckUpdate_0)
                                    {
                                        Thread.Sleep(200);
                                    }
                                    MainContent.self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                                    {
                                        try
                                        {
                                            Download.CheckSystemUpdateSync.self.ShowUpdateDialog();
                                            flag_CheckUpdate_1 = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                }
                                else
                                {
                                    flag_CheckUpdate_1 = true;
                                }
                            });
                            // The thread is given a single-threaded apartment before it starts.
                            // The UI work itself is still queued to the control's dispatcher
                            // rather than run on this thread.
                            doSonethingWhenShowLoginWindow.SetApartmentState(ApartmentState.STA);
                            doSonethingWhenShowLoginWindow.Start();

                            // ConnectTCore runs on the calling thread at the same time as the
                            // update wait above, not after it.
                            ConnectTCore(true);

                            // Both resize thumbs share the same handlers and are told apart by
                            // their Tag. A thumb missing from the window template is simply
                            // skipped.
                            Thumb ResizeLeft = Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                            Thumb ResizeRight = Prop.MainWindow.FindName("ResizeRight") as Thumb;
                            if (ResizeLeft != null)
                            {
                                ResizeLeft.Visibility = Visibility.Visible;
                                ResizeLeft.DragDelta += Thumb_DragDelta;
                                ResizeLeft.DragCompleted += thumb_DragCompleted;
                            }

                            if (ResizeRight != null)
                            {
                                ResizeRight.Visibility = Visibility.Visible;
                                ResizeRight.DragDelta += Thumb_DragDelta;
                                ResizeRight.DragCompleted += thumb_DragCompleted;
                            }

                            try
                            {
                                if (MainWindowPostfix == "4")
                                {
                                    // Size is restored before position because
                                    // RestoreWindowPosition centres using Width and clamps using
                                    // ActualWidth. LocationChanged is subscribed only afterwards,
                                    // so the restore moves are not written straight back.
                                    RestoreWindowSize();
                                    RestoreWindowPosition();
                                    System.Windows.Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
                                }
                            }
                            catch (Exception)
                            { }

                            try
                            {
                                // Applies a light theme only for postfix "4" when the theme is not
                                // "Dark". The three buttons are not null-checked, so a missing one
                                // throws. The catch below then skips all remaining styling.
                                if (MainWindowPostfix == "4" && AppExtendedResources != "Dark")
                                {
                                    System.Windows.Controls.Button _btnMinimize = Prop.MainWindow.FindName("I4F_MainWindowMinimize") as System.Windows.Controls.Button;
                                    System.Windows.Controls.Button _btnMaximize = Prop.MainWindow.FindName("I4F_MainWindowMaximize") as System.Windows.Controls.Button;
                                    System.Windows.Controls.Button _btnClose = Prop.MainWindow.FindName("btn_closeSystem") as System.Windows.Controls.Button;
                                    _btnMinimize.Style = Func.GetResource("CommonMinimizeRadialButton2") as Style;
                                    _btnMaximize.Style = Func.GetResource("CommonMaximizeRadialButton2") as Style;
                                    _btnClose.Style = Func.GetResource("CommonCloseRadialButton2") as Style;
                                    //border
                                    Border border_bottom = Prop.MainWindow.FindName("border_bottom") as Border;
                                    if (border_bottom != null)
                                    {
                                        border_bottom.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                                    }
                                    // The vertical gradient runs from #ADADAD at the top to
                                    // #DDDDDD at a quarter of the height. WPF extends the last
                                    // stop's colour over the remaining three quarters.
                                    LinearGradientBrush myBrush = new LinearGradientBrush();
                                    myBrush.StartPoint = new System.Windows.Point(0, 0);//起始位置
                                    myBrush.EndPoint = new System.Windows.Point(0, 1);//結束位置
                                    myBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#ADADAD"), 0));
                                    myBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#DDDDDD"), 0.25));
                                    Border border_status = Prop.MainWindow.FindName("border_status") as Border;
                                    if (border_status != null)
                                    {
                                        border_status.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                    }
                                    Border MainWindowBorder = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                                    if (MainWindowBorder != null)
                                    {
                                        MainWindowBorder.Background = myBrush;
                                    }
                                    MainContent.self.main_menu.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#F6F5F3") as SolidColorBrush;
                                    MainContent.self.line1.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                                    MainContent.self.line2.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                                }
                            }
                            catch (Exception)
                            { }

                            // AppManagerTopmost "1" keeps the main window above other windows. Any
                            // other value leaves Topmost at its default.
                            string MainWindowTopmost = Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString();
                            if (MainWindowTopmost == "1")
                            {
                                System.Windows.Application.Current.MainWindow.Topmost = true;
                            }
                        }
                        break;

                    case Define.Status.MainWindowActived:
                        {
                            Trace.WriteLine("[I4EventInitialize] MainWindowActived");
                            Func.SystemLogger(Define.LogStatus.Info, null, "[I4EventInitialize] MainWindowActived");
                            // When windowSate holds -3, the main window is hidden as soon as it is
                            // activated and a tray balloon is shown instead. isFirstTimeHideWindow
                            // is cleared on that path.
                            if (windowSate == -3)
                            {
                                System.Windows.Application.Current.MainWindow.Hide();
                                isFirstTimeHideWindow = false;
                                ShowNotifyIconBalloon();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// This handler runs on every LocationChanged event, so dragging the window stores the
        /// position many times. Each save failure is logged without interrupting the move.
        /// </summary>
        private static void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                SaveWindowPosition();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the stored width, where "-1" means nothing stored. The width is applied only if it
        /// is positive and at least MinWidth. For example, a stored 300 with MinWidth 400 is
        /// ignored. A non-numeric stored value makes double.Parse throw, and the exception is
        /// logged.
        /// </summary>
        private static void RestoreWindowSize()
        {
            try
            {
                double width = double.Parse(Func.GetAppPermanentData("WindowWidth", "-1").ToString());
                double minSize = Prop.MainWindow.MinWidth;
                if (width > 0 && width >= minSize)
                {
                    Trace.WriteLine("[RestoreWindowSize] width=" + width.ToString());
                    Prop.MainWindow.Width = width;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores ActualWidth, the rendered width, only when it is not below MinWidth. A smaller
        /// value keeps the previous entry.
        /// </summary>
        private static void SaveWindowSize()
        {
            try
            {
                double width = System.Windows.Application.Current.MainWindow.ActualWidth;
                double minSize = Prop.MainWindow.MinWidth;
                if (width >= minSize)
                {
                    Func.SetAppPermanentData("WindowWidth", width.ToString());
                    Trace.WriteLine("[SaveWindowSize] width=" + width.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A negative Top is not saved, so the previous stored position survives. For example, Top
        /// -5 with Left 100 writes nothing. Left has no such check, so a negative Left is stored as
        /// long as Top is not negative.
        /// </summary>
        private static void SaveWindowPosition()
        {
            try
            {
                double left = System.Windows.Application.Current.MainWindow.Left;
                double top = System.Windows.Application.Current.MainWindow.Top;
                if (top < 0)
                {
                    return;
                }
                Func.SetAppPermanentData("WindowPositionX", left.ToString());
                Func.SetAppPermanentData("WindowPositionY", top.ToString());
                Func.SystemLogger(Define.LogStatus.Info, "MainContent", "[SaveWindowPosition] x=" + left.ToString() +
                    " y=" + top.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when FullScreen is stored as anything other than "0". workingArea_left and
        /// workingArea_right must already hold the horizontal working-area bounds, because they
        /// drive the three placement cases below.
        /// </summary>
        private static void RestoreWindowPosition()
        {
            try
            {
                if (Func.GetAppPermanentData("FullScreen", "0").ToString() == "0")
                {
                    double left = double.Parse(Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double top = double.Parse(Func.GetAppPermanentData("WindowPositionY", "-1").ToString());
                    Func.SystemLogger(Define.LogStatus.Info, "MainContent", "[RestoreWindowPosition] x=" + left.ToString() +
                        " y=" + top.ToString() + " workingArea_left=" + workingArea_left.ToString() + " workingArea_right=" + workingArea_right.ToString());
                    // Both coordinates at -1 means no position was saved. For example, on a
                    // 1920x1080 primary screen with Width 800, Top becomes 340 and Left 560, and a
                    // 1-pixel border is added. If only one coordinate is -1, the case is decided
                    // by the range checks that follow.
                    if (left == -1 && top == -1)
                    {
                        Prop.MainWindow.Top = System.Windows.SystemParameters.PrimaryScreenHeight / 2 - 200;
                        Prop.MainWindow.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - Prop.MainWindow.Width / 2;
                        Prop.MainWindow.BorderThickness = new Thickness(1);
                        Prop.MainWindow.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                    }
                    else if (left >= workingArea_left && left < workingArea_right)
                    {
                        System.Windows.Application.Current.MainWindow.Left = left;
                        System.Windows.Application.Current.MainWindow.Top = top;
                        Func.SystemLogger(Define.LogStatus.Info, "MainContent", "[RestoreWindowPosition] x=" + left.ToString() + " y=" + top.ToString());
                    }
                    else
                    {
                        // An out-of-range Left is clamped. Below the range it snaps to the left
                        // bound. At or past the right bound it is placed one window width inside.
                        // For example, right bound 1920, saved 2000 and ActualWidth 800 give Left
                        // 1120. Top is always taken unchanged.
                        if (left < workingArea_left)
                        {
                            System.Windows.Application.Current.MainWindow.Left = workingArea_left;
                        }
                        else if (left >= workingArea_right)
                        {
                            System.Windows.Application.Current.MainWindow.Left = workingArea_right - System.Windows.Application.Current.MainWindow.ActualWidth;
                        }
                        System.Windows.Application.Current.MainWindow.Top = top;
                        Func.SystemLogger(Define.LogStatus.Info, "MainContent", "[RestoreWindowPosition] x=" + System.Windows.Application.Current.MainWindow.Left.ToString() + " y=" + top.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Width is persisted once, when the drag ends, rather than on each delta.
        /// </summary>
        static void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveWindowSize();
        }

        /// <summary>
        /// The thumb's Tag string picks the edge, and a Tag holding both "L" and "R" applies both
        /// blocks. A null or non-string Tag throws and the exception is logged. Marking the event
        /// handled stops it from routing further.
        /// </summary>
        static void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                var t = (string)((Thumb)sender).Tag;

                if (t.Contains("L"))
                {
                    // Ensure that the width cannot go below MinWidth
                    var oldWidth = System.Windows.Application.Current.MainWindow.Width;
                    // For the left edge, the new width is ActualWidth minus HorizontalChange,
                    // clamped between MinWidth and MaxWidth. Left then moves by the width
                    // difference so the right edge stays put. For example, width 800 and change
                    // -50 give 850, and Left moves 50 to the left.
                    var dragWidth = Math.Min(Math.Max(System.Windows.Application.Current.MainWindow.MinWidth, System.Windows.Application.Current.MainWindow.ActualWidth - e.HorizontalChange), System.Windows.Application.Current.MainWindow.MaxWidth);
                    System.Windows.Application.Current.MainWindow.Left += (oldWidth - dragWidth);
                    System.Windows.Application.Current.MainWindow.Width = dragWidth;
                }

                if (t.Contains("R"))
                {
                    // For the right edge, HorizontalChange is added to ActualWidth and clamped the
                    // same way. Left is untouched, so the window grows or shrinks to the right.
                    System.Windows.Application.Current.MainWindow.Width = Math.Min(Math.Max(System.Windows.Application.Current.MainWindow.MinWidth, System.Windows.Application.Current.MainWindow.ActualWidth + e.HorizontalChange), System.Windows.Application.Current.MainWindow.MaxWidth);
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A system clock change is forwarded as a "SystemTimeChanged" topic through memberAPI. The
        /// returned object is ignored, and failures are only logged.
        /// </summary>
        static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                object ret = null;
                memberAPI.TopicPublish("SystemTimeChanged", 0, "", ref ret);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region for pre-launch
        /// <summary>
        /// Looks up the executable path from the registry and runs a pre-launch batch file from a
        /// Components subfolder beside it, hidden, blocking until it exits. If the registry value
        /// is missing or either file is absent, nothing runs and nothing is logged.
        /// </summary>
        private static void PreMultiCharts()
        {
            try
            {
                // The EndsWith check makes the "_SIM" suffix idempotent. The suffix changes the
                // shared TCSystemName for every later lookup in this process, so repeated calls by
                // these helpers do not stack it.
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName += "_SIM";
                }
                // Registry.GetValue returns null when the key is absent and the default "" when
                // only the value is missing. Both cases leave TCore_FullName empty.
                var reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string TCore_FullName = "";
                if (reg != null)
                {
                    TCore_FullName = reg.ToString();
                }
                if (TCore_FullName != "" && File.Exists(TCore_FullName))
                {
                    FileInfo fi_TCore = new FileInfo(TCore_FullName);
                    string PreMultiCharts_cmd_fullname = fi_TCore.Directory.FullName + @"\MultiCharts\Components\PreMultiCharts.bat";
                    if (File.Exists(PreMultiCharts_cmd_fullname))
                    {
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[PreMultiCharts] 開始註冊MC元件 " + PreMultiCharts_cmd_fullname);
                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                        startInfo.FileName = PreMultiCharts_cmd_fullname;
                        FileInfo fi = new FileInfo(PreMultiCharts_cmd_fullname);
                        startInfo.WorkingDirectory = fi.DirectoryName;
                        startInfo.UseShellExecute = false;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;
                        if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                        {
                            startInfo.Verb = "runas";
                        }
                        // WaitForExit blocks the calling thread for as long as the batch file
                        // runs. A Process.Start failure is caught below and logged.
                        Process proc = Process.Start(startInfo);
                        proc.WaitForExit();
                        proc.Close();
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[PreMultiCharts] 註冊MC元件成功");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers components by running Register.bat from the Components subfolder beside the
        /// executable resolved from the registry. It follows the same lookup, "_SIM" handling and
        /// blocking wait as the pre-launch helper. When the path cannot be resolved, the call
        /// silently does nothing.
        /// </summary>
        private static void RegisterMCComponents()
        {
            try
            {
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName += "_SIM";
                }
                var reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string TCore_FullName = "";
                if (reg != null)
                {
                    TCore_FullName = reg.ToString();
                }
                if (TCore_FullName != "" && File.Exists(TCore_FullName))
                {
                    FileInfo fi_TCore = new FileInfo(TCore_FullName);
                    string RegisterCMD_cmd_fullname = fi_TCore.Directory.FullName + @"\MultiCharts\Components\Register.bat";
                    if (File.Exists(RegisterCMD_cmd_fullname))
                    {
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterMCComponents] 開始註冊MC元件 " + RegisterCMD_cmd_fullname);
                        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                        startInfo.FileName = RegisterCMD_cmd_fullname;
                        FileInfo fi = new FileInfo(RegisterCMD_cmd_fullname);
                        startInfo.WorkingDirectory = fi.DirectoryName;
                        startInfo.UseShellExecute = false;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;
                        if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                        {
                            startInfo.Verb = "runas";
                        }
                        Process proc = Process.Start(startInfo);
                        proc.WaitForExit();
                        proc.Close();
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterMCComponents] 註冊MC元件成功");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs RegMemAPI.bat beside the TCore executable and sets flag_RegisterTCoreComponents
        /// when the run completes. The method returns early without setting the flag when KillTCore
        /// is "0". Everything else happens only if KillProcess reports true for "TCore".
        /// </summary>
        private static void RegisterTCoreComponents()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Info, null, "[RegisterTCoreComponents] start");

                if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "0")
                {
                    return;
                }

                if (KillProcess("TCore", false, true))
                {
                    if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    {
                        TCSystemName += "_SIM";
                    }
                    string TCore_FullName = "";
                    try
                    {
                        var reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                        if (reg != null)
                        {
                            TCore_FullName = reg.ToString();
                        }
                    }
                    catch (Exception _ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, _ex.Message + Environment.NewLine + _ex.StackTrace);
                    }
                    // File.Exists on an empty path is false, so a missing registry value falls
                    // back to TCoreRelease\TCore.exe under the app root. If that is also absent,
                    // TCore64.exe is used.
                    if (!System.IO.File.Exists(TCore_FullName))//若沒取到檔案路徑就讓他執行TCoreRelease下的檔案
                    {
                        TCore_FullName = Prop.AppRootPath + @"TCoreRelease\TCore.exe";
                        if (!File.Exists(TCore_FullName))
                        {
                            TCore_FullName = Prop.AppRootPath + @"TCoreRelease\TCore64.exe";
                        }
                    }
                    if (File.Exists(TCore_FullName))
                    {
                        FileInfo fi_TCore = new FileInfo(TCore_FullName);
                        string MemberApi_cmd_fullname = fi_TCore.Directory.FullName + @"\Components\RegMemAPI.bat";
                        if (File.Exists(MemberApi_cmd_fullname))
                        {
                            Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterTCoreComponents] TCore開始註冊元件 " + MemberApi_cmd_fullname);
                            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                            startInfo.FileName = MemberApi_cmd_fullname;
                            FileInfo fi = new FileInfo(MemberApi_cmd_fullname);
                            DirectoryInfo di = new DirectoryInfo(fi.DirectoryName);
                            // The batch file lives in the Components folder, so its parent is the
                            // executable's own folder. That folder, not Components, becomes the
                            // working directory.
                            startInfo.WorkingDirectory = di.Parent.FullName;
                            startInfo.UseShellExecute = false;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.CreateNoWindow = true;
                            if (IsInRole_Administrator && System.Environment.OSVersion.Version.Major >= 6)
                            {
                                startInfo.Verb = "runas";
                            }
                            Process proc = Process.Start(startInfo);
                            proc.WaitForExit();
                            proc.Close();
                            Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterTCoreComponents] TCore註冊元件成功");
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterTCoreComponents] RegMemAPI.bat 不存在 " + MemberApi_cmd_fullname);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[RegisterTCoreComponents] TCore.exe不存在");
                        System.Windows.MessageBox.Show(Func.GetResource("APPM.k956", "TCore is not existed").ToString());
                        // Because of short-circuit &&, TCore is killed only if killing "Apps"
                        // reported true. Only when both succeed is the tray icon disposed, the
                        // mouse hook removed and this process killed.
                        if (KillProcess("Apps", false, true) && KillProcess("TCore", false, true))
                        {
                            if (m_notifyIcon != null)
                            {
                                m_notifyIcon.Dispose();
                            }
                            MouseHook.UnSetMouseHook();
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                }
                Func.SystemLogger(Define.LogStatus.Info, null, "[RegisterTCoreComponents] end");
                // Reached only when no exception occurs. A Win32Exception, for example from
                // Process.Start, is logged with its native error code and leaves the flag unset.
                flag_RegisterTCoreComponents = true;
            }
            catch (System.ComponentModel.Win32Exception w32ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, "(" + w32ex.NativeErrorCode.ToString() + ") " + w32ex.Message + Environment.NewLine + w32ex.StackTrace);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Restarts the application by killing Apps and TCore, launching a new instance and killing
        /// this process. If a user is logged in and CheckMCRunning returns true, nothing is
        /// restarted.
        /// </summary>
        public static void ReStartAppManager()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "[ReStartAppManager]");
                if (login_id != "")
                {
                    if (CheckMCRunning())
                    {
                        return;
                    }
                }
                // The progress dialog is owned by the main window unless DoNotShowMainWindow is
                // "1". If assigning the owner throws, the dialog is centred on screen instead.
                DialogWindow dw1 = new DialogWindow(32, false, "", "", true);
                try
                {
                    if (DoNotShowMainWindow != "1")
                    {
                        dw1.Owner = System.Windows.Application.Current.MainWindow;
                    }
                    if (MainWindowPostfix == "4")
                    {
                        dw1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    dw1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                dw1.Show();
                dw1.Activate();
                if (m_notifyIcon != null)
                {
                    // The tray icon is hidden before the process is killed, since a hard kill
                    // gives it no chance to be removed normally.
                    m_notifyIcon.Visible = false;
                }
                KillProcess("Apps", false, true);
                KillProcess("TCore", false, true);
                {
                    List<string> layout_strs = new List<string>();
                    Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "取得DefaultLayout");
                    // With a DefaultLayout id such as "7", AppLayout_7.txt is read from the app
                    // root. The first comma-separated field of each line is collected. For
                    // example, a line "abc,1,2" contributes "abc".
                    var default_layout_id = Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
                    if (default_layout_id != "")
                    {
                        string layoutFileName = "";
                        layoutFileName = I4Framework.Prop.AppRootPath + @"AppLayout_" + default_layout_id + ".txt";
                        if (File.Exists(layoutFileName))
                        {
                            StreamReader objReader;
                            objReader = new StreamReader(layoutFileName);
                            string sLine;
                            sLine = null;
                            while ((sLine = objReader.ReadLine()) != null)
                            {
                                string[] values = sLine.Split(',');
                                layout_strs.Add(values[0]);
                            }
                            objReader.Close();
                        }
                    }
                    Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "取得DefaultLayout 完成");

                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    // Launcher.exe in the app root is preferred. Without it, the application's own
                    // entry assembly is started again.
                    string LauncherPath = I4Framework.Prop.AppRootPath + @"Launcher.exe";
                    if (File.Exists(LauncherPath))
                    {
                        startInfo.FileName = LauncherPath;
                    }
                    else
                    {
                        startInfo.FileName = System.Windows.Application.ResourceAssembly.Location;
                    }
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    // Layout ids take precedence over external-login arguments. For example, ids
                    // "a" and "b" give the arguments "run a,b". extern_args is passed only when no
                    // layout lines were read.
                    if (layout_strs.Count > 0)
                    {
                        string ret = string.Join(",", layout_strs);
                        // The join is empty only when the single collected field is empty. In that
                        // case no arguments are passed, and extern_args is not used either.
                        if (ret != "")
                        {
                            startInfo.Arguments = "run " + ret;
                            Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "args = " + startInfo.Arguments);
                        }
                    }
                    else if (extern_args != "")//同步於外部登入
                    {
                        startInfo.Arguments = extern_args;
                        Func.SystemLogger(Define.LogStatus.Info, System.Windows.Application.Current, "args = ******");
                    }
                    // After starting the new instance, the mouse hook is removed and this process
                    // is killed at once. No normal shutdown or Closing handlers run, and nothing
                    // after Kill executes.
                    Process.Start(startInfo);

                    MouseHook.UnSetMouseHook();
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Finds the running TCore process whose executable lies under the registry-derived folder,
        /// or under AppRootPath when no registry value exists. It stores the first match and
        /// subscribes to its exit.
        /// </summary>
        private static void FindTCoreProcess()
        {
            try
            {
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName += "_SIM";
                }
                var reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string TCore_FullName = "";
                if (reg != null && reg.ToString() != "")
                {
                    // The registry value is the executable's full path. Parent of that path is the
                    // folder containing the executable, which serves as the prefix for matching
                    // process file names.
                    DirectoryInfo di_TCore = new DirectoryInfo(reg.ToString());
                    TCore_FullName = di_TCore.Parent.FullName;
                }
                else
                {
                    TCore_FullName = Prop.AppRootPath;
                }
                Process[] processlist = Process.GetProcesses();
                foreach (Process process in processlist)
                {
                    try
                    {
                        // The ProcessName prefix matches both TCore and TCore64. Reading
                        // MainModule can throw for processes that cannot be inspected, and those
                        // are skipped by the empty catch.
                        if (process.ProcessName.StartsWith("TCore") && process.MainModule.FileName.StartsWith(TCore_FullName))
                        {
                            tcore_process = process;
                            // EnableRaisingEvents must be true for the Exited handler to fire. The
                            // loop stops at the first match, so only one process is tracked.
                            tcore_process.EnableRaisingEvents = true;
                            tcore_process.Exited += tcore_process_Exited;
                            break;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
