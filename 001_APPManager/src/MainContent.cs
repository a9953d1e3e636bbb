/*
 * Sets up the main content control the first time it loads, then handles the buttons, lock screen,
 * close and logout, and tray icon of the main window. UserControl_Loaded finds named elements in
 * Prop.MainWindow and stores or subscribes to them. Other handlers depend on those stored
 * references: btn_back, passwordBox_unlock and the tray icon m_notifyIcon. Menu visibility comes
 * from the version type, the TCSystemName prefix and stored on/off settings read through Func with
 * a default; later checks override earlier ones. LockScreen and UnlockScreen are static and use
 * only static state, so they can be called without an instance but rely on Loaded having captured
 * the password box.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using ReadINI;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded again each time the control re-enters the visual tree, so
                // this flag limits the setup to one run. Without it, every event subscription
                // below would be added again and each click would run its handler several times.
                if (!isLoaded)
                {
                    isLoaded = true;

                    #region UI Customization

                    // For the TW version type, the host window's chrome is trimmed: a smaller
                    // minimum width, two grid rows collapsed to zero, and the bottom and status
                    // borders hidden.
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        Application.Current.MainWindow.MinWidth = 510d;

                        Grid grid1 = Prop.MainWindow.FindName("main_grid") as Grid;
                        if (grid1 != null)
                        {
                            // Height and MinHeight are both set to zero, because a row with a
                            // nonzero MinHeight still takes space when its Height is zero.
                            grid1.RowDefinitions[2].Height = new GridLength(0d);
                            grid1.RowDefinitions[2].MinHeight = 0d;
                            grid1.RowDefinitions[3].Height = new GridLength(0d);
                            grid1.RowDefinitions[3].MinHeight = 0d;
                        }

                        Frame frame1 = Prop.MainWindow.FindName("main_frame") as Frame;
                        if (frame1 != null)
                        {
                            frame1.Margin = new Thickness(-2d, 0d, -2d, -2d);
                        }

                        Border border3 = Prop.MainWindow.FindName("border_bottom") as Border;
                        if (border3 != null)
                        {
                            border3.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        Border border1 = Prop.MainWindow.FindName("border_status") as Border;
                        if (border1 != null)
                        {
                            border1.Visibility = System.Windows.Visibility.Collapsed;
                            // StatusBar.self is detached from border_status before it is added to
                            // myGrid2, because a WPF element can have only one parent and adding
                            // it while still attached would throw.
                            border1.Child = null;

                            if (StatusBar.self != null)
                            {
                                StatusBar.self.Margin = new Thickness(0, 0, 0, 0);
                                // Column 0 with a span of 3 makes the moved status bar stretch
                                // across the whole row of myGrid2.
                                Grid.SetColumn(StatusBar.self, 0);
                                Grid.SetColumnSpan(StatusBar.self, 3);

                                myGrid2.Children.Add(StatusBar.self);
                            }
                        }

                        if (MainWindowExpander.self != null)
                        {
                            MainWindowExpander.self.Visibility = System.Windows.Visibility.Visible;
                        }
                    }

                    #endregion
                    // The postfix "4" branch sets up the menus. MainWindowPostfix holds whatever
                    // value it had when Loaded fired; it is only re-read from the common
                    // properties further down in this method.
                    if (MainWindowPostfix == "4")
                    {
                        RestoreWindowSize();

                        if (Common.version_type == Common.VersionType.MCTrader)
                        {
                            // The setting defaults to "0", so this menu item appears only when it
                            // is explicitly enabled; the three items after it appear for this
                            // version type whatever the setting says.
                            if (Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0") == "1")
                            {
                                menuItem_mcgo_setting.Visibility = System.Windows.Visibility.Visible;
                            }

                            separator_mc_command.Visibility = System.Windows.Visibility.Visible;
                            menuItem_mc_alertTopic.Visibility = System.Windows.Visibility.Visible;
                            menuItem_mc_changeHot.Visibility = System.Windows.Visibility.Visible;
                        }

                        // The account group menu is hidden for this version type unless the system
                        // name starts with the given prefix.
                        if (Common.version_type == Common.VersionType.EvviViaOEM &&
                            !TCSystemName.StartsWith("DalneLia"))
                        {
                            menu_account_group.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            menu_account_group.Visibility = System.Windows.Visibility.Collapsed;

                            //替換位置，系統設定移至設定
                            main_menu.Items.Remove(menu_systemSetting);
                            // The item is removed from main_menu before it is added to
                            // menu_setting, because a menu item can belong to only one
                            // ItemsControl.
                            menu_setting.Items.Add(menu_systemSetting);
                        }

                        // Layouts are imported only when the layout menu is enabled; with the
                        // default "0", ImportLayouts is never called.
                        if (Func.GetAppGlobalPermanentData("EnableLayout", "0") == "1")
                        {
                            menu_layout.Visibility = System.Windows.Visibility.Visible;

                            ImportLayouts();
                        }
                        else
                        {
                            menu_layout.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // The default is "1", so the risk setting items stay visible unless the
                        // stored setting says otherwise; a prefix check further down can still
                        // hide the first item.
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "1")
                        {
                            menuItem_risk_setting.Visibility = System.Windows.Visibility.Visible;
                            menuItem_risk_setting2.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_risk_setting.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_risk_setting2.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") == "1")
                        {
                            menu_sliced.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menu_sliced.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1") == "1")
                        {
                            menuItem_invest_setting.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_invest_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0") == "1")
                        {
                            menuItem_adjusted_price_setting.Visibility = System.Windows.Visibility.Visible;
                            // adjustedPriceSetting is created only when this setting is enabled
                            // and is left unassigned here otherwise, so code that uses it must
                            // allow for that.
                            adjustedPriceSetting = new AdjustedPriceSetting();
                        }
                        else
                        {
                            menuItem_adjusted_price_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1") == "1")
                        {
                            menuItem_market_convert_setting.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_market_convert_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // This check runs after the setting check, so TW always hides the market
                        // convert item even when the setting enables it.
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            menuItem_market_convert_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1") == "1")
                        {
                            menuItem_general_setting.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_general_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1") == "1")
                        {
                            menuItem_trade_preference.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_trade_preference.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableRollingPosition", "0") == "1")
                        {
                            menuItem_position_transfer_setting.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            menuItem_position_transfer_setting.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // These prefix checks come after the settings, so they win: an item that a
                        // setting made visible is collapsed again for matching system names.
                        if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                        {
                            menu_connections.Visibility = System.Windows.Visibility.Collapsed;
                            menu_account_group.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_risk_setting.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            separator_mc_command.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = System.Windows.Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (Common.version_type == Common.VersionType.TW)
                        {
                            // For TW, system update and the app store entry move to the second
                            // menus, with the app store placed first in menu_apps2.
                            main_menu.Items.Remove(menu_systemUpdate);
                            main_menu2.Items.Add(menu_systemUpdate);

                            menu_apps.Items.Remove(menu_appstore);
                            if (menu_apps2.Items.Count == 0)
                            {
                                menu_apps2.Items.Add(menu_appstore);
                            }
                            else
                            {
                                menu_apps2.Items.Insert(0, menu_appstore);
                            }
                        }

                        // This check can only hide the account group; it never shows a group that
                        // an earlier check collapsed.
                        if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1") != "1")
                        {
                            menu_account_group.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        // The test menu appears only when a file named DebugMode.txt exists in the
                        // application root, whatever the stored settings say.
                        if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            menu_test.Visibility = System.Windows.Visibility.Visible;
                        }
                    }

                    // The main window elements below are looked up by name and hooked up only if
                    // found, so a window template without one of them just skips that handler.
                    Image image1 = Prop.MainWindow.FindName("image_logo") as Image;
                    if (image1 != null)
                    {
                        image1.MouseLeftButtonUp += image_logo_MouseLeftButtonUp;
                    }

                    Button btn = Prop.MainWindow.FindName("TCM_MainWindowClose") as Button;
                    if (btn != null)
                    {
                        btn.Click += btn_close_Click;
                    }

                    // btn_back is kept in a field so that EnableBackButton can change it later; it
                    // stays null if the window has no such button.
                    btn_back = Prop.MainWindow.FindName("btn_back") as Button;
                    if (btn_back != null)
                    {
                        btn_back.Click += btn_back_Click;
                    }

                    // btn_unlock and passwordBox_unlock are stored for the unlock handlers;
                    // LockScreen clears passwordBox_unlock, so locking before this runs leaves the
                    // box untouched.
                    btn_unlock = Prop.MainWindow.FindName("TCM_btn_unlock") as Button;
                    if (btn_unlock != null)
                    {
                        btn_unlock.Click += btn_unlock_Click;
                    }

                    passwordBox_unlock = Prop.MainWindow.FindName("text_password") as PasswordBox;
                    if (passwordBox_unlock != null)
                    {
                        passwordBox_unlock.KeyDown += passwordBox_lock_KeyDown;
                    }

                    Button btn_logout = Prop.MainWindow.FindName("btn_logout") as Button;
                    if (btn_logout != null)
                    {
                        btn_logout.Click += btn_exit_Click;
                    }

                    Image image_feedback = Prop.MainWindow.FindName("image_feedback") as Image;
                    if (image_feedback != null)
                    {
                        image_feedback.MouseLeftButtonUp += image_feedback_MouseLeftButtonUp;
                    }

                    TextBlock text_feedback = Prop.MainWindow.FindName("text_feedback") as TextBlock;
                    if (text_feedback != null)
                    {
                        text_feedback.MouseLeftButtonUp += text_feedback_MouseLeftButtonUp;
                    }

                    // With ShowApps "0", page 3 is shown. Otherwise page 1 is shown only when the
                    // postfix is not "4", so a postfix "4" window with apps shown gets no ShowPage
                    // call here.
                    if (ShowApps == "0")
                    {
                        ShowPage(3, 1, "", "");
                    }
                    else
                    {
                        if (MainWindowPostfix != "4")
                        {
                            ShowPage(1, 1, "", "");
                        }
                    }

                    #region 應用程式類別群組命令選單
                    // For each category in the comma-separated order, two hidden category headers
                    // are made, one for each of AppList's stack panels; one element cannot sit in
                    // both panels.
                    if (AppList.self != null && AppCategoryOrder != "")
                    {
                        string[] cates = AppCategoryOrder.Split(',');

                        // For example "3,0,5" adds headers for 3 and 5 and skips 0; negative
                        // entries are skipped too.
                        for (int i=0;i< cates.Length;i++)
                        {
                            AppListCategoryItem appListCategoryItem1 = new AppListCategoryItem();
                            AppListCategoryItem appListCategoryItem2 = new AppListCategoryItem();

                            // A non-numeric or empty entry such as in "3,,5" makes int.Parse
                            // throw, and the outer catch logs it, so the title bar hookup further
                            // down is also skipped.
                            if (int.Parse(cates[i])>0)
                            {
                                appListCategoryItem1.cate = cates[i];
                                appListCategoryItem2.cate = cates[i];
                                appListCategoryItem1.text.Text = cates[i];
                                appListCategoryItem2.text.Text = cates[i];
                                appListCategoryItem1.Visibility = System.Windows.Visibility.Collapsed;
                                appListCategoryItem2.Visibility = System.Windows.Visibility.Collapsed;

                                AppList.self.stackPanel1.Children.Add(appListCategoryItem1);
                                AppList.self.stackPanel2.Children.Add(appListCategoryItem2);
                            }
                        }
                    }
                    #endregion

                    try
                    {
                        // Both values are read again from the common properties here, overwriting
                        // the values the branches above were tested against.
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                        //應用程式標題使用自訂Title取代I4F的預設Title
                        if (MainWindowPostfix == "4")
                        {
                            // With postfix "4", the application's own title bar and close button
                            // replace the framework's, so drag and close are wired to this
                            // control's handlers.
                            FrameworkElement borderGrid = Prop.MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                            if (borderGrid != null)
                            {
                                borderGrid.MouseLeftButtonDown += borderGrid_MouseLeftButtonDown;
                            }

                            Button btn_closeSystem = Prop.MainWindow.FindName("btn_closeSystem") as Button;
                            if (btn_closeSystem != null)
                            {
                                btn_closeSystem.Click += btn_closeSystem_Click;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses between hiding the main window and closing the whole system, using the stored
        /// CloseOption: "1" hides, "2" closes and an empty value asks the user.
        /// </summary>
        private void btn_closeSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    // Holding Ctrl while clicking closes the system at once, skipping the stored
                    // option and the prompt.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from btn_closeSystem_Click");
                        CloseSystem(true);
                    }
                    else
                    {
                        //關閉選項
                        //詢問:最小化至系統列+關閉系統
                        string closeOption = Func.GetAppCommonProperty("CloseOption", "").ToString();
                        if (closeOption == "")
                        {
                            // GrayWindow is switched on before the modal dialog and off after it;
                            // ShowDialog blocks until the dialog closes, so both calls bracket its
                            // whole lifetime.
                            GrayWindow(true);
                            CloseOptionWindow closeOptionWindow = new CloseOptionWindow();
                            // The dialog is owned by the main window unless DoNotShowMainWindow is
                            // "1", in which case it has no owner.
                            if (DoNotShowMainWindow != "1")
                                closeOptionWindow.Owner = Application.Current.MainWindow;
                            if (MainWindowPostfix == "4")
                                closeOptionWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            closeOptionWindow.ShowDialog();
                            GrayWindow(false);

                            // If the dialog has no result, closeOption stays empty and neither
                            // branch below runs, so nothing happens.
                            if (closeOptionWindow.DialogResult.HasValue)
                            {
                                if (closeOptionWindow.DialogResult == true)
                                {
                                    // Confirming with neither radio button checked also leaves
                                    // closeOption empty, which likewise does nothing.
                                    if (closeOptionWindow.radioBtn_hide.IsChecked == true)
                                        closeOption = "1";
                                    else if (closeOptionWindow.radioBtn_close.IsChecked == true)
                                        closeOption = "2";

                                    // The choice is stored only when "do not show again" is
                                    // ticked; otherwise it applies to this click only and the
                                    // prompt returns next time. Storing it also sends an update
                                    // notification tagged AppManager_ChangeCloseOption.
                                    if (closeOptionWindow.checkBox_doNotShowAgain.IsChecked == true)
                                    {
                                        Func.SetAppCommonProperty("CloseOption", closeOption);
                                        Func.SendMessage(this, Define.MessageType.NOTIFY_UPDATE, null, "AppManager_ChangeCloseOption");
                                    }
                                }
                                else
                                {
                                    // A false dialog result cancels the close altogether.
                                    return;
                                }
                            }
                        }

                        if (closeOption == "1")
                        {
                            Application.Current.MainWindow.Hide();
                        }
                        else if (closeOption == "2")
                        {
                            CloseSystem(true);
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from btn_closeSystem_Click");
                    CloseSystem(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the FeedbackUrl setting in ShowWebPage over the main window; an unset setting
        /// passes an empty string through unchanged.
        /// </summary>
        private void text_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", ""), false);
        }

        private void image_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", ""), false);
        }

        /// <summary>
        /// Opens the HelpSite1 setting, falling back to the WebSite app property, with the shell's
        /// default handler; an empty result opens nothing.
        /// </summary>
        private void image_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString()).ToString();
                if (url != "")
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);

                // If the shell start throws, the same url is resolved again and passed as an
                // argument to the iexplore executable.
                string url = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString()).ToString();
                if (url != "")
                {
                    System.Diagnostics.Process.Start("iexplore", url);
                }
            }
        }

        /// <summary>
        /// Steps back one level: from the app info page to page 1, or inside SystemSettingPage from
        /// a detail view back to page3 or page4, and then disables the back button.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (Context.Content == AppInfoPage.self)
            {
                ShowPage(1, 1);
            }
            else
            {
                Style style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                // The style is compared by reference with the shared resource, so btn_trade counts
                // as selected only when it uses that exact Style instance.
                if (SystemSettingPage.self.btn_trade.Style == style )
                {
                    SystemSettingPage.self.Context.Content = page3;
                }
                else
                {
                    SystemSettingPage.self.Context.Content = page4;
                }
                EnableBackButton(false);
            }
        }

        /// <summary>
        /// Does nothing when btn_back was not found in the main window during Loaded.
        /// </summary>
        public void EnableBackButton(bool isEnabled)
        {
            try
            {
                if (btn_back != null)
                {
                    btn_back.IsEnabled = isEnabled;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs out, or closes the system when Ctrl is held, after hiding other windows and
        /// cancelling running apps.
        /// </summary>
        public void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While logged in, TCLogInOut and CloseSystem hide these windows themselves, and
                // TCLogInOut shows them again if the logout is not carried out.
                foreach (Window myobj in Application.Current.Windows)
                {
                    if (myobj != Application.Current.MainWindow && !islogined)
                    {
                        myobj.Hide();
                    }
                }

                // As with the close button, holding Ctrl skips logout and closes the system
                // directly.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from btn_exit_Click");
                    CloseSystem(true);
                }
                else
                {
                    // In these modes, every app entry with a visible and enabled cancel button is
                    // cancelled first, so apps are stopped before the logout starts.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        //先結束完所有應用程式
                        foreach (AppListItemSmall appListItemSmall in list_appListItemSmall)
                        {
                            if (appListItemSmall.btn_cancel.Visibility == Visibility.Visible && appListItemSmall.btn_cancel.IsEnabled == true)
                                appListItemSmall.btn_cancel_Click(null, null);
                        }
                    }

                    TCLogInOut(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void passwordBox_lock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // In WPF Key.Enter and Key.Return have the same value, so both tests match the
                // same key; pressing it runs the unlock check as if the button were clicked.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    btn_unlock_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlocks the screen when the typed password matches the stored LockPassword, or at once
        /// when no lock password is stored.
        /// </summary>
        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string lockPassword = Func.GetAppPermanentData("LockPassword", "");
                // With no stored password, or no password box found during Loaded, the screen
                // unlocks without any check.
                if (lockPassword != "" && passwordBox_unlock != null)
                {
                    string password = passwordBox_unlock.Password;
                    MD5 md5 = MD5.Create();
                    byte[] data = Encoding.UTF8.GetBytes(password);
                    // The typed text is UTF-8 encoded, MD5 hashed and Base64 encoded, then
                    // compared as a string with the stored value, so LockPassword must be stored
                    // in that same form.
                    string hash = Convert.ToBase64String(md5.ComputeHash(data));

                    if (hash == lockPassword)
                    {
                        object result = null;
                        memberAPI.DoSomething(30, 0, "", ref result);
                        UnlockScreen();
                    }
                    else
                    {
                        // A wrong password only clears the box; the lock overlay stays up and
                        // there is no attempt limit.
                        passwordBox_unlock.Password = "";
                    }
                }
                else
                {
                    UnlockScreen();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the lock overlay on the main window, clears the password box and reduces the tray
        /// menu to its unlock and close items.
        /// </summary>
        public static void LockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[LockScreen] start");

                Image image_unlock = Prop.MainWindow.FindName("image_unlock") as Image;
                // The unlock image is loaded from the common images folder only the first time;
                // later locks reuse the Source already set.
                if (image_unlock != null && image_unlock.Source == null)
                {
                    image_unlock.Source = Func.GetImageFromFile(Application.Current, Prop.CommonComPath +
                                                    "Images\\unlocked.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }

                Border LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Visible;
                }

                Grid LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Visible;
                }

                if (passwordBox_unlock != null)
                {
                    passwordBox_unlock.Password = "";
                }

                if (m_notifyIcon != null && m_notifyIcon.ContextMenu != null)
                {
                    // Only tray items with a Tag are changed: those tagged "unlock" or "close" are
                    // shown and all other tagged items are hidden. Untagged items keep their
                    // current visibility.
                    foreach (System.Windows.Forms.ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() != "unlock" && item.Tag.ToString() != "close")
                                item.Visible = false;
                            else
                                item.Visible = true;
                        }
                    }
                }

                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    // The whole tray context menu strip is then disabled as well.
                    m_notifyIcon.ContextMenuStrip.Enabled = false;
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[LockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses LockScreen: hides the overlay, shows every tagged tray item except "unlock",
        /// and enables the context menu strip again.
        /// </summary>
        public static void UnlockScreen()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[UnlockScreen] start");

                Border LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Collapsed;
                }

                Grid LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Collapsed;
                }

                if (m_notifyIcon != null && m_notifyIcon.ContextMenu != null)
                {
                    foreach (System.Windows.Forms.ToolStripMenuItem item in m_notifyIcon.ContextMenuStrip.Items)
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == "unlock")
                                item.Visible = false;
                            else
                                item.Visible = true;
                        }
                    }
                }

                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    m_notifyIcon.ContextMenuStrip.Enabled = true;
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[UnlockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Reopens the apps listed in OpenAppList.txt, one app per line, when no default layout is
        /// set, then deletes the list.
        /// </summary>
        private void RestoreOpenApps()
        {
            try
            {
                string OpenAppListPath = Prop.AppUsersRootPath + "OpenAppList.txt";
                if (File.Exists(OpenAppListPath))
                {
                    string defaultLayout = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                    // The default layout is looked up in the common properties first and in the
                    // global settings second; if either is set, the listed apps are not started.
                    if (defaultLayout == "")
                        defaultLayout = Func.GetAppGlobalPermanentData("DefaultLayout", "");

                    if (defaultLayout == "")
                    {
                        StreamReader file = new StreamReader(OpenAppListPath);
                        string line;
                        // Each line goes to ExecuteApp as the first argument with every other
                        // argument empty, in file order; a blank line is passed as an empty
                        // string.
                        while ((line = file.ReadLine()) != null)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[RestoreOpenApps] ExecuteApp " + line);
                            ExecuteApp(line, "", "", "", "");
                        }
                        file.Close();
                    }

                    // The list is deleted whether or not the apps were started, so it is used at
                    // most once. If anything above throws, the catch skips the delete and the file
                    // remains.
                    File.Delete(OpenAppListPath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void m_notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Only a left click brings the main window back; other buttons are left to the
                // tray icon's own context menu.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[m_notifyIcon_MouseClick] show MainWindow");
                    ShowMainWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void m_notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }


        /// <summary>
        /// Reads the Windows per-user MenuDropAlignment setting as a string, returning "0" when the
        /// key is missing (GetValue returns null) or the read fails.
        /// </summary>
        private string GetMenuDropAlignment()
        {
            try
            {
                object result = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", "MenuDropAlignment", "0");
                if (result == null)
                    return "0";
                return result.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                return "0";
            }
        }

        /// <summary>
        /// Adds the SIM suffix to TCSystemName when needed and, for administrators, records the
        /// location of TCoreRelease\TCore.exe in the registry under that name.
        /// </summary>
        private static void RegisterTCoreKey()
        {
            try
            {
                // EndsWith keeps the suffix from being added twice on repeated calls, e.g. "ABC"
                // becomes "ABC_SIM" once. The static TCSystemName is changed here even when the
                // registry write below is skipped.
                if (SessionType == "SIM" && !TCSystemName.EndsWith("_SIM"))
                    TCSystemName += "_SIM";
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights, so the registration
                // is attempted only when IsInRole_Administrator is true.
                if (IsInRole_Administrator)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[RegisterTCoreKey] TCSystemName=" + TCSystemName);
                    if (TCSystemName != "")
                    {
                        string tcore_path = Prop.AppRootPath + "TCoreRelease\\TCore.exe";
                        Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[RegisterTCoreKey] 1 tcore_path = " + tcore_path);
                        // If the executable is not under Prop.AppRootPath, the process's base
                        // directory is tried; if it is missing there too, only a log entry is
                        // written.
                        if (!File.Exists(tcore_path))
                        {
                            tcore_path = AppDomain.CurrentDomain.BaseDirectory + "TCoreRelease\\TCore.exe";
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[RegisterTCoreKey] 2 tcore_path = " + tcore_path);
                        }
                        if (File.Exists(tcore_path))
                        {
                            // The path is stored as the value named TCore in a subkey named after
                            // TCSystemName, overwriting any earlier value for that name.
                            Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCSystemName, "TCore", tcore_path);
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[RegisterTCoreKey] TCore path register Key=" + TCSystemName + " Value=" + tcore_path);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[RegisterTCoreKey] TCore.exe not exist " + tcore_path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
