/*
 * Applies a pending update and handles every way the application closes or hides. DoSystemUpdate
 * edits update.xml under Common._readerWriterLock_updateXml. If CheckAliveOrderFromTCore agrees,
 * it then stops the Apps and TCore processes, starts an updater executable and kills its own
 * process. The close button reads or asks for a CloseOption, then either hides the main window or
 * calls CloseSystem. CloseSystem confirms with dialogs, may defer to CheckMCRunning, and ends by
 * stopping Apps and TCore and killing itself. MainWindow_Closing turns the window's own close into
 * a hide, and ShowMainWindow brings the window back or resets login state depending on login_id.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so it works only through static members. On success the current process is
        /// killed, so nothing after a successful call runs. It returns normally when DebugMode.txt
        /// exists, update.xml is absent, CheckAliveOrderFromTCore declines, a KillProcess call
        /// returns false, or the updater cannot be started. Exceptions are caught and logged.
        /// </summary>
        public static void DoSystemUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] start");
                // The mere presence of DebugMode.txt in the application root, whatever it
                // contains, skips the whole update step.
                if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                    return;

                // update.xml may hold plain or AES-encrypted XML. update_decrypt.xml is a
                // plaintext working copy that is created by decryption and deleted after
                // re-encryption.
                string updateFilePath_encrypt = Prop.AppRootPath + "update.xml";
                string updateFilePath_decrypt = Prop.AppRootPath + "update_decrypt.xml";

                if (!System.IO.File.Exists(updateFilePath_encrypt))
                    return;

                // A timeout of -1 waits indefinitely for the writer lock. The lock is released
                // after the save below, or in the outer catch if an exception escapes first.
                Common._readerWriterLock_updateXml.AcquireWriterLock(-1);

                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, Load does not resolve external entities or DTDs
                // referenced by the file.
                doc.XmlResolver = null;

                // Only the first line decides the format. An empty file makes lines[0] throw,
                // which lands in the outer catch; that catch releases the lock and logs the error.
                List<string> lines = File.ReadLines(updateFilePath_encrypt).ToList<string>();
                // The test trims the line and ignores case, so a first line of "  <ROOT>" counts
                // as plain XML. A first line holding only an XML declaration, with <root> on the
                // next line, is treated as encrypted and handed to AesDecryptFile.
                if (lines[0].Trim().ToLower().Contains("<root>"))
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is decrypt file");
                    doc.Load(updateFilePath_encrypt);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is encrypt file");
                    // The decrypted text goes to update_decrypt.xml, and the existence of that
                    // file later decides that the result is re-encrypted on save.
                    Common.AesDecryptFile(updateFilePath_encrypt, updateFilePath_decrypt, Common.cryptoKey);
                    doc.Load(updateFilePath_decrypt);
                }

                // Each <property> element anywhere in the document is read positionally: the first
                // attribute is taken as the key and the second as the value, whatever their names.
                XmlNodeList propNodes = doc.SelectNodes("//property");
                bool needUpdate = false;
                bool containAppManagerName = false;

                foreach (XmlNode node in propNodes)
                {
                    XmlAttributeCollection attrs = node.Attributes;
                    // Every NeedUpdate entry is set to "1". The flag also records that one exists,
                    // so no second entry is appended below.
                    if (attrs[0].Value == "NeedUpdate")
                    {
                        needUpdate = true;
                        attrs[1].Value = "1";
                    }
                    else if (attrs[0].Value == "TCoreCurrVer")
                    {
                        string TCoreCurrVer = attrs[1].Value;
                    }
                    else if (attrs[0].Value == "TCoreNewVer")
                    {
                        string TCoreNewVer = attrs[1].Value;
                    }
                    else if (attrs[0].Value == "AppManagerName")
                    {
                        containAppManagerName = true;
                        // An existing AppManagerName entry is overwritten with the current
                        // App.Name resource, which defaults to "APP Manager".
                        attrs[1].Value = Func.GetResource("App.Name", "APP Manager").ToString();
                    }
                }

                // When no NeedUpdate property was found, <property key="NeedUpdate" value="1"/> is
                // appended under the first <root> element. Key comes before value, so the
                // positional matching above finds it on the next run.
                if (!needUpdate)
                {
                    XmlAttribute attrNeedUpdateKey = doc.CreateAttribute("key");
                    attrNeedUpdateKey.Value = "NeedUpdate";

                    XmlAttribute attrNeedUpdateValue = doc.CreateAttribute("value");
                    attrNeedUpdateValue.Value = "1";

                    XmlNode propRoot = doc.SelectSingleNode("//root");
                    XmlNode propElement = doc.CreateNode(XmlNodeType.Element, "property", null);
                    propElement.Attributes.Append(attrNeedUpdateKey);
                    propElement.Attributes.Append(attrNeedUpdateValue);
                    propRoot.AppendChild(propElement);
                }

                // Same append for AppManagerName, again with key first and value second.
                if (!containAppManagerName)
                {
                    XmlAttribute attrNeedUpdateKey = doc.CreateAttribute("key");
                    attrNeedUpdateKey.Value = "AppManagerName";

                    XmlAttribute attrNeedUpdateValue = doc.CreateAttribute("value");
                    attrNeedUpdateValue.Value = Func.GetResource("App.Name", "APP Manager").ToString();

                    XmlNode propRoot = doc.SelectSingleNode("//root");
                    XmlNode propElement = doc.CreateNode(XmlNodeType.Element, "property", null);
                    propElement.Attributes.Append(attrNeedUpdateKey);
                    propElement.Attributes.Append(attrNeedUpdateValue);
                    propRoot.AppendChild(propElement);
                }
                // Save and encryption failures are swallowed, so execution still reaches the lock
                // release below.
                try
                {
                    // If the working copy exists (from decryption above, or left over), the edited
                    // XML is saved to it, encrypted back over update.xml, and the copy is deleted.
                    // Otherwise the plain update.xml is rewritten as plain text.
                    if (File.Exists(updateFilePath_decrypt))
                    {
                        doc.Save(updateFilePath_decrypt);
                        Common.AesEncryptFile(updateFilePath_decrypt, updateFilePath_encrypt, Common.cryptoKey);
                        File.Delete(updateFilePath_decrypt);
                    }
                    else
                    {
                        doc.Save(updateFilePath_encrypt);
                    }
                }catch(Exception ignoredException) { }

                // The lock covers only the XML edit; the process handling below runs without it.
                Common._readerWriterLock_updateXml.ReleaseWriterLock();

                    // Everything that follows depends on CheckAliveOrderFromTCore returning true;
                    // otherwise the method ends after the file edit.
                    if (CheckAliveOrderFromTCore())
                    {
                        // This non-modal dialog stays up while processes are stopped, and is
                        // closed at the end only if this process is still alive.
                        DialogWindow window = new DialogWindow(32, false, "", "", true);
                        try
                        {
                            // The main window becomes owner only when it is in use and loaded. A
                            // MainWindowPostfix of "4" centers the dialog on screen, and any error
                            // here also falls back to screen centering.
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                window.Owner = Application.Current.MainWindow;
                            if (MainWindowPostfix == "4")
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        catch (Exception ignoredException)
                        {
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        window.Show();
                        window.Activate();

                        bool reconnectTCore = true;
                        // && short-circuits: TCore is stopped only if stopping Apps returned true,
                        // and the updater is started only if both calls did. reconnectTCore is
                        // passed as the second argument for TCore.
                        if (KillProcess("Apps", false, true) && KillProcess("TCore", reconnectTCore, true))
                        {
                            try
                            {
                                string exeFileName = Prop.FinalExeName;
                                // An empty FinalExeName, or one whose file is missing from the
                                // root folder, falls back to UpdateI4Framework.exe.
                                if (exeFileName == "" || !System.IO.File.Exists(Prop.AppRootPath + exeFileName))
                                    exeFileName = "UpdateI4Framework.exe";

                                string exeFileName_old = exeFileName;
                                // For names beginning with UpdateI4Framework.exe, each "Update"
                                // becomes "Upt", so UpdateI4Framework.exe becomes
                                // UptI4Framework.exe. If that file exists it is preferred. Missing
                                // Upt*.exe.config files are copied from their Update*
                                // counterparts, and existing ones are left untouched.
                                if (exeFileName.StartsWith("UpdateI4Framework.exe"))
                                {
                                    exeFileName_old = exeFileName_old.Replace("Update", "Upt");
                                    if (System.IO.File.Exists(Prop.AppRootPath + exeFileName_old))
                                    {
                                        exeFileName = exeFileName_old;
                                        if (!File.Exists(Prop.AppRootPath + "UptI4Framework.exe.config") && File.Exists(Prop.AppRootPath + "UpdateI4Framework.exe.config"))
                                            File.Copy(Prop.AppRootPath + "UpdateI4Framework.exe.config", Prop.AppRootPath + "UptI4Framework.exe.config");
                                        if (!File.Exists(Prop.AppRootPath + "UptI4Framework2.exe.config") && File.Exists(Prop.AppRootPath + "UpdateI4Framework2.exe.config"))
                                            File.Copy(Prop.AppRootPath + "UpdateI4Framework2.exe.config", Prop.AppRootPath + "UptI4Framework2.exe.config");
                                    }
                                }

                                // If the chosen updater file is absent, only a message box is
                                // shown and the application keeps running.
                                if (System.IO.File.Exists(Prop.AppRootPath + exeFileName))
                                {
                                    // The tray icon is disposed explicitly because the process is
                                    // killed rather than shut down, so no normal cleanup runs
                                    // afterwards.
                                    if (m_notifyIcon != null)
                                        m_notifyIcon.Dispose();

                                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] start UpdateI4Framework");
                                    ProcessStartInfo startInfo = new ProcessStartInfo();
                                    startInfo.FileName = Prop.AppRootPath + exeFileName;
                                    startInfo.WorkingDirectory = Prop.AppRootPath;
                                    // The argument is the login window title (falling back to
                                    // App.Name) plus the culture-specific Postfix value. Every
                                    // space becomes "[]" so the whole text is one argument: "TC
                                    // UAT v1.0.2.6481" becomes "TC[]UAT[]v1.0.2.6481".
                                    startInfo.Arguments = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false)).Replace(" ", "[]"); //例如:TC UAT v1.0.2.6481
                                    // extern_args is appended after one space without the "[]"
                                    // substitution, so its own spaces still separate arguments.
                                    if (extern_args != "")
                                    {
                                        startInfo.Arguments += " " + extern_args;
                                    }
                                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    startInfo.UseShellExecute = false;
                                    startInfo.CreateNoWindow = true;
                                    Process.Start(startInfo);

                                    Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] args = " + startInfo.Arguments);
                                    // The mouse hook is removed before Kill, because Kill ends
                                    // this process at once and no exit handlers or finally blocks
                                    // run afterwards.
                                    MouseHook.UnSetMouseHook();
                                    Process.GetCurrentProcess().Kill();
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(Func.GetResource("APPM.k959", "Update Manager not exist").ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while choosing or starting the updater are only logged;
                                // control falls through to closing the dialog and the application
                                // stays up.
                                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        // Reached only when this process was not killed: a KillProcess call
                        // returned false, the updater was missing, or starting it failed.
                        window.Close();
                }
            }
            catch (Exception ex)
            {
                // Whether the lock is held depends on where the exception arose, so it is released
                // only when this thread holds it.
                if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
                    Common._readerWriterLock_updateXml.ReleaseWriterLock();
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With the defaults, the user is asked to confirm and the Apps processes are stopped. The
        /// method returns with the application still running when a confirmation is declined,
        /// CheckAliveOrderFromTCore refuses, CheckMCRunning returns true, or a KillProcess call
        /// returns false. Otherwise it ends by killing the current process.
        /// </summary>
        public void CloseSystem(bool useCoreQuit = false, bool confirmMsg = true, bool killMCApp = true)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem useCoreQuit=" + useCoreQuit + " confirmMsg=" + confirmMsg + " killMCApp=" + killMCApp + " login_id=" + login_id + " islogined=" + islogined);
            try
            {
                // For a logged-in session, every window except the main one is hidden before any
                // confirmation.
                if (islogined)
                {
                    try
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win != Application.Current.MainWindow)
                            {
                                win.Hide();
                            }
                        }
                    }
                    catch (Exception ignoredException) { }

                    // On TW builds with page9 present, a background thread publishes
                    // AppManager_Command 7, waits one second, then saves page9's layout as
                    // "Default". The thread runs alongside the dialogs below rather than before
                    // them.
                    if (Common.version_type == Common.VersionType.TW && page9 != null)
                    {
                        new Thread(() =>
                        {
                            try
                            {
                                object reply = "";
                                memberAPI.TopicPublish("AppManager_Command", 7, "", ref reply);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseSystem] AppManager_Command " + 7.ToString());
                                System.Threading.Thread.Sleep(1000);
                                page9.SaveLayout("Default", false);
                            }
                            catch (Exception ignoredException) { }
                        }).Start();
                    }

                    // Only a true DialogResult continues, and then only if
                    // CheckAliveOrderFromTCore also returns true. A false or null result, or a
                    // refused check, calls GrayWindow(false) and abandons the close.
                    if (confirmMsg)
                    {
                        try
                        {
                            DialogWindow window = new DialogWindow(17, true, "", "", true);
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                    window.Owner = Application.Current.MainWindow;
                                if (MainWindowPostfix == "4")
                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception ignoredException)
                            {
                                // When setting the owner fails, the dialog gets its own taskbar
                                // entry and a title built from the login window title plus the
                                // culture postfix.
                                window.ShowInTaskbar = true;
                                window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); //例如:TC UAT v1.0.2.6481
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            window.ShowDialog();
                            if (window.DialogResult != null && window.DialogResult == true)
                            {
                                if (!CheckAliveOrderFromTCore())
                                {
                                    GrayWindow(false);
                                    return;
                                }
                            }
                            else
                            {
                                GrayWindow(false);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while showing this dialog is only logged, and the close
                            // then proceeds as though it had been confirmed.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }

                if (confirmMsg)
                {
                    // The TickDownloader warning applies only to MCTrader builds that are not
                    // JALRELOR. Users can turn it off by setting DoNotAlertCloseTickDownloader to
                    // "1".
                    if (Common.version_type == Common.VersionType.MCTrader && !TCSystemName.StartsWith("JALRELOR") && Common.version_type != Common.VersionType.JALRELOR && Func.GetAppCommonProperty("DoNotAlertCloseTickDownloader", "0").ToString() != "1")
                    {
                        IntPtr hWnd = IntPtr.Zero;
                        // Win32_Process rows give each process's executable path and command line,
                        // and are joined to Process objects on the process ID. WMI reports
                        // ProcessId as an unsigned value, hence the (int)(uint) cast. A process
                        // that exits between the two snapshots drops out of the join.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                        using (ManagementObjectCollection moc = searcher.Get())
                        {
                            var arr = Process.GetProcesses()
                                .Join(moc.Cast<ManagementObject>(), p => p.Id, mo => (int) (uint) mo["ProcessId"], (p, mo) => new
                                {
                                    Process = p,
                                    Path = (string) mo["ExecutablePath"],
                                    CommandLine = (string) mo["CommandLine"],
                                }
                            );
                            // Only the first process named TickDownloader is handled: its main
                            // window handle is shown, restored and brought to the foreground.
                            foreach (var item in arr)
                            {
                                if (item.Process.ProcessName == "TickDownloader")
                                {
                                    MyProcess2 p = new I4Framework.MyProcess2();
                                    keybd_event(0, 0, 0, 0);
                                    hWnd = p.FindWindowsHandle(item.Process.Id);
                                    I4Framework.Win32.ShowWindow(hWnd, 5);
                                    I4Framework.Win32.ShowWindow(hWnd, (int)I4Framework.Define.SW_SHOW_STATUS.SW_SHOWNORMAL);
                                    I4Framework.Win32.SetForegroundWindow(hWnd);
                                    // hWnd is then replaced by a lookup on an exact window title.
                                    // The warning below therefore appears only if a top-level
                                    // window with that title exists, because FindWindow returns
                                    // IntPtr.Zero otherwise.
                                    hWnd = FindWindow(null, "历史数据下载器 (Ver. 2.0.0.0)");
                                    break;
                                }
                            }
                        }

                        // The answer to this warning never stops the shutdown. A true result only
                        // brings the found window forward again, and either way execution
                        // continues to the MultiCharts check.
                        if (hWnd != IntPtr.Zero)
                        {
                            try
                            {
                                // The dialog is resized to 480 by 300 and its check box is made
                                // visible; this method does not read the check box state.
                                DialogWindow window2 = new DialogWindow(62, true, "", "", true);
                                window2.Width = 480;
                                window2.Height = 300;
                                window2.stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                                window2.stackPanel.Margin = new Thickness(0, 0, 0, 10);
                                window2.text2.FontSize = 28;
                                window2.checkBox.Visibility = Visibility.Visible;
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        window2.Owner = Application.Current.MainWindow;
                                    if (MainWindowPostfix == "4")
                                        window2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch (Exception ignoredException)
                                {
                                    window2.ShowInTaskbar = true;
                                    window2.Title = Func.GetResource("APPM.k99018", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); //例如:TC UAT v1.0.2.6481
                                    window2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }

                                window2.ShowDialog();
                                if (window2.DialogResult != null && window2.DialogResult == true)
                                {
                                    if(hWnd != IntPtr.Zero)
                                        SetForegroundWindow(hWnd);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }                        
                    }

                    // Only a logged-in user gets this check. A true result from CheckMCRunning
                    // abandons the close with nothing stopped.
                    if (login_id != "" && CheckMCRunning())
                    {
                        return;
                    }
                }

                // From here the close is committed: a non-modal dialog stays visible while timers
                // are disposed and processes are stopped.
                DialogWindow window3 = new DialogWindow(32, false, "", "", true);
                try
                {
                    {
                        try
                        {
                            // The owner is the main window when it is in use and loaded, else the
                            // login window if it is visible. If neither applies, the dialog has no
                            // owner.
                            if (DoNotShowMainWindow != "1")
                            {
                                if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                                    window3.Owner = Application.Current.MainWindow;
                            }
                            else if (loginWin != null && loginWin.IsVisible)
                                window3.Owner = loginWin;
                            if (MainWindowPostfix == "4")
                                window3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        catch (Exception ignoredException)
                        {
                            // On error, the code tries the login window as owner, ignores any
                            // second error, and centers the dialog on screen.
                            try
                            {
                                if (loginWin != null && loginWin.IsVisible)
                                    window3.Owner = loginWin;
                            }
                            catch (Exception ignoredException2) { }

                            window3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    window3.Show();
                    window3.Activate();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Timers are disposed before the processes are stopped, and they are not recreated
                // if a KillProcess call below fails.
                if (appIdListTimer != null)
                    appIdListTimer.Dispose();

                if (updateTimer != null)
                    updateTimer.Dispose();

                // Apps are stopped first using killMCApp, then TCore using useCoreQuit, and TCore
                // is not touched if the first call returns false. Only when both return true are
                // the tray icon disposed, the hook removed and this process killed. Otherwise the
                // method returns with window3 still open.
                if (KillProcess("Apps", false, killMCApp) && KillProcess("TCore", useCoreQuit, true))
                {
                    if (m_notifyIcon != null)
                        m_notifyIcon.Dispose();

                    window3.Close();
                    MouseHook.UnSetMouseHook();
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                 Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the close button. CloseOption "1" hides the main window and "2" calls CloseSystem
        /// with useCoreQuit set. An empty option asks the user through CloseOptionWindow.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string closeOption = Func.GetAppCommonProperty("CloseOption", "").ToString();
                if (closeOption == "")
                {
                    GrayWindow(true);
                    // The option window is modal. GrayWindow(true) is set before it opens and
                    // cleared as soon as it closes.
                    CloseOptionWindow window = new CloseOptionWindow();

                    if (DoNotShowMainWindow != "1")
                        window.Owner = Application.Current.MainWindow;
                    if (MainWindowPostfix == "4")
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    window.ShowDialog();
                    GrayWindow(false);

                    // On a true result, the checked radio button picks the option; with neither
                    // checked, closeOption stays empty and nothing happens below. The choice is
                    // stored, and AppManager_ChangeCloseOption is sent, only when "do not show
                    // again" is ticked. Otherwise the question returns on the next click.
                    if (window.DialogResult != null && window.DialogResult == true)
                    {
                        if (window.radioBtn_hide.IsChecked == true)
                        {
                            closeOption = "1";
                        }
                        else if (window.radioBtn_close.IsChecked == true)
                        {
                            closeOption = "2";
                        }

                        if (window.checkBox_doNotShowAgain.IsChecked == true)
                        {
                            Func.SetAppCommonProperty("CloseOption", closeOption, false);
                            Func.SendMessage(this, Define.MessageType.AppCommand, null, "AppManager_ChangeCloseOption");
                        }
                    }
                    else if (window.DialogResult == false)
                    {
                        // A false result cancels at once. A null result also ends with no action,
                        // because closeOption stays empty.
                        return;
                    }
                }

                if (closeOption == "1")
                {
                    Application.Current.MainWindow.Hide();
                }
                else if (closeOption == "2")
                {
                    bool useCoreQuit = true;
                    CloseSystem(useCoreQuit);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Runs on every path except the cancel return above, which had already cleared the
            // gray state after the dialog closed.
            GrayWindow(false);
        }

        /// <summary>
        /// Cancels the close and hides the main window instead, so the window's own close never
        /// ends the application; CloseSystem ends it by killing the process.
        /// </summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, null, "[MainWindow_Closing]");
            Application.Current.MainWindow.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Shows the main window, or deals with a missing login. When both x and y differ from -1,
        /// they give a point to center the window on. A msgCode of -199 adds dialog 88 after TCore
        /// is reconnected.
        /// </summary>
        private void ShowMainWindow(bool waitTCoreKill = true, double x = -1, double y = -1, int msgCode = -1)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill + " x=" + x + " y=" + y + " login_id=" + login_id);
            try
            {
                if (!isFirstTimeDoNotShowMainWindow)
                {
                    isFirstTimeDoNotShowMainWindow = false;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] DoNotShowMainWindow=" + DoNotShowMainWindow);
                    // In the hidden main-window mode, the window is hidden and the call ends
                    // before any login handling.
                    if (DoNotShowMainWindow == "1")
                    {
                        Application.Current.MainWindow.Visibility = Visibility.Hidden;
                        if (Application.Current.MainWindow.IsLoaded)
                            Application.Current.MainWindow.Hide();
                        return;
                    }
                }
                // Any change-password window in the Normal state makes the call do nothing. Null
                // entries and minimized or maximized windows do not block it.
                foreach (DialogWindow_ChangePassword win in dict_changePwd_win.Values)
                {
                    if (win != null)
                    {
                        if (win.WindowState == WindowState.Normal)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] return... do nothing");
                            return;
                        }
                    }
                }

                // No user is logged in and the login window is not visible, so either the TCore
                // connection is restarted or the login screen state is reset.
                if (login_id == "" && loginWin.Visibility != Visibility.Visible)
                {
                    if (waitTCoreKill)
                    {
                        // TCore is killed (second argument false) and ConnectTCore(true) is called
                        // on the calling thread before any dialog appears.
                        KillProcess("TCore", false, true);
                        ConnectTCore(true);
                        if (msgCode == -199)
                        {
                            DialogWindow window = new DialogWindow(88, true, "", "", true);
                            try
                            {
                                if (loginWin.IsLoaded)
                                    window.Owner = loginWin;
                                if (MainWindowPostfix == "4")
                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            catch (Exception ignoredException)
                            {
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            window.Topmost = true;
                            window.ShowDialog();
                        }
                    }
                    else if (login_id == "")
                    {
                        // Resets the shared login data so the login form shows the generic failure
                        // text with its buttons enabled. The loading dialog is closed on the UI
                        // thread, and the field is cleared so it is not closed twice.
                        Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
                        Common.loginData.LoginEnable = true;
                        Common.loginData.RegisterEnable = true;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                if (Common.loadingDialog != null)
                                {
                                    Common.loadingDialog.Close();
                                    Common.loadingDialog = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            return;

                        }));
                    }
                }
                else
                {
                    // Logged in, or login window visible: the window is shown through the
                    // Dispatcher at Send priority, the highest, ahead of other queued work.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                    {
                        try
                        {
                            // In hidden mode the window is placed at Top -5000 before Show and is
                            // hidden again below. It is therefore activated but not left visible
                            // on screen.
                            if (DoNotShowMainWindow == "1")
                            {
                                Application.Current.MainWindow.Left = 0;
                                Application.Current.MainWindow.Top = -5000;
                            }
                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                                Application.Current.MainWindow.WindowState = WindowState.Normal;
                            Application.Current.MainWindow.Show();
                            Application.Current.MainWindow.Activate();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowMainWindow] DoNotShowMainWindow=" + DoNotShowMainWindow);
                            if (DoNotShowMainWindow == "1")
                            {
                                Application.Current.MainWindow.Left = 0;
                                Application.Current.MainWindow.Top = -5000;
                                Application.Current.MainWindow.Visibility = Visibility.Hidden;
                                if (Application.Current.MainWindow.IsLoaded)
                                    Application.Current.MainWindow.Hide();
                                return;
                            }
                            // An AppManagerTopmost value of "1" makes the window topmost; any
                            // other value leaves Topmost as it was instead of clearing it.
                            if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                                Application.Current.MainWindow.Topmost = true;

                            if (MainWindowPostfix != "4")
                            {
                                // The workingArea_* bounds used below are read right after
                                // GetAllWorkingArea is called.
                                GetAllWorkingArea();
                                // Centers on the given point. For example, x 800 and y 600 with a
                                // 400 by 300 window give Left 600 and Top 450.
                                if (x != -1 && y != -1)
                                {
                                    Application.Current.MainWindow.Left = x - Application.Current.MainWindow.ActualWidth / 2;
                                    Application.Current.MainWindow.Top = y - Application.Current.MainWindow.ActualHeight / 2;
                                }
                                // Only the top-left corner is tested: Left must be in
                                // [workingArea_left, workingArea_right) and Top in
                                // [workingArea_top, workingArea_bottom), otherwise the window
                                // moves to 0,0. A corner inside the area keeps its position even
                                // if the window extends past the edge.
                                if (Application.Current.MainWindow.Left < workingArea_left || Application.Current.MainWindow.Left >= workingArea_right || Application.Current.MainWindow.Top < workingArea_top || Application.Current.MainWindow.Top >= workingArea_bottom)
                                {
                                    Application.Current.MainWindow.Left = 0;
                                    Application.Current.MainWindow.Top = 0;
                                }
                            }

                            // On CTP builds, btn12 is hidden every time the window is shown.
                            if (Common.isCTP)
                                btn12.Visibility = Visibility.Hidden;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when a MultiCharts-family process from mc_root32 or mc_root64 is
        /// running and the user answers No to the warning. Yes, dismissing the dialog, non-MCTrader
        /// or JALRELOR builds, and errors all return false.
        /// </summary>
        private static bool CheckMCRunning()
        {
            if (Common.version_type != Common.VersionType.MCTrader)
                return false;

            if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                return false;

            bool result = false;
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[CheckMCRunning] mc_root32=" + mc_root32 + " mc_root64=" + mc_root64);

                // A match needs an executable path starting with mc_root32 or mc_root64, with
                // empty roots skipped, and one of the four listed process names. The first match
                // ends the search. Processes with a null path are skipped, and errors on a single
                // process are ignored.
                bool isMCRunning = false;
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var moc = searcher.Get())
                {
                    var arr = Process.GetProcesses()
                        .Join(moc.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        }
                     );
                    foreach (var item in arr)
                    {
                        try
                        {
                            if (mc_root32 != "" && item.Path != null && item.Path.StartsWith(mc_root32))
                            {
                                if (item.Process.ProcessName == "MultiCharts" || item.Process.ProcessName == "MultiCharts64" || item.Process.ProcessName == "MCPortfolio" || item.Process.ProcessName == "QuoteManager")
                                {
                                    isMCRunning = true;
                                    break;
                                }
                            }
                            if (mc_root64 != "" && item.Path != null && item.Path.StartsWith(mc_root64))
                            {
                                if (item.Process.ProcessName == "MultiCharts" || item.Process.ProcessName == "MultiCharts64" || item.Process.ProcessName == "MCPortfolio" || item.Process.ProcessName == "QuoteManager")
                                {
                                    isMCRunning = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception ignoredException) { }
                    }
                }

                if (isMCRunning)
                {
                    DialogWindow window = new DialogWindow(42, true, "", "", true);
                    try
                    {
                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                            window.Owner = Application.Current.MainWindow;
                        if (MainWindowPostfix == "4")
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ignoredException)
                    {
                        // When setting the owner fails, the dialog gets its own taskbar entry and
                        // the login window title plus the culture postfix as its title.
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowInTaskbar = true;
                        window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString(); //例如:TC UAT v1.0.2.6481
                    }
                    window.ShowDialog();
                    if (window.DialogResult != null && window.DialogResult == true)
                    {
                        result = false;
                    }
                    else if (window.DialogResult == false)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in the WMI query or the dialog are logged, and false is returned, so the
                // caller goes on closing.
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }
    }
}
