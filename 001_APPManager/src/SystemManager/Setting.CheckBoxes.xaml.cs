/*
 * Handles the settings panel's checkbox, combo box and button events, saving each choice with
 * Func.SetAppCommonProperty or Func.SetAppPermanentData and keeping dependent checkboxes in step.
 * The remember-ID, remember-password and auto-login handlers form a chain. Ticking a later box
 * also ticks the earlier ones and stores the current login from Common. Unticking an earlier box
 * clears stored credentials and unticks the later ones. OnFrameworkMessageEx lets the framework
 * make the panel reload those boxes, the close option or the cache path. The static members
 * restore order-alert settings and reconnect the trade API on worker threads, retrying until it
 * connects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class Setting : UserControl
    {
        /// <summary>
        /// On confirmation, deletes the sibling directories of Prop.AppUsersRootPath whose names
        /// match the Tag of a checked box. All names are collected before any deletion starts. A
        /// checked box with a null Tag therefore throws into the outer catch, and nothing is
        /// deleted.
        /// </summary>
        private void btn_clearUserData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is created before the owner try block, so the fallback catch can
                // still adjust it and show it.
                ClearUsersDataWindow window = new ClearUsersDataWindow();
                try
                {
                    // Owner setup has its own try block. If assigning an owner throws, the dialog
                    // still opens as a standalone window that is centred on screen, appears in the
                    // taskbar and has its own title.
                    window.Owner = Application.Current.MainWindow;
                    // When MainWindowPostfix is "4", the dialog is centred on screen. The
                    // all-settings window replaces the main window as owner when it exists.
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (MainContent.allSettingWin != null)
                        {
                            window.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    window.ShowInTaskbar = true;
                    // The fallback title joins the App.LoginWindowTitle resource (looked up with
                    // the App.Name resource as its second argument) and the global postfix stored
                    // for the current Prop.AppCulture.
                    window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                window.ShowDialog();
                // DialogResult is a nullable bool. Only an explicit true goes on to delete; false
                // or null from closing the window does nothing.
                if (window.DialogResult == true)
                {
                    // Each checked box contributes its Tag text as a directory name. If nothing is
                    // checked, the list stays empty and the loop below deletes nothing.
                    List<string> list_dirs = new List<string>();
                    foreach (System.Windows.Controls.CheckBox cx in window.list_checkBox)
                    {
                        if (cx.IsChecked == true)
                        {
                            list_dirs.Add(cx.Tag.ToString());
                        }
                    }
                    string users_root_dir = Prop.AppUsersRootPath;
                    // A missing users root skips deletion entirely, even when boxes were checked.
                    if (System.IO.Directory.Exists(users_root_dir))
                    {
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(users_root_dir);
                        // The parent of the users root is enumerated, so the users root itself and
                        // its siblings are the candidates. For example, with root X\Apps\Main and
                        // siblings B and C under X\Apps, checking only B deletes only X\Apps\B.
                        string[] dirs = System.IO.Directory.GetDirectories(di.Parent.FullName);
                        for (int x = 0; x < dirs.Length; x++)
                        {
                            // Each directory has its own try block, so a directory that fails to
                            // delete is logged and the remaining ones are still processed.
                            try
                            {
                                System.IO.DirectoryInfo di2 = new System.IO.DirectoryInfo(dirs[x]);
                                // A directory named Prop.AppID is always skipped, even if its box
                                // was checked.
                                if (di2.Name != Prop.AppID && list_dirs.Contains(di2.Name))
                                {
                                    MainContent.DeleteDirectory(di2.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Remember-ID box. Ticking it saves the flag and Common.id. Unticking it removes
        /// everything that depends on a remembered ID: the password flag, both stored password
        /// forms, the ID and auto-login.
        /// </summary>
        private void CheckBox_saveid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_saveid.IsChecked == true)
                {
                    Func.SetAppCommonProperty("RememberID", "1", false);
                    Func.SetAppCommonProperty("MemberID", Common.id, false);
                }
                else
                {
                    // The password and auto-login settings are cleared here along with the ID,
                    // because those options only make sense when an ID is remembered.
                    Func.SetAppCommonProperty("RememberPwd", "0", false);
                    Func.SetAppCommonProperty("RememberID", "0", false);
                    Func.SetAppCommonProperty("MemberPwd", "", false);
                    Func.SetAppCommonProperty("MemberPwd2", "", false);
                    Func.SetAppCommonProperty("MemberID", "", false);

                    Func.SetAppCommonProperty("AutoLogin", "0", false);
                    // Setting IsChecked in code raises Checked and Unchecked but not Click, so the
                    // other boxes' handlers do not run. Their stored values were already cleared
                    // above.
                    checkBox_autologin.IsChecked = false;
                    checkBox_savepwd.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Remember-password box. Ticking it turns on remember-ID (both the flag and the box) and
        /// saves the login identity and password values from Common. Unticking it clears the
        /// remember flags, both password forms and auto-login, and unticks the auto-login box.
        /// </summary>
        private void checkBox_savepwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_savepwd.IsChecked == true)
                {
                    Func.SetAppCommonProperty("RememberPwd", "1", false);
                    Func.SetAppCommonProperty("RememberID", "1", false);
                    // The identity writes have their own try block with an empty catch. If one
                    // fails, for example when the MobileSection index is out of range for
                    // Common.list_mobile_section, the remaining identity writes are skipped but
                    // the password values below are still saved.
                    try
                    {
                        Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString(), false);
                        // loginType 0 saves Common.id with an empty MobileSection. loginType 1
                        // saves Common.loginData.Id and the section text found by index. Any other
                        // loginType writes only LoginMCPRO.
                        if (Common.loginType == 0)
                        {
                            Func.SetAppCommonProperty("LoginType", "0", false);
                            Func.SetAppCommonProperty("MemberID", Common.id, false);
                            Func.SetAppCommonProperty("MobileSection", "", false);
                        }
                        else if (Common.loginType == 1)
                        {
                            Func.SetAppCommonProperty("LoginType", "1", false);
                            Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false);
                            // The section is saved as the text taken from
                            // Common.list_mobile_section, looked up by the index stored in
                            // Common.loginData.MobileSection.
                            Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection], false);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    checkBox_saveid.IsChecked = true;
                    // MemberPwd holds Common.pwd_md5 unchanged. MemberPwd2 gets Common.pwd_ice
                    // with the "ice:" prefix, so a value v is saved as "ice:v".
                    Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5, false);
                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice, false);
                    Func.SetAppCommonProperty("TACServerName", Common.tac_server_name, false);
                }
                else
                {
                    Func.SetAppCommonProperty("RememberPwd", "0", false);
                    Func.SetAppCommonProperty("RememberID", "0", false);
                    Func.SetAppCommonProperty("MemberPwd", "", false);
                    Func.SetAppCommonProperty("MemberPwd2", "", false);
                    Func.SetAppCommonProperty("AutoLogin", "0", false);
                    checkBox_autologin.IsChecked = false;
                }
                // This runs after either branch. When Common.LoginMCPRO is 2, the ID and both
                // password values are blanked even if the box was just ticked, while the Remember
                // flags written above stay as set.
                if (Common.LoginMCPRO == 2)
                {
                    Func.SetAppCommonProperty("MemberID", "", false);
                    Func.SetAppCommonProperty("MemberPwd", "", false);
                    Func.SetAppCommonProperty("MemberPwd2", "", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Auto-login box. Ticking it implies remember-password and remember-ID, so it sets all
        /// three flags, ticks the password box and saves the same identity and password values as
        /// the password handler. Unticking it only turns AutoLogin off and keeps any remembered
        /// credentials.
        /// </summary>
        private void checkBox_autologin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_autologin.IsChecked == true)
                {
                    Func.SetAppCommonProperty("AutoLogin", "1", false);
                    Func.SetAppCommonProperty("RememberPwd", "1", false);
                    Func.SetAppCommonProperty("RememberID", "1", false);
                    // Ticking the password box in code does not run checkBox_savepwd_Click. This
                    // handler therefore repeats the same writes itself, and a change to either
                    // handler should be made in the other as well.
                    checkBox_savepwd.IsChecked = true;
                    try
                    {
                        Func.SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString(), false);
                        if (Common.loginType == 0)
                        {
                            Func.SetAppCommonProperty("LoginType", "0", false);
                            Func.SetAppCommonProperty("MemberID", Common.id, false);
                            Func.SetAppCommonProperty("MobileSection", "", false);
                        }
                        else if (Common.loginType == 1)
                        {
                            Func.SetAppCommonProperty("LoginType", "1", false);
                            Func.SetAppCommonProperty("MemberID", Common.loginData.Id, false);
                            Func.SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection], false);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    Func.SetAppCommonProperty("MemberPwd", Common.pwd_md5, false);
                    Func.SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice, false);
                    Func.SetAppCommonProperty("TACServerName", Common.tac_server_name, false);
                }
                else
                {
                    // The password and ID boxes are left as they are. Auto-login can be turned off
                    // on its own without forgetting credentials.
                    Func.SetAppCommonProperty("AutoLogin", "0", false);
                }
                if (Common.LoginMCPRO == 2)
                {
                    Func.SetAppCommonProperty("MemberID", "", false);
                    Func.SetAppCommonProperty("MemberPwd", "", false);
                    Func.SetAppCommonProperty("MemberPwd2", "", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clear-cache button. It asks for confirmation in a DialogWindow. On confirmation it makes
        /// a member API call and publishes the REMOVEHISTORYCACHE topic with strParam ALL. Each
        /// call is logged with its exact arguments.
        /// </summary>
        private void btn_clearData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow win = new DialogWindow(28, true, "", "");
                try
                {
                    // A candidate owner is used only when it IsLoaded. Otherwise the dialog stays
                    // without that owner and the fallback catch below is not needed.
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            win.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    win.ShowInTaskbar = true;
                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                win.ShowDialog();
                // GrayWindow(false) runs once ShowDialog returns, whatever the dialog result,
                // before the result is checked.
                MainContent.GrayWindow(false);
                if (win.DialogResult == true)
                {
                    MainContent.memberAPI.DoSomething(100, 1, "");
                    Func.SystemLogger(Define.LogStatus.Debug, this, "DoSomething FuncType=100 Param1=1");
                    MainContent.memberAPI.TopicPublish("REMOVEHISTORYCACHE", 0, "ALL");
                    Func.SystemLogger(Define.LogStatus.Debug, this, "TopicPublish strTopic=REMOVEHISTORYCACHE lParam=0 strParam=ALL");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Maps the combo box index to the stored SystemAlertMessage code. Index 0 stores "1" and
        /// index 1 stores "2". Any other index, including -1 when nothing is selected, stores "0".
        /// </summary>
        private void comboBox_systemMsgNotify_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_systemMsgNotify.SelectedIndex == 0)
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "1", false);
                }
                else if (comboBox_systemMsgNotify.SelectedIndex == 1)
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "2", false);
                }
                else
                {
                    Func.SetAppCommonProperty("SystemAlertMessage", "0", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves SystemUpdateAlertMessage as "1" only when IsChecked is true. Unchecked and
        /// indeterminate (null) both save "0".
        /// </summary>
        private void checkBox21_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox21.IsChecked == true)
                {
                    Func.SetAppCommonProperty("SystemUpdateAlertMessage", "1", false);
                }
                else
                {
                    Func.SetAppCommonProperty("SystemUpdateAlertMessage", "0", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves AppUpdateAlertMessage as "1" only when IsChecked is true. Unchecked and
        /// indeterminate (null) both save "0".
        /// </summary>
        private void checkBox11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox11.IsChecked == true)
                {
                    Func.SetAppCommonProperty("AppUpdateAlertMessage", "1", false);
                }
                else
                {
                    Func.SetAppCommonProperty("AppUpdateAlertMessage", "0", false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Lock timeout spinner. The minutes are saved as text under LockMinute, then DoLock runs
        /// once the stored value is current.
        /// </summary>
        private void intUpDown_min_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // A cleared spinner is put back to 10, so the Value.Value read below always has a
                // value and never throws.
                if (intUpDown_min.Value == null)
                {
                    intUpDown_min.Value = 10;
                }
                int num = intUpDown_min.Value.Value;
                Func.GetAppPermanentData("LockPassword", "");
                Func.SetAppPermanentData("LockMinute", num.ToString());
                MainContent.self.DoLock();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Set-password button. On confirmation, text_password shows a fixed mask, the password is
        /// saved as a hash, the current minutes (10 if the spinner is empty) are saved, and DoLock
        /// runs. The plain password is never written to storage here.
        /// </summary>
        private void btn_setPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPasswordWindow win = new SetPasswordWindow();
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
                if (win.DialogResult == true)
                {
                    text_password.Foreground = System.Windows.Media.Brushes.Black;
                    text_password.Text = "●●●●●●●●●●";
                    string password = win.text_password1.Password;
                    System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
                    byte[] bs = System.Text.Encoding.UTF8.GetBytes(password);
                    // The password's UTF-8 bytes are hashed with MD5. The 16-byte hash always
                    // Base64-encodes to 24 characters ending in "==", so every stored LockPassword
                    // has that length whatever the password length.
                    password = Convert.ToBase64String(md.ComputeHash(bs));
                    Func.SetAppPermanentData("LockPassword", password);
                    if (intUpDown_min.Value == null)
                    {
                        intUpDown_min.Value = 10;
                    }
                    int num = intUpDown_min.Value.Value;
                    Func.SetAppPermanentData("LockMinute", num.ToString());
                    MainContent.self.DoLock();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Lock box. It saves LockEnable as "1" or "0" and shows or collapses the minutes and
        /// password rows together with their borders and separator lines. DoLock is called in both
        /// branches after the flag is written.
        /// </summary>
        private void checkBox_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_lock.IsChecked == true)
                {
                    Func.SetAppPermanentData("LockEnable", "1");
                    grid_min.Visibility = Visibility.Visible;
                    border_min.Visibility = Visibility.Visible;
                    grid_pwd.Visibility = Visibility.Visible;
                    border_pwd.Visibility = Visibility.Visible;
                    line_min.Visibility = Visibility.Visible;
                    line_pwd.Visibility = Visibility.Visible;
                    MainContent.self.DoLock();
                }
                else
                {
                    Func.SetAppPermanentData("LockEnable", "0");
                    grid_min.Visibility = Visibility.Collapsed;
                    border_min.Visibility = Visibility.Collapsed;
                    grid_pwd.Visibility = Visibility.Collapsed;
                    border_pwd.Visibility = Visibility.Collapsed;
                    line_min.Visibility = Visibility.Collapsed;
                    line_pwd.Visibility = Visibility.Collapsed;
                    MainContent.self.DoLock();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves the three box states in MainContent and packs them into a three-digit string in
        /// the order ID, password, auto-login, which is then passed as an int. For example, ID and
        /// password ticked with auto-login unticked gives "110", which becomes 110. All unticked
        /// gives "000", which becomes 0, because leading zeros are lost in the number.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.RememberID = (checkBox4.IsChecked == true ? "1" : "0");
                MainContent.RememberPassword = (checkBox5.IsChecked == true ? "1" : "0");
                MainContent.AutoLogin = (checkBox6.IsChecked == true ? "1" : "0");
                string strParam = MainContent.RememberID + MainContent.RememberPassword + MainContent.AutoLogin;
                MainContent.memberAPI.DoSomething(20, int.Parse(strParam), "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reloads the three login boxes from stored properties. A flag of "1" ticks its box only
        /// when a stored ID exists; if the ID is empty, the box keeps its current state. Any other
        /// flag value unticks the box.
        /// </summary>
        private void UpdateRememberPwdAndAutoLoginCheckStatus()
        {
            try
            {
                // Common.loginData.Id is overwritten with the stored ID, or empty if there is
                // none. The save handlers read this value when loginType is 1.
                Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();
                if (Func.GetAppCommonProperty("RememberID", "0").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_saveid.IsChecked = true;
                    }
                }
                else
                {
                    checkBox_saveid.IsChecked = false;
                }
                if (Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_savepwd.IsChecked = true;
                    }
                }
                else
                {
                    checkBox_savepwd.IsChecked = false;
                }
                // AutoLogin is read with an empty default instead of "0". Both an empty value and
                // a missing value fall into the untick branch.
                if (Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
                {
                    if (Common.loginData.Id != "")
                    {
                        checkBox_autologin.IsChecked = true;
                    }
                }
                else
                {
                    checkBox_autologin.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Review-version box. The stored OnlyRelease value is the inverse of the box: ticked saves
        /// "0" and sets isReviewVersion, unticked saves "1" and clears it. When ticking, the dialog
        /// is shown first, and its result is not checked before saving.
        /// </summary>
        private void checkBox2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox2.IsChecked == true)
                {
                    DialogWindow win = new DialogWindow(26, true, "", "");
                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                            {
                                win.Owner = MainContent.allSettingWin;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    win.ShowDialog();
                    // This runs after the modal dialog closes, so the setting changes only once
                    // the user has dismissed the dialog.
                    Func.SetAppCommonProperty("OnlyRelease", "0", false);
                    MainContent.isReviewVersion = true;
                }
                else
                {
                    Func.SetAppCommonProperty("OnlyRelease", "1", false);
                    MainContent.isReviewVersion = false;
                }
                // The debug line logs the global UpdateReview value next to the OnlyRelease value
                // read back after the write.
                Func.SystemLogger(Define.LogStatus.Debug, null, "10 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0", false) + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Auto-run box. Changes are applied only when MainContent.IsInRole_Administrator is true.
        /// Otherwise nothing is stored, even though the box has visibly changed.
        /// </summary>
        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox1.IsChecked == true)
                {
                    if (MainContent.IsInRole_Administrator)
                    {
                        Func.SetAppCommonProperty("AutoRun", "1", false);
                        // A value named Prop.AppID under the current user's Run key is set to the
                        // executable path. The path is built by simple concatenation, so
                        // Prop.AppRootPath must end with a separator: for example, "C:\App\" and
                        // process name "Mgr" give "C:\App\Mgr.exe".
                        string key = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run";
                        string subKey = Prop.AppID;
                        Microsoft.Win32.Registry.SetValue(key, subKey, Prop.AppRootPath + System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe");
                    }
                }
                else if (MainContent.IsInRole_Administrator)
                {
                    Func.SetAppCommonProperty("AutoRun", "0", false);
                    // Unticking writes an empty string to the Run value instead of deleting it.
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", Prop.AppID, "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Routes framework messages by the text of Group; MsgType and MsgData are not read. A null
        /// Group throws on ToString, and the exception is logged by the catch below.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus")
                {
                    UpdateRememberPwdAndAutoLoginCheckStatus();
                    return;
                }
                // Close option. All three boxes are cleared first, then one is ticked:
                // checkBox_closeOption_hide for "1", checkBox_closeOption_close for "2", or
                // checkBox_closeOption_ask for an empty value. Any other stored value leaves all
                // three unticked.
                if (Group.ToString() == "AppManager_ChangeCloseOption")
                {
                    checkBox_closeOption_hide.IsChecked = false;
                    checkBox_closeOption_close.IsChecked = false;
                    checkBox_closeOption_ask.IsChecked = false;
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "1")
                    {
                        checkBox_closeOption_hide.IsChecked = true;
                        return;
                    }
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "2")
                    {
                        checkBox_closeOption_close.IsChecked = true;
                        return;
                    }
                    if (Func.GetAppCommonProperty("CloseOption", "").ToString() == "")
                    {
                        checkBox_closeOption_ask.IsChecked = true;
                        return;
                    }
                }
                else if (Group.ToString() == "AppManager_SetHistoryDataPath")
                {
                    SetHistoryDataPath();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// When a history data path is set, it is shown in parentheses and its grid is enabled. An
        /// empty path disables the grid and leaves the previous text as it was.
        /// </summary>
        private void SetHistoryDataPath()
        {
            try
            {
                if (MainContent.History_DataPath != "")
                {
                    textBlock_cachePath.Text = "(" + MainContent.History_DataPath + ")";
                    grid_cachePath.IsEnabled = true;
                }
                else
                {
                    grid_cachePath.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static method. Reloads the order-status alert settings from common properties into the
        /// class's static fields, logs every value, then calls SetOrderStatusAlert so it reads the
        /// reloaded fields. Flags default to "0" and the two timeouts default to 3.
        /// </summary>
        public static void RestoreOrderStatusAlert()
        {
            try
            {
                AlertAllCum = Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                AlertAllCumSound = Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();
                AlertOrderFail = Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();
                AlertOrderSuccess = Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();
                AlertOrderNoResponse = Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();
                AlertOrderNoResponseTime = 3;
                // TryParse always overwrites the field. A stored "5" gives 5, while non-numeric
                // text such as "abc" gives 0, not the preset 3.
                int.TryParse(Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);
                AlertMarketNoResponse = Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();
                AlertMarketNoResponseTime = 3;
                int.TryParse(Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);
                Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[RestoreOrderStatusAlert] AlertAllCum=" + AlertAllCum + " AlertPartCum=" + AlertPartCum + " AlertOrderFail=" + AlertOrderFail + " AlertOrderSuccess=" + AlertOrderSuccess + " AlertOrderNoResponse=" + AlertOrderNoResponse + " AlertMarketNoResponse=" + AlertMarketNoResponse + " AlertOrderNoResponseTime=" + AlertOrderNoResponseTime.ToString() + " AlertMarketNoResponseTime=" + AlertMarketNoResponseTime.ToString() + " AlertAllCumSound=" + AlertAllCumSound + " AlertOrderFailSound=" + AlertOrderFailSound + " AlertOrderSuccessSound=" + AlertOrderSuccessSound);
                // SetOrderStatusAlert is called after every field is assigned. If any property
                // read throws first, it is skipped and the catch logs the error.
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Static method. Makes sure MainContent.TradeAdvAPI exists, then on a new thread
        /// disconnects, sets properties and reconnects. A non-zero error code leads to a one-second
        /// wait and a recursive call, which starts a fresh thread, so attempts repeat until one
        /// reports 0. After a successful connection, OrderStatusAlert("1") is dispatched to the UI
        /// thread.
        /// </summary>
        public static void TradeAdvAPIConnect()
        {
            Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect]");
            if (MainContent.TradeAdvAPI == null)
            {
                MainContent.TradeAdvAPI = new TCTradeAdvAPILib.TradeAdvAPI();
            }
            System.Threading.Thread thread = new System.Threading.Thread(delegate ()
            {
                try
                {
                    short errCode = 0;
                    string errDesc = "";
                    // Invoke blocks the worker until the UI thread has run all three API calls. As
                    // a result, errCode and errDesc already hold the ReConnect results when they
                    // are logged below.
                    Application.Current.Dispatcher.Invoke((System.Action)delegate ()
                    {
                        MainContent.tradeAdvAPI.DisConnect();
                        MainContent.tradeAdvAPI.SetProperties(1, 1, 0, 0);
                        MainContent.tradeAdvAPI.ReConnect(out errCode, out errDesc);
                    });
                    Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect] errCode=" + errCode.ToString() + " errDesc=" + errDesc);
                    if (errCode != 0)
                    {
                        Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect] errCode != 0");
                        // The Sleep runs on the worker thread, so the UI thread stays free between
                        // reconnect attempts.
                        System.Threading.Thread.Sleep(1000);
                        TradeAdvAPIConnect();
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect] errCode == 0");
                        // OrderStatusAlert is dispatched from a separate short-lived thread, but
                        // it still runs on the UI thread through the dispatcher.
                        System.Threading.Thread thread2 = new System.Threading.Thread(() =>
                        {
                            Application.Current.Dispatcher.Invoke((System.Action)delegate ()
                            {
                                MainContent.self.OrderStatusAlert("1");
                            });
                        });
                        thread2.Start();
                    }
                }
                catch (Exception ex2)
                {
                    // Exceptions from the API calls are passed out of Invoke and logged here,
                    // which ends that retry chain without another attempt.
                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex2.Message + Environment.NewLine + ex2.StackTrace);
                }
            });
            thread.Start();
        }
    }
}
