/*
 * Builds the toolbar strip that shows favourite-app tiles, optional icons for the charting
 * executables, an app-store button and an update-count badge, and sizes the main window to fit
 * them. The constructor registers four framework message groups, which arrive in
 * OnFrameworkMessageEx, and for the MCTrader build calls ShowMCApps, which passes each executable
 * it finds to AddMCApp. AddItem and RemoveItem move the shared AppListItemSmall controls from
 * MainContent.list_appListItemSmall2 into and out of stackPanel. Each change to either panel
 * queues UpdateAppManagerWidth and UpdateToolBarWidth on the dispatcher, and a short-lived timer
 * started on Loaded repeats that pass a few more times. The static self field gives other code the
 * latest instance.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using System.Windows.Interop;
using System.IO;

namespace APPManager
{
    /// <summary>
    /// AppManagement2.xaml 的互動邏輯
    /// </summary>
    public partial class AppManagement2 : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance, set in the constructor.
        /// </summary>
        public static AppManagement2 self;
        /// <summary>
        /// Created on the first Loaded event and disposed by DoUpdateWidth once its repeat budget
        /// is used up.
        /// </summary>
        Timer updateWidthTimer;
        /// <summary>
        /// Counts the layout passes DoUpdateWidth has queued; nothing resets it.
        /// </summary>
        int DoUpdateWidth_count = 0;

        public AppManagement2()
        {
            InitializeComponent();
            self = this;
            this.Loaded += new RoutedEventHandler(AppManagement2_Loaded);
            // Each registered group name reaches OnFrameworkMessageEx as its Group argument, so
            // these strings must match the comparisons there.
            Func.RegisterMessage(this, "RefreshUpdateCount");
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            Func.RegisterMessage(this, "CancelUpdateAll");
            Func.RegisterMessage(this, "UpdateAppCountText");

            // The charting-tool icons and their separator appear only for the MCTrader build. Any
            // JALRELOR system name or version type falls through to the hidden branch.
            if (Common.version_type == Common.VersionType.MCTrader && !MainContent.TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR)
            {
                //For MC Trader
                ShowMCApps();
            }
            else
            {
                // Non-MCTrader builds hide the charting icon panel and its separator with Hidden,
                // not Collapsed, so both keep their layout space.
                line1.Visibility = Visibility.Hidden;
                stackPanel_mc.Visibility = Visibility.Hidden;
            }

            try
            {
                // Main window variant 4 in a non-dark theme gets lighter separator strokes and the
                // alternate app-store image style; any failure here is caught so construction
                // still completes.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    line2.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    image_appstore.Style = this.Resources["AppStoreImageStyle2"] as Style;
                }

            }
            catch (Exception ee)
            { }
        }
        /// <summary>
        /// Adds one clickable icon to stackPanel_mc for an executable, or only logs when the file
        /// is absent. Tag carries the identifier later passed to ExecMCApp, and ToolTip carries the
        /// display name.
        /// </summary>
        private void AddMCApp(string exePath, string tag, string name)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[AddMCApp] name=" + name + " tag=" + tag + " exePath" + exePath);
                if (File.Exists(exePath))
                {
                    Image item = new Image();
                    item.Style = Func.GetResource("AppItemImageStyle") as System.Windows.Style;
                    item.ToolTip = name;
                    item.Tag = tag;
                    item.VerticalAlignment = VerticalAlignment.Top;
                    item.Margin = new Thickness(5, 8, 5, 5);
                    // The image is the icon Windows associates with the executable file, converted
                    // from its icon handle into a WPF BitmapSource.
                    System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);

                    item.UseLayoutRounding = true;
                    ImageSource imgSrc = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    item.Source = imgSrc;
                    item.MouseLeftButtonUp += item_MouseLeftButtonUp;
                    stackPanel_mc.Children.Add(item);

                    // Resizing is queued at ContextIdle so it runs after pending layout work, and
                    // UpdateLayout then applies the new window width at once.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        UpdateAppManagerWidth();
                        UpdateToolBarWidth();
                        Application.Current.MainWindow.UpdateLayout();
                    }));
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[AddMCApp] add to stackpanel " + exePath);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[AddMCApp] mc app not exist!! " + exePath);
                }
            }
            catch (Exception ex)
            {
                // A failure while extracting or adding one icon is logged and that icon is
                // skipped; ShowMCApps still goes on to the remaining executables because it calls
                // this once per file.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks for five executables, each first under one install root and then under the other,
        /// and adds an icon for the first copy found; one found in neither root is only logged.
        /// </summary>
        private void ShowMCApps()
        {
            try
            {
                string mc_p32 = MainContent.mc_root32;
                string mc_p64 = MainContent.mc_root64;
                string mc_exe32 = MainContent.mc_exe32;
                string mc_exe64 = MainContent.mc_exe64;
                // On a 64-bit OS the two roots and the two main executable names are swapped, so
                // the 64-bit location is tried first. Example: on a 64-bit machine the first probe
                // is mc_root64 + mc_exe64, and the fallback is mc_root32 + mc_exe32.
                if (Environment.Is64BitOperatingSystem)
                {
                    mc_p32 = MainContent.mc_root64;
                    mc_p64 = MainContent.mc_root32;
                    mc_exe32 = MainContent.mc_exe64;
                    mc_exe64 = MainContent.mc_exe32;
                }

                // The root string is joined directly to the file name, so each root value must end
                // with a path separator.
                if (File.Exists(mc_p32 + mc_exe32))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p32 + mc_exe32);
                    string exePath = mc_p32 + mc_exe32;
                    string tag = "MC";
                    string name = "MultiCharts";
                    AddMCApp(exePath, tag, name);
                }
                else if (File.Exists(mc_p64 + mc_exe64))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p64 + mc_exe64);
                    string exePath = mc_p64 + mc_exe64;
                    string tag = "MC";
                    string name = "MultiCharts";
                    AddMCApp(exePath, tag, name);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p32 + mc_exe32);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p64 + mc_exe64);
                }

                // The four helper executables use the same file name under both roots; only the
                // folder differs between the two probes.
                if (File.Exists(mc_p32 + "QuoteManager.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p32 + "QuoteManager.exe");
                    string exePath = mc_p32 + "QuoteManager.exe";
                    string tag = "QuoteManager.exe";
                    string name = Func.GetResource("APPM.k107", "QuoteManager").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else if (File.Exists(mc_p64 + "QuoteManager.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p64 + "QuoteManager.exe");
                    string exePath = mc_p64 + "QuoteManager.exe";
                    string tag = "QuoteManager.exe";
                    string name = Func.GetResource("APPM.k107", "QuoteManager").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p32 + "QuoteManager.exe");
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p64 + "QuoteManager.exe");
                }

                if (File.Exists(mc_p32 + "PLEditor.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p32 + "PLEditor.exe");
                    string exePath = mc_p32 + "PLEditor.exe";
                    string tag = "PLEditor.exe";
                    string name = Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else if (File.Exists(mc_p64 + "PLEditor.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p64 + "PLEditor.exe");
                    string exePath = mc_p64 + "PLEditor.exe";
                    string tag = "PLEditor.exe";
                    string name = Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p32 + "PLEditor.exe");
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p64 + "PLEditor.exe");
                }

                if (File.Exists(mc_p32 + "OR3DVisualizer.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p32 + "OR3DVisualizer.exe");
                    string exePath = mc_p32 + "OR3DVisualizer.exe";
                    string tag = "OR3DVisualizer.exe";
                    string name = Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else if (File.Exists(mc_p64 + "OR3DVisualizer.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p64 + "OR3DVisualizer.exe");
                    string exePath = mc_p64 + "OR3DVisualizer.exe";
                    string tag = "OR3DVisualizer.exe";
                    string name = Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();
                    AddMCApp(exePath, tag, name);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p32 + "OR3DVisualizer.exe");
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p64 + "OR3DVisualizer.exe");
                }

                if (File.Exists(mc_p32 + "MCPortfolio.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p32 + "MCPortfolio.exe");
                    string exePath = mc_p32 + "MCPortfolio.exe";
                    string tag = "MCPortfolio.exe";
                    string name = Func.GetResource("APPM.k110", "Portfolio Trader").ToString();
                    // A product version beginning with 8.8 switches the label to resource key
                    // APPM.k111. If the version cannot be read, for example a null ProductVersion,
                    // the exception is dropped and the APPM.k110 label stays.
                    try
                    {
                        if (System.Diagnostics.FileVersionInfo.GetVersionInfo(mc_p32 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name = Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();
                        }
                    }
                    catch (Exception ex)
                    { }
                    AddMCApp(exePath, tag, name);
                }
                else if (File.Exists(mc_p64 + "MCPortfolio.exe"))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] " + mc_p64 + "MCPortfolio.exe");
                    string exePath = mc_p64 + "MCPortfolio.exe";
                    string tag = "MCPortfolio.exe";
                    string name = Func.GetResource("APPM.k110", "Portfolio Trader").ToString();
                    try
                    {
                        if (System.Diagnostics.FileVersionInfo.GetVersionInfo(mc_p64 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name = Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();
                        }
                    }
                    catch (Exception ex)
                    { }
                    AddMCApp(exePath, tag, name);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p32 + "MCPortfolio.exe");
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMCApps] not exist!! " + mc_p64 + "MCPortfolio.exe");
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Launches the clicked icon's app through MainContent.ExecMCApp, passing the icon's
        /// ToolTip text and Tag. Icons without a Tag do nothing.
        /// </summary>
        void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image item = sender as Image;
                // ToolTip is read unchecked after this test; AddMCApp always sets both properties
                // together.
                if (item.Tag != null)
                {
                    string path = item.ToolTip.ToString();
                    string exeTag = item.Tag.ToString();
                    MainContent.self.ExecMCApp(path, exeTag, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void stackPanel_goToAppList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ShowPage(1, 1, "", "");
        }

        /// <summary>
        /// Each time the control loads, the shared update timer and app-id timer are rescheduled to
        /// fire soon, after 100 ms and 1 s, while keeping their configured periods. The width timer
        /// is started only if none exists.
        /// </summary>
        void AppManagement2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.updateTimer != null)
                {
                    MainContent.updateTimer.Change(100, MainContent.timerStartTime);
                }
                if (MainContent.self.appIdListTimer != null)
                {
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
                }
                if (updateWidthTimer == null)
                {
                    // The first tick comes after 5 s and the next ones every 10 s; DoUpdateWidth
                    // stops the timer after five passes.
                    updateWidthTimer = new Timer(DoUpdateWidth, null, 5000, 10000);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the layout work is marshalled onto the UI dispatcher.
        /// Trace: ticks at 5, 15, 25, 35 and 45 s each queue a pass and raise the count to 5, and
        /// the tick at 55 s disposes the timer. Because the count is never reset, a timer recreated
        /// by a later Loaded disposes itself on its first tick.
        /// </summary>
        void DoUpdateWidth(object state)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[DoUpdateWidth] DoUpdateWidth_count=" + DoUpdateWidth_count.ToString());
                if (DoUpdateWidth_count >= 5)
                {
                    updateWidthTimer.Dispose();
                    // Clearing the field lets a later Loaded create a fresh timer.
                    updateWidthTimer = null;
                }
                else
                {
                    // Background priority keeps these passes behind input and rendering work.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
                    {
                        try
                        {
                            UpdateAppManagerWidth();
                            UpdateToolBarWidth();
                            Application.Current.MainWindow.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    DoUpdateWidth_count++;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows a favourite app's tile in stackPanel, reusing the AppListItemSmall instance held
        /// in MainContent.list_appListItemSmall2. Ids not in FavoriteApps or not found in that list
        /// are ignored, and a tile already present is not added twice.
        /// </summary>
        public void AddItem(string appid)
        {
            try 
            {
                // Favourite membership is checked first, so non-favourites never reach the panel
                // even when their tile exists.
                if(!MainContent.FavoriteApps.Contains(appid))
                {
                    return;
                }
                foreach (AppListItemSmall item in MainContent.list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        // Ordered insertion applies only in these layout modes and only when
                        // AppItemOrder has entries; otherwise tiles are appended in call order.
                        if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            //排序
                            if (MainContent.AppItemOrder.Count > 0)
                            {
                                // A WPF element can have only one parent, so adding a tile that is
                                // already in the panel would throw; this check prevents that.
                                if (!this.stackPanel.Children.Contains(item))
                                {
                                    if (this.stackPanel.Children.Count == 0)
                                    {
                                        this.stackPanel.Children.Add(item);
                                    }
                                    else
                                    {
                                        bool haveInsert = false;
                                        // Walks a snapshot of the current tiles and inserts the
                                        // new one before the first tile that is either missing
                                        // from AppItemOrder or ranked later. Every child must be
                                        // an AppListItemSmall, or Cast throws. Example: with order
                                        // [A, B, C] and panel [A, C], adding B skips A (rank 0 <
                                        // 1) and stops at C (rank 2 > 1), so B goes in at index 1,
                                        // giving [A, B, C].
                                        foreach (AppListItemSmall small in this.stackPanel.Children.Cast<AppListItemSmall>().ToArray<AppListItemSmall>())
                                        {
                                            int index = MainContent.AppItemOrder.IndexOf(item.appId);
                                            int appStoreItemOrder2 = MainContent.AppItemOrder.IndexOf(small.appId);
                                            // A ranked tile goes ahead of unranked ones, so tiles
                                            // missing from AppItemOrder gather at the end of the
                                            // strip.
                                            if (appStoreItemOrder2 < 0 && index >= 0)
                                            {
                                                int idx = this.stackPanel.Children.IndexOf(small);
                                                this.stackPanel.Children.Insert(idx, item);
                                                haveInsert = true;
                                                break;
                                            }
                                            else if ((index >= 0 && appStoreItemOrder2 >= 0) && (index < appStoreItemOrder2))
                                            {
                                                int idx = this.stackPanel.Children.IndexOf(small);
                                                this.stackPanel.Children.Insert(idx, item);
                                                haveInsert = true;
                                                break;
                                            }
                                        }
                                        // No later-ranked or unranked tile was found, or the new
                                        // tile has no rank itself (index -1), so it is appended.
                                        if (!haveInsert)
                                        {
                                            this.stackPanel.Children.Add(item);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!this.stackPanel.Children.Contains(item))
                                {
                                    this.stackPanel.Children.Add(item);
                                }
                            }
                        }
                        else
                        {
                            if (!this.stackPanel.Children.Contains(item))
                            {
                                this.stackPanel.Children.Add(item);
                            }
                        }
                        UpdateItemBGColor();

                        // The same deferred resize as in AddMCApp, with its own try because the
                        // outer try does not cover code that runs later on the dispatcher.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                UpdateAppManagerWidth();
                                UpdateToolBarWidth();
                                Application.Current.MainWindow.UpdateLayout();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        // Only the first tile with a matching id is handled.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the same build test as the constructor. On MCTrader, column 1 of grid and separator
        /// line1 collapse when there are no favourite tiles and return, sized to their content,
        /// when there are. Other builds leave them unchanged.
        /// </summary>
        private void UpdateToolBarWidth()
        {
            try
            {
                if (Common.version_type == Common.VersionType.MCTrader && !MainContent.TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR)
                {
                    if (stackPanel.Children.Count == 0)
                    {
                        grid.ColumnDefinitions[1].Width = new GridLength(0);
                        line1.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                        line1.Visibility = Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sizes the main window to fit its icons: 45 px for each favourite tile, 45 px for each
        /// charting icon, 45 px for the app-store button and 5 px more. The total is capped at 1000
        /// px and then raised to the window's MinWidth. Example: 3 tiles and 2 icons give 3*45 +
        /// 2*45 + 45 + 5 = 275 px; 22 tiles alone give 1040, cut to 1000.
        /// </summary>
        public void UpdateAppManagerWidth()
        {
            // TW builds never resize the window here.
            if (Common.version_type == Common.VersionType.TW)
            {
                return;
            }
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppManagerWidth] start");
                // Skips resizing while the floating-mode control exists and has the same
                // Visibility as this control.
                if (FloatingModeUserControl.self != null && FloatingModeUserControl.self.Visibility == this.Visibility)
                {
                    return;
                }
                int lstWidth = this.stackPanel.Children.Count;
                int lstMCapps = this.stackPanel_mc.Children.Count;
                double width = 0;
                if (lstWidth > 0)
                {
                    width = width + (lstWidth * (30 + 15));     //funtieon image 30+15(margin)
                }
                if (lstMCapps > 0)
                {
                    width = width + (lstMCapps * (30 + 15));    //MC image 30+15(margin)
                }
                // The app-store button is always counted, so the smallest computed width is 50 px
                // before MinWidth applies.
                width = width + (30 + 15);      //appstore image 30+15(margin)
                width = width + 5;
                if (width > 1000)
                {
                    width = 1000;
                }

                // MinWidth is applied after the 1000 px cap, so a MinWidth above 1000 wins.
                if (width < Application.Current.MainWindow.MinWidth)
                {
                    width = Application.Current.MainWindow.MinWidth;
                }
                // Setting Width directly replaces any width the user gave the main window by
                // resizing it.
                Application.Current.MainWindow.Width = width;
                Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppManagerWidth] count1=" + lstWidth.ToString() + " count2=" + lstMCapps.ToString() + " width = " + width.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes a tile from stackPanel by app id and queues the same resize. Unlike AddItem it
        /// does not check FavoriteApps, and an id with no tile does nothing.
        /// </summary>
        public void RemoveItem(string appid)
        {
            try
            {
                foreach (AppListItemSmall item in MainContent.list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        if (this.stackPanel.Children.Contains(item))
                        {
                            this.stackPanel.Children.Remove(item);
                        }
                        UpdateItemBGColor();
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            UpdateAppManagerWidth();
                            UpdateToolBarWidth();
                            Application.Current.MainWindow.UpdateLayout();
                        }));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UpdateItemBGColor()
        {

        }

        /// <summary>
        /// Receives the groups registered in the constructor; the group name arrives as Group, and
        /// only UpdateAppCountText changes the view.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string type = Group.ToString();
                if (type == "RefreshUpdateCount")
                {
                }
                else if (type == "PleaseDoNextAppUpdate")
                {
                }
                else if (type == "CancelUpdateAll")
                {
                }
                else if (type == "UpdateAppCountText")
                {
                    // An empty or "0" count hides the badge, and any other text is shown as it is;
                    // for example, "3" shows a badge reading 3. A null MsgData throws and is
                    // logged.
                    if (MsgData.ToString() == "" || MsgData.ToString() == "0")
                    {
                        border_count.Visibility = Visibility.Hidden;
                        this.text_count.Text = "";
                    }
                    else
                    {
                        border_count.Visibility = Visibility.Visible;
                        this.text_count.Text = MsgData.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The app-store window is created elsewhere and reused. If its content was cleared,
        /// page1_3 is put back and the visibility of MenuBar2's btn1 and btn1_2 is reset to match.
        /// Activate after Show brings a hidden window to the front.
        /// </summary>
        private void image_appstore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.appStoreWin.Context.Content == null)
                {
                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;
                    MenuBar2.self.btn1.Visibility = Visibility.Visible;
                    MenuBar2.self.btn1_2.Visibility = Visibility.Hidden;
                }
                MainContent.appStoreWin.Show();
                MainContent.appStoreWin.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event scrolls horizontally by a fixed 35 px whatever the size of Delta:
            // wheel up moves left, and wheel down or a zero Delta moves right.
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            if (e.Delta > 0)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 35);
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 35);
            }
            e.Handled = true; //如果為 false, 會導致 Scope 內的 TextBlock.MouseLeftButtonUp 無效
        }

        /// <summary>
        /// The horizontal scrollbar of the app strip is shown only while the pointer is over it.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            this.scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            this.scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
