/*
 * Handles clicks and value changes on a settings panel. Each labelled grid row flips its checkbox
 * and reuses that checkbox's click handler, which stores a "1"/"0" app property through Func. The
 * cache-path row checks a chosen folder by writing and deleting a probe file, then compares the
 * size of the current History_DataPath tree with the target drive's free space. After confirmation
 * it publishes a HISTORYCACHE_STATUS topic, stops any TickDownloader process and copies the tree
 * on a worker thread while a DispatcherTimer updates a progress dialog. When the copy ends, the
 * timer closes the dialog, re-enables the row and restarts TickDownloader from the executable path
 * captured when it was stopped; other handlers open the password change flow and end processes
 * running from the mc root folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Dx = System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Management;
using I4Framework;
using Xceed.Wpf.Toolkit;
using System.IO.Compression;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Stores NoScreenSaver as "1" when the box is checked and "0" otherwise, so unchecked and
        /// indeterminate both give "0". SetNoSystemSuspend is called only after the property is
        /// written. Neither argument is read, which is why the grid row handler can call this with
        /// nulls.
        /// </summary>
        private void checkBox_noScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                // Any failure, including one from SetNoSystemSuspend, is logged as
                // importantmessage with message and stack trace instead of being rethrown; the
                // same pattern closes most handlers here.
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Lets a click anywhere on the row act like a click on the checkbox: IsChecked is flipped
        /// first, then the click handler reads the new state. A null (indeterminate) state flips to
        /// true.
        /// </summary>
        private void grid_noScreenSaver_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }

                // The handler is called directly because setting IsChecked from code raises
                // Checked/Unchecked but not Click.
                checkBox_noScreenSaver_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same pattern as the screen-saver box, under the NoSuspend key; SetNoSystemSuspend runs
        /// after either key changes.
        /// </summary>
        private void checkBox_noSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    Func.SetAppCommonProperty("NoSuspend", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoSuspend", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Row handler for checkBox_noSuspend, mirroring grid_noScreenSaver_MouseLeftButtonUp.
        /// </summary>
        private void grid_noSuspend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = true;
                }

                checkBox_noSuspend_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Converts the spinner's seconds to milliseconds for MainContent.SystemTrayMessageTimeout
        /// and stores that same millisecond value as a string common property.
        /// </summary>
        private void intUpDown_messageDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Value is a nullable int; when the spinner is empty, reading .Value throws
                // InvalidOperationException, which the catch logs, and the previous timeout stays
                // in place.
                int seconds = intUpDown_messageDuration.Value.Value;
                // Values below 1 are raised to 1, so 0 or a negative entry becomes 1000 ms; 5
                // becomes 5000 ms and is saved as "5000".
                if (seconds < 1)
                {
                    seconds = 1;
                }

                MainContent.SystemTrayMessageTimeout = seconds * 1000;
                Func.SetAppCommonProperty("SystemTrayMessageTimeout", MainContent.SystemTrayMessageTimeout.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Flips checkBox2 and forwards to checkBox2_Click; the next two handlers do the same for
        /// checkBox21 and checkBox11.
        /// </summary>
        private void grid_updateBeta_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox2.IsChecked == true)
                {
                    checkBox2.IsChecked = false;
                }
                else
                {
                    checkBox2.IsChecked = true;
                }

                checkBox2_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void grid_systemUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox21.IsChecked == true)
                {
                    checkBox21.IsChecked = false;
                }
                else
                {
                    checkBox21.IsChecked = true;
                }

                checkBox21_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void grid_appUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox11.IsChecked == true)
                {
                    checkBox11.IsChecked = false;
                }
                else
                {
                    checkBox11.IsChecked = true;
                }

                checkBox11_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The rows for remembering the ID, the password and auto login follow the same
        /// flip-then-forward pattern for their own checkboxes.
        /// </summary>
        private void Grid_rememberID_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_saveid.IsChecked == true)
                {
                    checkBox_saveid.IsChecked = false;
                }
                else
                {
                    checkBox_saveid.IsChecked = true;
                }

                CheckBox_saveid_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void grid_rememberPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_savepwd.IsChecked == true)
                {
                    checkBox_savepwd.IsChecked = false;
                }
                else
                {
                    checkBox_savepwd.IsChecked = true;
                }

                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void grid_autoLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_autologin.IsChecked == true)
                {
                    checkBox_autologin.IsChecked = false;
                }
                else
                {
                    checkBox_autologin.IsChecked = true;
                }

                checkBox_autologin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The three clear rows forward straight to their button handlers with null arguments and
        /// have no try/catch of their own, so error handling is whatever those handlers do.
        /// </summary>
        private void grid_clearMC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearMC_Click(null, null);
        }

        private void grid_clearUserData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearUserData_Click(null, null);
        }

        private void grid_clearData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearData_Click(null, null);
        }

        /// <summary>
        /// Flips checkBox_autoTimeRevise and forwards to its click handler; with no try/catch here,
        /// an exception from that handler is not logged by this method.
        /// </summary>
        private void Grid_autoTimeRevise_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (checkBox_autoTimeRevise.IsChecked == true)
            {
                checkBox_autoTimeRevise.IsChecked = false;
            }
            else
            {
                checkBox_autoTimeRevise.IsChecked = true;
            }

            CheckBox_autoTimeRevise_Click(null, null);
        }

        /// <summary>
        /// Lets the user pick a new folder for the history data. Each failed check shows a
        /// DialogWindow and returns. Only the last two branches can reach MoveDBFiles, and only
        /// when their confirmation dialog returns true.
        /// </summary>
        private void Grid_cachePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Preselects the current data folder so the browser opens there; if that
                    // folder is missing, the dialog keeps its default.
                    if (MainContent.History_DataPath != null && Directory.Exists(MainContent.History_DataPath))
                    {
                        fbd.SelectedPath = MainContent.History_DataPath;
                    }

                    System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                    // Yes is accepted alongside OK; any other result, such as Cancel, does
                    // nothing.
                    if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                    {
                        string path = fbd.SelectedPath;

                        // A null History_DataPath makes this constructor throw, which the outer
                        // catch logs. FullName resolves relative parts, so choosing the current
                        // folder again returns without any dialog.
                        DirectoryInfo d1 = new DirectoryInfo(MainContent.History_DataPath);
                        DirectoryInfo d2 = new DirectoryInfo(path);

                        if (d1.FullName == d2.FullName)
                        {
                            return;
                        }

                        bool flag_valid_path = false;

                        try
                        {
                            // Write access is probed by creating a uniquely named file and
                            // deleting it again; the GUID keeps the name from colliding with an
                            // existing file. Any exception, such as access denied, leaves
                            // flag_valid_path false.
                            string rnd = Guid.NewGuid().ToString();
                            string path_test = path + @"\prirador_test_file_" + rnd + ".txt";

                            StreamWriter sw = new StreamWriter(path_test);
                            string txt = "";
                            sw.WriteLine(txt);
                            sw.Close();

                            if (File.Exists(path_test))
                            {
                                flag_valid_path = true;
                                File.Delete(path_test);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // A folder that failed the probe shows dialog 80 and returns before any
                        // size check.
                        if (!flag_valid_path)
                        {
                            // Invalid directory
                            DialogWindow win = new DialogWindow(80, true, "", "", true);

                            try
                            {
                                // Window.GetWindow returns null when the control is not hosted in
                                // a window; the resulting exception is logged and the dialog is
                                // centred and shown in the taskbar instead. The same owner setup
                                // repeats for each dialog below.
                                Window owner = Window.GetWindow(this);
                                if (owner.IsLoaded)
                                {
                                    win.Owner = owner;
                                }

                                // Postfix "4" centres the dialog on screen even when an owner was
                                // set.
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                            }

                            win.ShowDialog();
                            return;
                        }

                        // Existence is checked again; if the folder has gone, nothing is shown.
                        if (Directory.Exists(path))
                        {
                            long db_size = 0;

                            if (Directory.Exists(MainContent.History_DataPath))
                            {
                                // db_size stays 0 when the current data folder no longer exists.
                                db_size = DirSize(new DirectoryInfo(MainContent.History_DataPath));
                            }

                            // The drive root is built from the first character, e.g. "E:\data"
                            // gives "E:\". A path without a drive letter, such as a UNC share,
                            // yields a root no drive matches, so free_space is -1 and the next
                            // check shows dialog 81, because db_size is at least 0.
                            string drive = path.Substring(0, 1) + ":\\";

                            long free_space = GetTotalFreeSpace(drive);

                            System.Diagnostics.Trace.WriteLine("db_size=" + db_size);
                            System.Diagnostics.Trace.WriteLine("drive=" + drive);
                            System.Diagnostics.Trace.WriteLine("free_space=" + free_space);

                            // The move stops here when the current data would not fit in the
                            // target drive's free space.
                            if (db_size > free_space)
                            {
                                DialogWindow win = new DialogWindow(81, true, "", "", true);

                                try
                                {
                                    Window owner = Window.GetWindow(this);
                                    if (owner.IsLoaded)
                                    {
                                        win.Owner = owner;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();
                                return;
                            }

                            // Free bytes become whole GB by integer division before the
                            // comparison, e.g. 32,212,254,719 bytes, just under 30 GB, gives 29,
                            // which is below 30 and selects dialog 82.
                            int db_size_limit = 30; // GB

                            if (free_space / 1024 / 1024 / 1024 < db_size_limit)
                            {
                                DialogWindow win = new DialogWindow(82, true, "", "", true);

                                try
                                {
                                    // The [SIZE] placeholder in text3 is filled with the limit,
                                    // 30, before the dialog is shown.
                                    win.text3.Text = win.text3.Text.Replace("[SIZE]", db_size_limit.ToString());

                                    Window owner = Window.GetWindow(this);
                                    if (owner.IsLoaded)
                                    {
                                        win.Owner = owner;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();

                                // Only an explicit true result starts the move; false or a dialog
                                // closed without a result leaves the data where it is.
                                if (win.DialogResult != null && win.DialogResult == true)
                                {
                                    MoveDBFiles(path);
                                }
                            }
                            else
                            {
                                // With at least 30 GB free, dialog 79 asks for the same
                                // confirmation before MoveDBFiles.
                                DialogWindow win = new DialogWindow(79, true, "", "", true);

                                try
                                {
                                    Window owner = Window.GetWindow(this);
                                    if (owner.IsLoaded)
                                    {
                                        win.Owner = owner;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();

                                if (win.DialogResult != null && win.DialogResult == true)
                                {
                                    MoveDBFiles(path);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Starts moving history data to path. It publishes HISTORYCACHE_STATUS with lParam 0
        /// through memberAPI, then stops TickDownloader before any file is copied.
        /// KillTickDownloader also records the executable path that StartTickDownloader needs
        /// later.
        /// </summary>
        private void MoveDBFiles(string path)
        {
            try
            {
                string strTopic = "HISTORYCACHE_STATUS";
                int lParam = 0;
                string binData = "";
                object result_msg = "";
                MainContent.memberAPI.TopicPublish(strTopic, lParam, binData, ref result_msg);

                Func.SystemLogger(Define.LogStatus.info, this, new string[] {
                    "[MoveDBFiles] TopicPublish strTopic=HISTORYCACHE_STATUS lParam=0"
                });

                KillTickDownloader();

                // Drive letters are compared after ToUpper, so "d:\x" and "D:\y" count as the same
                // drive. Mode 2 marks a same-drive copy and 1 a cross-drive one. In
                // CopyFolderContents the mode only reaches the log line and the progress dialog,
                // and files are copied the same way in both cases.
                string drive1 = MainContent.History_DataPath.Substring(0, 1).ToUpper();
                string drive2 = path.Substring(0, 1).ToUpper();

                if (drive1 == drive2)
                {
                    CopyFolderContents(MainContent.History_DataPath, path, 2);
                }
                else
                {
                    CopyFolderContents(MainContent.History_DataPath, path, 1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // 複製資料夾內所有檔案
        private bool CopyFolderContents(string sourceFolder, string destinationFolder, int mode)
        {
            // The result is false only when setup throws before the worker thread starts; copy
            // errors happen later on that thread and do not change it. Files are copied with
            // overwrite, and this method does not delete the source files.
            bool flag = true;

            try
            {
                Func.SystemLogger(Define.LogStatus.info, this, new string[] {
                    "[CopyFolderContents] sourceFolder=" + sourceFolder + " destinationFolder=" + destinationFolder + " mode=" + mode.ToString()
                });

                int copy_count = 0;
                int copy_total = 0;
                bool flag_done = false;

                if (Directory.Exists(sourceFolder))
                {
                    // copy_total is counted once here, while the worker lists the files again on
                    // its own, so files added later are copied but not reflected in the total.
                    copy_total = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories).Length; // 目錄下所有檔案的數量

                    foreach (string dirPath in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories))
                    {
                        // The destination tree is created first so every File.Copy target
                        // directory exists. Paths are mapped by string Replace of sourceFolder
                        // with destinationFolder, e.g. source "D:\hist" and destination "E:\new"
                        // turn "D:\hist\sub\a" into "E:\new\sub\a"; Replace changes every
                        // occurrence of the source text in the path.
                        Directory.CreateDirectory(dirPath.Replace(sourceFolder, destinationFolder));
                    }
                }

                // Cleared before the worker starts so a true value left from before does not stop
                // this copy; the worker checks it before each file.
                flag_abort_db_move = false;

                // With no files, no progress dialog or timer is created, so TickDownloader is
                // restarted right away. The copy thread still runs and sets flag_done.
                if (copy_total > 0)
                {
                    // The mode is passed as the dialog's fourth argument. The dialog is shown
                    // modeless with Show, so this method returns while copying continues.
                    DialogWindow win = new DialogWindow(83, true, "", mode.ToString(), true);

                    try
                    {
                        Window owner = Window.GetWindow(this);

                        if (owner.IsLoaded)
                        {
                            win.Owner = owner;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }

                    win.dialogData.ProgressTotal = copy_total;
                    win.dialogData.ProgressValue = 0;
                    // Progress text comes from resource APPM.k99050 with [COUNT] and [TOTAL]
                    // replaced, starting at 0 of copy_total.
                    win.text2.Text = Func.GetResource("APPM.k99050").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());

                    copy_count = 0;

                    DispatcherTimer progressTimer = new DispatcherTimer();
                    // Every 0.1 s on the UI thread, the tick copies copy_count into the progress
                    // bar and text. Setting IsEnabled already starts the timer, so the later Start
                    // call does not add a second one.
                    progressTimer.Interval = TimeSpan.FromSeconds(0.1);
                    progressTimer.IsEnabled = true;
                    progressTimer.Tick += (o, e) => {
                        win.dialogData.ProgressValue = copy_count;
                        win.text2.Text = Func.GetResource("APPM.k99050").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());

                        // Cleanup runs here only after flag_done: the timer stops, the dialog
                        // closes, the cache-path row disabled below is re-enabled and
                        // TickDownloader is restarted.
                        if (flag_done)
                        {
                            progressTimer.Stop();
                            win.Close();
                            grid_cachePath.IsEnabled = true;
                            StartTickDownloader();
                        }
                    };

                    progressTimer.Start();

                    win.Show();

                    // The row stays disabled for the whole copy, so no second move can be started
                    // from it until the timer sees flag_done.
                    grid_cachePath.IsEnabled = false;
                }
                else
                {
                    // There are no files to copy, so TickDownloader is restarted at once.
                    StartTickDownloader();
                }

                // Copying runs off the UI thread. It shares copy_count and flag_done with the
                // timer above through the closure. When there are files, only the timer closes
                // the dialog and restarts TickDownloader, once flag_done is seen.
                Thread copy_thread = new Thread(delegate ()
                {
                    if (Directory.Exists(sourceFolder))
                    {
                        foreach (string newPath in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
                        {
                            // An abort stops before the next file. Files already copied stay at
                            // the destination, and flag_done is still set below, so the timer
                            // closes the dialog with copy_count short of copy_total.
                            if (flag_abort_db_move)
                            {
                                break;
                            }

                            try
                            {
                                // Overwrite is true, so files already present at the destination
                                // are replaced.
                                File.Copy(newPath, newPath.Replace(sourceFolder, destinationFolder), true);
                                Func.SystemLogger(Define.LogStatus.info, this, new string[] {
                                    "[CopyFolderContents] File.Copy newPath=" + newPath.Replace(sourceFolder, destinationFolder)
                                });
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }

                            // The count goes up even when a copy failed, so progress reaches
                            // copy_total once every file has been attempted.
                            copy_count++;
                        }
                    }

                    flag_done = true;
                });

                copy_thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Finds TickDownloader processes by joining Process.GetProcesses with a WMI Win32_Process
        /// query on process ID, which supplies each executable path. It then kills each process and
        /// waits for it to end. The path of the last match is kept in tick_downloader_exe_path for
        /// StartTickDownloader.
        /// </summary>
        private void KillTickDownloader()
        {
            try
            {
                List<Process> killProcs = new List<Process>();

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection moc = searcher.Get())
                {
                    // WMI returns ProcessId boxed as uint, so it is unboxed as uint before the int
                    // cast; unboxing straight to int would throw InvalidCastException. Processes
                    // that exit between the two listings drop out of the join.
                    foreach (var tuple in (from p in Process.GetProcesses()
                                           join mo in moc.Cast<ManagementObject>()
                                           on p.Id equals (int)(uint)mo["ProcessId"]
                                           select
                                           new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"], }))
                    {
                        try
                        {
                            // ProcessName has no .exe extension and is compared exactly. Reading
                            // it from a process that has already exited throws, and the empty
                            // catch skips that entry.
                            if (tuple.Process.ProcessName == "TickDownloader")
                            {
                                killProcs.Add(tuple.Process);
                                tick_downloader_exe_path = tuple.Path;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (killProcs.Count > 0)
                {
                    foreach (Process killProc in killProcs)
                    {
                        try
                        {
                            killProc.Kill();
                            // WaitForExit blocks the caller, here the UI thread, until each
                            // process has ended, so the copy does not begin while TickDownloader
                            // is still running.
                            killProc.WaitForExit();

                            Func.SystemLogger(Define.LogStatus.info, Application.Current, new string[] { "[KillTickDownloader] process is killed " + killProc.ProcessName });
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.importantmessage, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restarts TickDownloader only when KillTickDownloader recorded a path. The path is
        /// cleared after Process.Start, so a second call does nothing until the next kill.
        /// </summary>
        private void StartTickDownloader()
        {
            try
            {
                if (tick_downloader_exe_path != "")
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Prop.AppUsersRootPath);
                    // The command file sits in the parent of Prop.AppUsersRootPath, e.g. root
                    // "C:\App\Users" gives "C:\App\tick_download.txt".
                    string commandPath = dirInfo.Parent.FullName + "\\tick_download.txt";

                    ProcessStartInfo startInfo = new ProcessStartInfo();

                    FileInfo execPathInfo = new FileInfo(tick_downloader_exe_path);
                    startInfo.WorkingDirectory = execPathInfo.DirectoryName;

                    startInfo.FileName = tick_downloader_exe_path;

                    int mode = 0;
                    // The arguments read file|display "<commandPath>&0", e.g. file|display
                    // "C:\App\tick_download.txt&0", with path and mode joined by & inside one
                    // quoted argument.
                    startInfo.Arguments = "file|display \"" + commandPath + "&" + mode.ToString() + "\"";

                    Func.SystemLogger(Define.LogStatus.info, this, new string[] {
                        "[StartTickDownloader] TickDownloader.exe Arguments=" + startInfo.Arguments
                    });

                    // UseShellExecute must be false for CreateNoWindow to take effect, so the
                    // process starts without a console window.
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;

                    Func.SystemLogger(Define.LogStatus.info, this, new string[] {
                        "[StartTickDownloader] Process.Start Verb=" + startInfo.Verb + " Arguments=" + startInfo.Arguments
                    });

                    Process.Start(startInfo);

                    tick_downloader_exe_path = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums file lengths in d and, recursively, in every subdirectory. An exception at any
        /// level, such as access denied, is swallowed, and that level returns what it had added so
        /// far, so the total can be lower than the real size.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long size = 0;

            try
            {
                foreach (FileInfo fi in d.GetFiles())
                {
                    size += fi.Length;
                }

                foreach (DirectoryInfo di in d.GetDirectories())
                {
                    size += DirSize(di);
                }
            }
            catch (Exception)
            {
            }

            return size;
        }

        /// <summary>
        /// Returns TotalFreeSpace of the ready drive whose Name equals driveName exactly, e.g.
        /// "E:\"; if no ready drive matches, it returns -1. TotalFreeSpace ignores per-user disk
        /// quotas, unlike AvailableFreeSpace.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }

            return -1;
        }

        /// <summary>
        /// Forwards to ChangeUserPassword, which is public and can also be called from outside this
        /// control.
        /// </summary>
        private void grid_changePassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeUserPassword();
        }

        /// <summary>
        /// Chooses between Common.ChangePwd and a local password dialog. LoginMCPRO equal to 2 goes
        /// to ChangePwd first; otherwise a non-empty LoginWindowKey opens
        /// DialogWindow_ChangePassword, and anything else falls back to ChangePwd.
        /// </summary>
        public void ChangeUserPassword()
        {
            try
            {
                if (Common.LoginMCPRO == 2)
                {
                    Common.ChangePwd();
                }
                else if (Func.GetAppGlobalPermanentData("LoginWindowKey") != "")
                {
                    // The main window is greyed while the modal dialog is open and restored only
                    // when DialogResult is set afterwards.
                    MainContent.GrayWindow(true);

                    DialogWindow_ChangePassword win = new DialogWindow_ChangePassword(1, false);

                    // The account is the broker ID and a user ID joined by a hyphen, e.g. broker
                    // "B1" and ID "U7" give "B1-U7". loginType 0 uses MainContent.login_id, and
                    // any other value uses Common.id.
                    if (Common.loginType == 0)
                    {
                        win.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                    }
                    else
                    {
                        win.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                    }

                    win.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();
                    win.ShowDialog();

                    if (win.DialogResult != null)
                    {
                        MainContent.GrayWindow(false);
                    }
                }
                else
                {
                    Common.ChangePwd();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Asks for confirmation with dialog 40. If confirmed, it ends every process whose
        /// executable path starts with MainContent.mc_root32 or mc_root64, then shows dialog 41.
        /// GrayWindow(false) runs at the end whether or not the user confirmed.
        /// </summary>
        private void btn_clearMC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow win = new DialogWindow(40, true, "", "", true);

                try
                {
                    // The main window owns the dialog by default. With postfix "4", the dialog is
                    // centred and owned by allSettingWin when that window is loaded.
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
                    // If owner setup throws, the dialog is centred, shown in the taskbar and
                    // titled from App.LoginWindowTitle, with App.Name as the second argument, plus
                    // the culture's Postfix value.
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                }

                win.ShowDialog();

                if (win.DialogResult != null && win.DialogResult == true)
                {
                    // 結束 mc 程式
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        foreach (var tuple in (from p in Process.GetProcesses()
                                               join mo in moc.Cast<ManagementObject>()
                                               on p.Id equals (int)(uint)mo["ProcessId"]
                                               select
                                               new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"], }))
                        {
                            try
                            {
                                // An empty root is skipped because StartsWith("") is true for
                                // every path and would match all processes. A process without a
                                // readable ExecutablePath has a null Path, so StartsWith throws
                                // and the empty catch skips it. When a path matches both roots,
                                // the second Kill on the ended process throws and is skipped the
                                // same way.
                                if (MainContent.mc_root32 != "" && tuple.Path.StartsWith(MainContent.mc_root32))
                                {
                                    tuple.Process.Kill();
                                    tuple.Process.WaitForExit();
                                }

                                if (MainContent.mc_root64 != "" && tuple.Path.StartsWith(MainContent.mc_root64))
                                {
                                    tuple.Process.Kill();
                                    tuple.Process.WaitForExit();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Dialog 41 appears only after every matching process has been waited on, with
                    // the same owner rules as dialog 40.
                    DialogWindow win2 = new DialogWindow(41, true, "", "", true);

                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            win2.Owner = Application.Current.MainWindow;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                            if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                            {
                                win2.Owner = MainContent.allSettingWin;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win2.ShowInTaskbar = true;
                        win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                    }

                    win2.ShowDialog();
                }

                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.importantmessage, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
