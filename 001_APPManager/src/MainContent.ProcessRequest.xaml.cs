/*
 * Routes messages from the trading core, each a topic string with a payload, to UI reactions in
 * the main content control. ProcessRequest switches on the topic. The password-change result, the
 * two-step verification prompt and the service-off notice run through Dispatcher.Invoke, so the
 * caller waits until they finish on the UI thread. Every MANAGER_MSG sub-command is queued with
 * BeginInvoke at Normal priority and runs after the method has returned. The handlers share state
 * on the partial class: the connection and broker windows, the per-account dictionaries of open
 * verification and settlement windows, the pending-launch table hash_waitToExec_app and the app
 * list panels. Replies go out through QuoteAPI or memberAPI, and each handler catches and logs its
 * own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Management;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Security.Principal;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Dispatches one message from the trading core by topic. Handlers that touch WPF objects
        /// are marshalled to the UI thread; a topic that matches no case is ignored.
        /// </summary>
        private void ProcessRequest(string strTopic, string strParam, string pvparam)
        {
            // Topic names are matched exactly and case-sensitively, so a topic that differs only
            // in letter case falls to the default branch and does nothing.
            switch (strTopic)
            {
                // Runs on the calling thread without a dispatcher call. It touches no WPF object
                // and only sets a static flag and writes a log line.
                case "AppNotification":
                    // Only the exact payload QUIT is acted on. Any other AppNotification payload,
                    // including one in a different case, passes through silently.
                    if (strParam == "QUIT")
                    {
                        // Only sets the flag that the waiting window reads; nothing is shown here.
                        WaitingWindow2.waitingQuit = true;
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "TOPIC=AppNotification  QUIT");
                    }
                    break;
                case "ChgPWD_Result":
                    {
                        // Invoke blocks the caller until the whole delegate has run on the UI
                        // thread, including any modal dialog it opens, so the sender of
                        // ChgPWD_Result waits for the user.
                        Dispatcher.Invoke(new Action(delegate ()
                        {
                            // Exceptions are caught inside the delegate, so Invoke returns
                            // normally to the caller instead of rethrowing them.
                            try
                            {
                                // A reply starting with TRUE, in any case, counts as success. Any
                                // other reply goes to the failure branch and is stored per
                                // pvparam.
                                if (strParam.ToUpper().StartsWith("TRUE"))
                                {
                                    // The connection window is hidden only when it exists and is
                                    // currently visible. A missing window is skipped instead of
                                    // being dereferenced.
                                    if (connWin != null)
                                    {
                                        if (connWin.Visibility == Visibility.Visible)
                                        {
                                            connWin.Hide();
                                        }
                                    }

                                    ShowMainWindow(false);//隱藏
                                }
                                else
                                {
                                    //2018/1/30 如果是未同步狀態不需顯示錯誤訊息,如果是在已同步狀態才需顯示
                                    string status = "";
                                    // The error code is everything after "ErrMsg=", which is 7
                                    // characters. Example: "FALSE ErrMsg=PWD_FAIL" gives status
                                    // "PWD_FAIL".
                                    int at = strParam.IndexOf("ErrMsg=");
                                    // When the payload has no ErrMsg= marker, status stays empty.
                                    // An empty status is not PWD_FAIL, so the dialog can still
                                    // appear while the network status is "1".
                                    if (at != -1)
                                    {
                                        status = strParam.Substring(at + 7);
                                    }
                                    // The change-password dialog is shown only while the local
                                    // network status is "1" and the error is not PWD_FAIL. In any
                                    // other state the failure is recorded without a prompt.
                                    if (I4Framework.Prop.LocalNetworkStatus == "1" && status != "PWD_FAIL")
                                    {
                                        // ShowDialog is modal. The failure is recorded, the
                                        // connection window hidden and the logout window shown
                                        // only after the user closes the change-password dialog.
                                        ChgPWDDialogWindow cdw = new ChgPWDDialogWindow();
                                        cdw.ShowDialog();
                                    }

                                    // Keeps only the latest result for each pvparam, so a repeated
                                    // reply overwrites the earlier one instead of throwing on a
                                    // duplicate key.
                                    if (hash_tcorechgpwd.ContainsKey(pvparam))
                                    {
                                        hash_tcorechgpwd[pvparam]=strParam;
                                    }
                                    else
                                    {
                                        hash_tcorechgpwd.Add(pvparam, strParam);
                                    }

                                    // The same conditional hide of the connection window as in the
                                    // success path, done here after the failure has been stored.
                                    if (connWin != null)
                                    {
                                        if (connWin.Visibility == Visibility.Visible)
                                        {
                                            connWin.Hide();
                                        }
                                    }
                                    // Makes this control visible again before the logout window
                                    // and the main-window call. It runs whether or not the
                                    // change-password dialog was shown.
                                    Visibility = Visibility.Visible;
                                    // The logout window is skipped while TWSBridgeW is among the
                                    // registered app names.
                                    if (!hash_appname.ContainsKey("TWSBridgeW"))
                                    {
                                        ShowLogOutWindow();
                                    }
                                    
                                    // Both the success and the failure branch end with
                                    // ShowMainWindow(false), so the main window state is the same
                                    // either way.
                                    ShowMainWindow(false);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error log records the topic and the raw payload. pvparam is
                                // not included, so the key the result would have been stored under
                                // is not in the log.
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam });
                            }
                        }));
                    }
                    break;
                case "VERTIFICATE_RHQ_CODE":
                    // Handled synchronously as well: the caller stays blocked while the user types
                    // the code in the modal window and until the reply has been sent.
                    Dispatcher.Invoke(new Action(delegate ()
                    {
                        // Any exception in building the prompt, in the dialog or in the send is
                        // caught here and logged. Nothing is retried, and nothing is sent when the
                        // exception comes before the send.
                        try
                        {
                            // The owner is chosen by precedence: the visible broker window wins
                            // over the visible connection window, which wins over the main window.
                            // Each later check overwrites the earlier one. Topmost keeps the code
                            // prompt above all of them.
                            AuthenticationTwoStepWindow w5 = new AuthenticationTwoStepWindow(strParam, pvparam);
                            // The main window becomes the owner only when DoNotShowMainWindow is
                            // not "1" and the window is both visible and loaded. If none of the
                            // three checks succeed, the prompt has no owner and relies on Topmost
                            // alone.
                            if ((DoNotShowMainWindow != "1") && Application.Current.MainWindow.Visibility == Visibility.Visible && Application.Current.MainWindow.IsLoaded)
                            {
                                w5.Owner = Application.Current.MainWindow;
                            }
                            if (connWin != null)
                            {
                                if (connWin.Visibility == Visibility.Visible)
                                {
                                    w5.Owner = connWin;
                                }
                            }
                            if (win_broker != null)
                            {
                                if (win_broker.Visibility == Visibility.Visible)
                                {
                                    w5.Owner = win_broker;
                                }
                            }
                            w5.Topmost = true;
                            // ShowDialog blocks until the prompt closes. Everything after this
                            // point reads the values the window holds at that moment.
                            w5.ShowDialog();

                            // The typed code is read even when the dialog was cancelled, so that
                            // it can be masked in the log. It is sent only when DialogResult is
                            // true; otherwise PASSWORD is sent empty.
                            string v1 = w5.textBox_code.Text;

                            // The reply is a query-string style payload that starts with the
                            // account mask. Example: mask "A1", code "5678" and a true
                            // DialogResult give "ACCOUNT_MASK=A1&PASSWORD=5678".
                            string v3 = "ACCOUNT_MASK=" + w5.broker_acc;

                            // DialogResult is a nullable bool. A null result, from closing the
                            // window without choosing, goes the same way as false and sends an
                            // empty password.
                            if (w5.DialogResult == true)
                            {
                                v3 += "&PASSWORD=" + v1;
                            }
                            else
                            {
                                v3 += "&PASSWORD=";
                            }
                            // With a contact list, the DDA code variant is sent and the method
                            // returns, so no EXPIRE flag is added. Otherwise, the remember
                            // checkbox sets EXPIRE=1 or EXPIRE=0.
                            if (w5.list_contact != null)
                            {
                                // QuoteAPI takes precedence over memberAPI. When both are null,
                                // the code is collected but nothing is sent.
                                if (QuoteAPI != null)
                                {
                                    // The account mask is sent twice: inside the payload as
                                    // ACCOUNT_MASK and again as the last argument of GeneralQuery.
                                    QuoteAPI.GeneralQuery(0, "VERTIFICATE_DDA_CODE", v3, 1, w5.broker_acc);
                                    // The log line replaces "&PASSWORD=<code>" with asterisks.
                                    // When the code is empty, the replacement only matches the
                                    // bare "&PASSWORD=" key.
                                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this
                                                                                 , new string[] { "GeneralQuery strQueryName=VERTIFICATE_DDA_CODE strQueryParam=" + v3.Replace("&PASSWORD=" + v1, "&PASSWORD=***")
                                                                                                + " strAcctMask="+w5.broker_acc});
                                }
                                else if (memberAPI != null)
                                {
                                    object param3 = "ACCOUNT:VERTIFICATE_DDA_CODE";
                                    // param3 is passed by ref, so DoSomething may write a value
                                    // back, but nothing reads it after the call. The function
                                    // number 10 is the same one used for the plain VERTIFICATE
                                    // query below.
                                    memberAPI.DoSomething(10, 0, v3, ref param3);
                                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this
                                                                                 , new string[] { "DoSomething FuncType=" + 10.ToString()
                                                                                                + " param2=" + v3.Replace("&PASSWORD=" + v1, "&PASSWORD=***")
                                                                                                + " param3=ACCOUNT:VERTIFICATE_DDA_CODE"});
                                }
                                return;
                            }
                            // IsChecked is a nullable bool, so an indeterminate checkbox counts as
                            // unchecked and sends EXPIRE=0.
                            if (w5.checkBox_remember.IsChecked == true)
                            {
                                v3 += "&EXPIRE=1";
                            }
                            else
                            {
                                v3 += "&EXPIRE=0";
                            }
                            // Example: mask "A1", code "5678" and a checked box send
                            // "ACCOUNT_MASK=A1&PASSWORD=5678&EXPIRE=1". The log shows
                            // "ACCOUNT_MASK=A1&PASSWORD=***&EXPIRE=1".
                            if (QuoteAPI != null)
                            {
                                QuoteAPI.GeneralQuery(0, "VERTIFICATE", v3, 1, w5.broker_acc);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this
                                                                             , new string[] { "GeneralQuery strQueryName=VERTIFICATE strQueryParam=" + v3.Replace("&PASSWORD=" + v1, "&PASSWORD=***")
                                                                                                + " strAcctMask=" + w5.broker_acc});
                            }
                            else if (memberAPI != null)
                            {
                                // The account-side path names its query VERTIFICATE in param3,
                                // where the contact-list path above used VERTIFICATE_DDA_CODE. As
                                // there, QuoteAPI is preferred and nothing is sent when both APIs
                                // are null.
                                object param3 = "ACCOUNT:VERTIFICATE";
                                memberAPI.DoSomething(10, 0, v3, ref param3);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this
                                                                             , new string[] { "DoSomething FuncType=" + 10.ToString()
                                                                                                + " param2=" + v3.Replace("&PASSWORD=" + v1, "&PASSWORD=***")
                                                                                                + " param3=ACCOUNT:VERTIFICATE"});                             
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam });
                        }
                    }));
                    break;
                case "ServiceOff":
                    // Invoke again, so the sender waits until the tray message has been requested
                    // on the UI thread.
                    Dispatcher.Invoke(new Action(delegate ()
                    {
                        try
                        {
                            // The payload is expected to be a JSON object with Title and Msg;
                            // AppID is optional. Any other JSON value makes the indexer or cast
                            // throw, and the catch below logs it.
                            object v1 = Newtonsoft.Json.JsonConvert.DeserializeObject(strParam);
                            // A payload that deserializes to null is skipped with no message and
                            // no log entry. Malformed JSON throws instead and lands in the catch.
                            if (v1 != null)
                            {
                                JObject jo = v1 as JObject;
                                // The indexer returns null for a missing key, so ToString throws
                                // on a payload without Title or Msg, and no message is shown.
                                // AppID alone is checked before use.
                                string title = jo["Title"].ToString();
                                string msg = jo["Msg"].ToString();
                                string appid = "";
                                if (jo["AppID"] != null)
                                {
                                    appid = jo["AppID"].ToString();
                                }
                                // Only title, message and appid come from the payload. Every other
                                // argument is fixed, so the tray message differs between calls
                                // only in those three values.
                                ShowSystemTrayMessage(title, msg, "", appid, "", false, 0, 0, "", "", "", "", true);
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam });
                        }
                    }));
                    break;
                case "MANAGER_MSG":
                    // The MANAGER_MSG sub-commands are told apart by prefix. EXEC_APP must exclude
                    // EXEC_APP_RESULT, which shares that prefix and has its own branch.
                    if (strParam.StartsWith("SYSTEM_UPDATE"))
                    {
                        // Only the prefix matters here. The rest of strParam is not read, and
                        // DoSystemUpdate takes no argument from the message.
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                DoSystemUpdate();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam });
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (strParam.StartsWith("SYSTEM_UPGRADE_NEW_VERSION"))//如果有替代產品
                    {
                        // BeginInvoke returns at once, so the process scan, the dialog and the
                        // update start later on the UI thread, after ProcessRequest has returned.
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                bool show_msg = false;
                                // Example: UpdateBeta "1" with OnlyRelease unset reads the default
                                // "1", so show_msg stays false. Any UpdateBeta other than "1" or
                                // "2" also leaves it false.
                                if (UpdateBeta == "2")
                                {
                                    show_msg = true;
                                }
                                else if (UpdateBeta == "1" && ((String)I4Framework.Func.GetAppCommonProperty("OnlyRelease", "1")).ToString() == "0")
                                {
                                    show_msg = true;
                                }
                                else
                                {
                                    show_msg = false;
                                }

                                // Logs the UpdateReview and OnlyRelease settings before the TCore
                                // check below, so the log shows which settings applied to the
                                // decision.
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, null, new string[] { "7 UpdateReview=" + I4Framework.Func.GetAppGlobalPermanentData("UpdateReview", "0", false)
                                    + " OnlyRelease=" + ((String)I4Framework.Func.GetAppCommonProperty("OnlyRelease", "0")).ToString() });

                                // When TCore is marked in alertAppid and the beta or release
                                // settings do not allow the message, a dialog is shown and nothing
                                // is upgraded. UpdateBeta "2" always allows it. UpdateBeta "1"
                                // allows it only when OnlyRelease is "0".
                                if (alertAppid.ContainsKey("TCore") && show_msg == false)
                                {
                                    DialogWindow w = new DialogWindow(8, true);
                                    // Owner and placement are set inside their own try. If reading
                                    // the main window throws, the catch centres the dialog, shows
                                    // it in the taskbar and builds its title from the resource
                                    // strings and the culture postfix, so it can still be found
                                    // without an owner.
                                    try
                                    {
                                        // An owner is set only when the main window is allowed and
                                        // loaded. Otherwise the dialog stands alone.
                                        if ((DoNotShowMainWindow != "1") && Application.Current.MainWindow.IsLoaded)
                                        {
                                            w.Owner = Application.Current.MainWindow;
                                        }
                                        // Layout "4" centres the dialog on the screen even when it
                                        // has an owner.
                                        if (MainWindowPostfix == "4")
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        w.ShowInTaskbar = true;
                                        w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", ((String)I4Framework.Func.GetResource("App.Name", "")).ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                                    }
                                    // After the modal dialog closes the handler returns, so in
                                    // this case no process is scanned, nothing is queued and no
                                    // update starts.
                                    w.ShowDialog();
                                    return;
                                }

                                // The upgrade message is comma-separated. Its first field is
                                // treated as the appid, and its seventh field, when present, as
                                // the action.
                                string[] v1 = strParam.Split(',');
                                // Split always returns at least one element, so v1[0] exists. With
                                // no comma at all, the whole payload is used as appid.
                                string appid = v1[0];

                                //查找所有行程,包含TCore2023升級的2022 EasyHelp
                                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                using (var results = searcher.Get())
                                {
                                    // Joins live processes with the WMI rows on the process id, so
                                    // each process comes paired with its executable path and
                                    // command line. Processes whose path WMI cannot read come back
                                    // with a null Path and are skipped below.
                                    var query = from p in Process.GetProcesses()
                                                join mo in results.Cast<ManagementObject>()
                                                on p.Id equals (int)(uint)mo["ProcessId"]
                                                select new
                                                {
                                                    // Each joined row pairs a Process object with the
                                                    // WMI path and command line. CommandLine is selected
                                                    // but not read below.
                                                    Process = p,
                                                    Path = (string)mo["ExecutablePath"],
                                                    CommandLine = (string)mo["CommandLine"],
                                                };
                                    // param stays empty when no process matches. The queueing step
                                    // below then falls back to the original message.
                                    string param = "";
                                    // The LINQ join runs lazily when the foreach enumerates it.
                                    // ProcessId is unboxed as uint first because WMI boxes it as
                                    // uint32, and a direct int unboxing would throw.
                                    foreach (var item in query)
                                    {
                                        try
                                        {
                                            if (item.Path == null)
                                            {
                                                continue;
                                            }
                                            // A process matches when its executable lives under
                                            // AppFiles\<appid>\ in the app root. Only the first
                                            // match is used.
                                            if (item.Path.StartsWith(I4Framework.Prop.AppRootPath + @"AppFiles\" + appid + @"\"))
                                            {
                                                // The matched process's window handle is looked up
                                                // by process id through MyProcess2, and its
                                                // placement is read into wndpl.
                                                int processID = item.Process.Id;
                                                IntPtr hParent = new MyProcess2().FindWindowsHandle(processID);
                                                WINDOWPLACEMENT wndpl = new WINDOWPLACEMENT();
                                                // GetWindowPlacement fills wndpl in place.
                                                // rcNormalPosition is the window's restored
                                                // rectangle, which is reported even while the window
                                                // is minimized or maximized.
                                                GetWindowPlacement(hParent, ref wndpl);
                                                // The four rcNormalPosition fields are read as left,
                                                // top, right and bottom, and the size is taken as
                                                // their difference below. The placement string
                                                // therefore carries what is stored in Width and
                                                // Height as its third and fourth values.
                                                int l = wndpl.rcNormalPosition.X;
                                                int t = wndpl.rcNormalPosition.Y;
                                                int r = wndpl.rcNormalPosition.Width;
                                                int b = wndpl.rcNormalPosition.Height;
                                                // showCmd holds the window's show state and is
                                                // forwarded unchanged as the sixth field of the
                                                // rebuilt string.
                                                int s = wndpl.showCmd;
                                                string act = "";
                                                // The seventh field is read only when present, so a
                                                // shorter message gives an empty action instead of
                                                // an index error.
                                                if (v1.Length > 6)
                                                {
                                                    act = v1[6];
                                                }
                                                //如果新畫面的寬度小於300或高度小於300,代表新畫面為縮小成下方工作列,此時不留存上一次的右下座標
                                                int w1 = r - l;
                                                int h = b - t;
                                                // The captured rectangle is treated as a minimized
                                                // (taskbar) placement when its derived width or
                                                // height is under 300. The right and bottom are then
                                                // sent as -1 so the previous bottom-right corner is
                                                // not kept. Example: X=100, Y=50, Width=350,
                                                // Height=300 gives w1=250 and h=250, so r and b
                                                // become -1.
                                                if (w1 < 300 || h < 300)
                                                {
                                                    r = -1;
                                                    b = -1;
                                                }

                                                // Rebuilt launch string:
                                                // appid,left,top,right,bottom,showCmd,action. The
                                                // seventh field of the incoming message is carried
                                                // over as the action when present, and is empty
                                                // otherwise.
                                                param = v1[0] + "," + l.ToString() + "," + t.ToString()
                                                             + "," + r.ToString() + "," + b.ToString() + "," + s.ToString() + "," + act;

                                                break;
                                            }
                                        }
                                        catch (Exception ex2)
                                        {
                                            // A failure on one process is logged and the scan
                                            // moves on to the next, so one unreadable process does
                                            // not stop the search.
                                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex2.Message + Environment.NewLine + ex2.StackTrace });
                                        }
                                    }

                                    //2020/10/19 如果not found,會發生InvalidCastException而跳出,影響後續程序
                                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        // Page 2,1 is shown before the app list is searched. It is
                                        // shown whether or not the appid is found.
                                        ShowPage(2, 1);
                                        foreach (AppListItemSmall c in AppManagement.self.stackPanel.Children)
                                        {
                                            if (c == null)
                                            {
                                                continue;
                                            }
                                            // Only the first list entry with a matching appid is
                                            // considered. The loop breaks whether or not that app
                                            // has a pending update.
                                            if (c.appId == appid)
                                            {
                                                // An app that is not in hash_update_app is left
                                                // alone: nothing is queued for it and no update
                                                // starts.
                                                if (self.hash_update_app.ContainsKey(c.appId))
                                                {
                                                    if (param == "")
                                                    {
                                                        // When no running process of the app was matched,
                                                        // the original message is queued unchanged. When one
                                                        // was matched, the captured window placement is
                                                        // queued instead. Either way the app is only
                                                        // launched after the update download completes.
                                                        hash_waitToExec_app[appid] = strParam;
                                                    }
                                                    else
                                                    {
                                                        hash_waitToExec_app[appid] = param;
                                                    }
                                                    //2018/8/8 更改為直接下載完成後才執行,否則EasyHelpW會馬上依照舊版AppInfo.xml的SerLine找oldVersion下載升級,此時SerLine可能已被系統覆蓋為New版...
                                                    c.DoUpdate(null, 2, false, true, false, true);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In the classic layout the same search runs over
                                        // stackPanel1. Children that are not AppListItem are
                                        // skipped through the as cast.
                                        foreach (object child in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem c2 = child as AppListItem;
                                            if (c2 == null)
                                            {
                                                continue;
                                            }
                                            if (c2.appId == appid)
                                            {
                                                // The same queue-then-update rule as the branch
                                                // above. An existing entry for appid in
                                                // hash_waitToExec_app is overwritten by the indexer,
                                                // not duplicated.
                                                if (self.hash_update_app.ContainsKey(c2.appId))
                                                {
                                                    if (param == "")
                                                    {
                                                        hash_waitToExec_app[appid] = strParam;
                                                    }
                                                    else
                                                    {
                                                        hash_waitToExec_app[appid] = param;
                                                    }
                                                    //2018/8/8 更改為直接下載完成後才執行,否則EasyHelpW會馬上依照舊版AppInfo.xml的SerLine找oldVersion下載升級,此時SerLine可能已被系統覆蓋為New版...
                                                    c2.DoUpdate(2, false, true);
                                                }
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the topic and payload, so a failed upgrade request can be
                                // matched to the message that caused it.
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam });
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (strParam.StartsWith("EXEC_APP") && !strParam.StartsWith("EXEC_APP_RESULT"))
                    {
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                // In layout "4", EXEC_APP only opens page 1,1 in the app store
                                // window and returns, so none of the parsing below runs for that
                                // layout.
                                if (MainWindowPostfix == "4")
                                {
                                    // page1_3 is attached to the app store window only while its
                                    // Content is still null. Later calls keep whatever content is
                                    // already there.
                                    if (appStoreWin.Context.Content == null)
                                    {
                                        appStoreWin.Context.Content = page1_3;
                                    }
                                   
                                    // ShowPage(1, 1) is reached whatever the payload holds,
                                    // because the early return skips all of the parsing for this
                                    // layout.
                                    ShowPage(1, 1);
                                    return;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    ShowMainWindow(true, -1, -1, -1);
                                    return;
                                }
                                double ScaleX = -1;
                                double ScaleY = -1;
                                // Space-separated forms. With three or more parts, part 1 is the
                                // appid whose info page is opened and part 2 holds
                                // "scaleX,scaleY". With two parts, part 0 is a page "a,b" or a
                                // single page number, and part 1 holds the scale. With one part,
                                // it holds the scale alone.
                                string[] v1 = strParam.Split(' ');
                                if (v1.Length > 2)
                                {
                                    // NewAppManager "1" skips the info-page lookup, but still
                                    // reads the scale from part 2.
                                    if (NewAppManager != "1")
                                    {
                                        // For NewAppManager "2" the item is searched in wrapPanel
                                        // and opens its own info page. Otherwise the shared
                                        // AppInfoPage is filled from the item found in
                                        // stackPanel1.
                                        if (NewAppManager == "2"|| MainWindowPostfix == "4")
                                        {
                                            AppListItem v2 = null;
                                            foreach (object child in AppList.self.wrapPanel.Children)
                                            {
                                                AppListItem item = child as AppListItem;
                                                if (item != null && item.appId == v1[1])
                                                {
                                                    v2 = item;
                                                    break;
                                                }
                                            }
                                            if (v2 != null)
                                            {
                                                v2.GoToInfoPage();
                                            }
                                        }
                                        else
                                        {
                                            AppListItem v2 = null;
                                            foreach (object child in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem item = child as AppListItem;
                                                if (item != null && item.appId == v1[1])
                                                {
                                                    v2 = item;
                                                    break;
                                                }
                                            }
                                            if (v2 != null)
                                            {
                                                // AppInfoPage.self is created once and reused for
                                                // every app. Each field below is overwritten from
                                                // the list item, so no value is kept from the app
                                                // shown before.
                                                if (AppInfoPage.self == null)
                                                {
                                                    AppInfoPage.self = new AppInfoPage();
                                                }
                                                AppInfoPage.self.appId = v2.appId;
                                                AppInfoPage.self.appName = v2.appName;
                                                AppInfoPage.self.image.Source = v2.image.Source;
                                                AppInfoPage.self.appVersion = v2.appVersion;
                                                AppInfoPage.self.appNewVersion = v2.appNewVersion;
                                                AppInfoPage.self.exeFileName = v2.ExeFileName;
                                                AppInfoPage.self.statusCode = v2.statusCode;
                                                // The shared info page replaces whatever the content
                                                // area of self was showing.
                                                self.Context.Content = AppInfoPage.self;
                                            }

                                        }
                                    }
                                    // A scale is set only when the part holds exactly two
                                    // comma-separated values. Example: "1.25,1.5" gives ScaleX
                                    // 1.25 and ScaleY 1.5. "1.25" alone leaves both at -1.
                                    // TryParse here follows the current culture.
                                    string[] v3 = v1[2].Split(',');
                                    if (v3.Length == 2)
                                    {
                                        // Parse failures leave the scale at 0, not -1. TryParse
                                        // writes 0 to its out value on failure.
                                        Double.TryParse(v3[0], out ScaleX);
                                        Double.TryParse(v3[1], out ScaleY);
                                    }
                                }
                                else if (v1.Length > 1)
                                {
                                    // With a comma, both values must parse to at least 1. Without
                                    // one, the whole part must parse as an integer, and that
                                    // number becomes the page with sub-page 1.
                                    string[] v2 = v1[0].Split(',');
                                    if (v2.Length > 1)
                                    {
                                        int a, b;
                                        a = -1; b = -1;
                                        Int32.TryParse(v2[0], out a);
                                        Int32.TryParse(v2[1], out b);
                                        // The page is switched only when both numbers parse to at
                                        // least 1. A parse failure leaves 0, which is rejected
                                        // here.
                                        if (a >= 1 && b >= 1)
                                        {
                                            ShowPage(a, b);
                                        }
                                    }
                                    else
                                    {
                                        int x = -1;
                                        // A single page number is accepted whenever it parses,
                                        // including 0 or a negative value, unlike the pair form
                                        // with its lower limit of 1.
                                        if (Int32.TryParse(v1[0], out x) == true)
                                        {
                                            ShowPage(x, 1);
                                        }
                                    }
                                    // In this form the scale always comes from part 1, whether or
                                    // not a page was switched.
                                    string[] v3 = v1[1].Split(',');
                                    if (v3.Length == 2)
                                    {
                                        Double.TryParse(v3[0], out ScaleX);
                                        Double.TryParse(v3[1], out ScaleY);
                                    }
                                }
                                else if (v1.Length == 1)
                                {
                                    // A lone part is read only as a scale pair and never switches
                                    // pages.
                                    string[] v2 = v1[0].Split(',');
                                    if (v2.Length == 2)
                                    {
                                        Double.TryParse(v2[0], out ScaleX);
                                        Double.TryParse(v2[1], out ScaleY);
                                    }
                                }
                                // -1 for a scale means no value came with the message.
                                ShowMainWindow(true, ScaleX, ScaleY, -1);
                            }
                            catch (Exception ex)
                            {
                                // This log records only the exception, not the topic or payload.
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (strParam.StartsWith("EXEC_APP_RESULT"))
                    {
                        // EXEC_APP_RESULT parses the same three payload forms as EXEC_APP. Layout
                        // "4" is handled at the end instead of by an early return, so the page and
                        // info-page steps also run for it.
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                double ScaleX = -1;
                                double ScaleY = -1;
                                string[] v1 = strParam.Split(' ');
                                if (v1.Length > 2)
                                {
                                    if (NewAppManager != "1")
                                    {
                                        if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            AppListItem v2 = null;
                                            foreach (object child in AppList.self.wrapPanel.Children)
                                            {
                                                AppListItem item = child as AppListItem;
                                                if (item != null && item.appId == v1[1])
                                                {
                                                    v2 = item;
                                                    break;
                                                }
                                            }
                                            if (v2 != null)
                                            {
                                                v2.GoToInfoPage();
                                            }
                                        }
                                        else
                                        {
                                            AppListItem v2 = null;
                                            foreach (object child in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem item = child as AppListItem;
                                                if (item != null && item.appId == v1[1])
                                                {
                                                    v2 = item;
                                                    break;
                                                }
                                            }
                                            if (v2 != null)
                                            {
                                                // The same lazily created shared AppInfoPage as in
                                                // EXEC_APP, filled field by field from the matching
                                                // list item.
                                                if (AppInfoPage.self == null)
                                                {
                                                    AppInfoPage.self = new AppInfoPage();
                                                }
                                                AppInfoPage.self.appId = v2.appId;
                                                AppInfoPage.self.appName = v2.appName;
                                                AppInfoPage.self.image.Source = v2.image.Source;
                                                AppInfoPage.self.appVersion = v2.appVersion;
                                                AppInfoPage.self.appNewVersion = v2.appNewVersion;
                                                AppInfoPage.self.exeFileName = v2.ExeFileName;
                                                AppInfoPage.self.statusCode = v2.statusCode;
                                                self.Context.Content = AppInfoPage.self;
                                            }

                                        }
                                    }
                                    // As in EXEC_APP, a pair that does not split into two values
                                    // leaves the scale at -1, and a value that fails to parse
                                    // becomes 0.
                                    string[] v3 = v1[2].Split(',');
                                    if (v3.Length == 2)
                                    {
                                        Double.TryParse(v3[0], out ScaleX);
                                        Double.TryParse(v3[1], out ScaleY);
                                    }
                                }
                                else if (v1.Length > 1)
                                {
                                    string[] v2 = v1[0].Split(',');
                                    if (v2.Length > 1)
                                    {
                                        int a, b;
                                        a = -1; b = -1;
                                        Int32.TryParse(v2[0], out a);
                                        Int32.TryParse(v2[1], out b);
                                        if (a >= 1 && b >= 1)
                                        {
                                            ShowPage(a, b);
                                        }
                                    }
                                    else
                                    {
                                        int x = -1;
                                        if (Int32.TryParse(v1[0], out x) == true)
                                        {
                                            ShowPage(x, 1);
                                        }
                                    }
                                    string[] v3 = v1[1].Split(',');
                                    if (v3.Length == 2)
                                    {
                                        Double.TryParse(v3[0], out ScaleX);
                                        Double.TryParse(v3[1], out ScaleY);
                                    }
                                }
                                else if (v1.Length == 1)
                                {
                                    string[] v2 = v1[0].Split(',');
                                    if (v2.Length == 2)
                                    {
                                        Double.TryParse(v2[0], out ScaleX);
                                        Double.TryParse(v2[1], out ScaleY);
                                    }
                                    // In layout "4", the window is shown without scaling, and only
                                    // for the one-part form. The final call below is skipped for
                                    // that layout.
                                    if (MainWindowPostfix == "4")
                                    {
                                        ShowMainWindow(true, -1, -1, -1);
                                    }
                                }
                                // For layout "4" with two or more parts, neither ShowMainWindow
                                // call runs, so only the page or info-page step takes effect.
                                if (MainWindowPostfix != "4" )
                                {
                                    ShowMainWindow(true, ScaleX, ScaleY, -1);
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (strParam.StartsWith("RUNAS_APP"))
                    {
                        // Queued like the others. The whole check, dialog and launch run later on
                        // the UI thread.
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                //取得App的子應用程式配置
                                string[] v1 = strParam.Split('?');
                                // Example: "X?mode=1" gives appid "X" and p "mode=1". With no '?',
                                // p is empty and the whole payload is used as appid. Text after a
                                // second '?' is dropped.
                                string appid = v1[0];
                                string p = "";
                                if (v1.Length > 1)
                                {
                                    p = v1[1];
                                }

                                // disOldVersion is always true in this handler and is passed
                                // unchanged to ExecRunAsApp.
                                bool disOldVersion = true;

                                //檢查是否有AppInfo.xml
                                if (File.Exists(appPath + appid + "\\" + "AppInfo.xml") == true)
                                {
                                    // An AppInfo.xml under appPath plus appid is taken to mean the
                                    // app is present, and ExecRunAsApp is called. Otherwise the
                                    // user gets a dialog and is taken to the app's info page.
                                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this,
                                                                         new string[] { "[ExecRunAsApp] 1" });
                                    ExecRunAsApp(appid, p, disOldVersion);
                                }
                                else
                                {
                                    // The main window is activated first, before the name lookup
                                    // and the dialog.
                                    SystemWindows.GlobalActivate(Application.Current.MainWindow);
                                    string appname = "";
                                    // The display name comes from list_appListItemSmall in the new
                                    // layouts and from stackPanel2 in the classic one. The first
                                    // matching entry wins.
                                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        foreach (AppListItemSmall c in MainContent.list_appListItemSmall)
                                        {
                                            if (c.appId == appid)
                                            {
                                                appname = c.appName;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (object child in AppList.self.stackPanel2.Children)
                                        {
                                            AppListItem c = child as AppListItem;
                                            if (c != null && c.appId == appid)
                                            {
                                                appname = c.appName;
                                                break;
                                            }
                                        }
                                    }

                                    // Falls back to the literal APP when no entry matches, so the
                                    // dialog always gets a name to show.
                                    if(appname == "")
                                    {
                                        appname = "APP";
                                    }

                                    // The resolved name is passed to DialogWindow for the dialog's
                                    // text.
                                    DialogWindow w = new DialogWindow(30, true, appname);
                                    // Owner and placement use the same try and catch as the
                                    // upgrade dialog. A failure centres the window, shows it in
                                    // the taskbar and sets a resource-built title.
                                    try
                                    {
                                        if ((DoNotShowMainWindow != "1") && Application.Current.MainWindow.IsLoaded)
                                        {
                                            w.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        w.ShowInTaskbar = true;
                                        w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", ((String)I4Framework.Func.GetResource("App.Name", "")).ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                                    }
                                    w.ShowDialog();

                                    // After the modal dialog closes, the info page for appid is
                                    // opened, even though its AppInfo.xml was not found.
                                    ShowAppInfoPage(appid);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs only the exception. The appid and payload are not recorded.
                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (strParam.StartsWith("VERTIFICATE_RESULT"))
                    {
                        // At least four space-separated parts are required. The fourth is shown as
                        // the message in the open verification window for that account mask. A
                        // result for an account with no open window is dropped.
                        String[] v1 = strParam.Split(' ');
                        if (v1.Length > 3)
                        {
                            // The account mask is read from the key-value segments of the whole
                            // payload, while the message is taken by position as the fourth part.
                            String broker_acc = Functions.GetValueFromKeyValueSeg(strParam, "ACCOUNT_MASK");
                            String errmsg = v1[3];
                            // broker_acc and errmsg are worked out on the calling thread and
                            // captured by the queued delegate, so only the window update runs on
                            // the UI thread.
                            Dispatcher.BeginInvoke(new Action(
                                delegate ()
                                {
                                    try
                                    {
                                        // dict_win is keyed by account mask and read on the UI
                                        // thread, where the verification windows live. A missing
                                        // key is not an error.
                                        if (AuthenticationTwoStepWindow.dict_win.ContainsKey(broker_acc))
                                        {
                                            AuthenticationTwoStepWindow.dict_win[broker_acc].textBlock_msg.Text = errmsg;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this,
                                                                                            new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                }), DispatcherPriority.Normal);
                        }
                    }
                    else if (strParam.StartsWith("BLOCKED_OBTAIN"))
                    {
                        // Only the prefix is used; no field of the payload is read.
                        Dispatcher.BeginInvoke(new Action(
                            delegate ()
                            {
                                // memberListRet.brokerList[0] throws when the member list is
                                // missing or empty. The catch then logs it, and no settlement
                                // window is shown, even if some are open.
                                try
                                {
                                    // Prefers the settlement window of the first broker in the
                                    // member list. Otherwise it shows whichever open window the
                                    // dictionary enumerates first. Nothing happens when none are
                                    // open.
                                    if (SettlementWindow.dict_win.ContainsKey(memberListRet.brokerList[0].BrokerID))
                                    {
                                        ShowSettlementWindow(memberListRet.brokerList[0].BrokerID);
                                        return;
                                    }
                                    else
                                    {
                                        foreach (KeyValuePair<string, SettlementWindow> kvp in SettlementWindow.dict_win)
                                        {
                                            ShowSettlementWindow(kvp.Key);
                                            return;
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.ERROR, this,
                                                                                        new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }), DispatcherPriority.Normal);
                    }

                    else if (strParam.StartsWith("GroupFlush-ManualForceFlush"))
                    {
                        // Expected fields: tag,processId,appid,count. The dialog is raised only
                        // when count is at least 1, so a message missing the count field never
                        // shows it.
                        String[] v1 = strParam.Split(new char[] { ',' });
                        if (v1.Length > 1)
                        {
                            // ProcessID stays 0 when the second field does not parse, and the
                            // reply then names process 0.
                            Int32 ProcessID = 0;
                            Int32.TryParse(v1[1], out ProcessID);
                            Int32 Count = 0;
                            if (v1.Length >= 4)
                            {
                                Int32.TryParse(v1[3], out Count);
                            }
                            if (Count >= 1)
                            {
                                // Count of 1 or more already implies at least four fields, so
                                // v1[2] exists when appid is read here.
                                String appid = v1[2];
                                Dispatcher.BeginInvoke(new Action(
                                    delegate ()
                                    {
                                        try
                                        {
                                            // The dialog and its reply run later on the UI thread.
                                            // The values parsed above are captured by the
                                            // delegate.
                                            DialogWindow w2 = new DialogWindow(72, true);
                                            // The owner is set only when the main window is
                                            // allowed and loaded. Unlike the other dialogs, there
                                            // is no catch-based fallback, so a failure here skips
                                            // the dialog and the reply.
                                            if ((DoNotShowMainWindow != "1") && Application.Current.MainWindow.IsLoaded)
                                            {
                                                w2.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainWindowPostfix == "4")
                                            {
                                                w2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }

                                            // Falls back to the raw appid when no list entry has a
                                            // matching name.
                                            String appname = appid;
                                            // Only list_appListItemSmall is searched here,
                                            // whatever the layout setting.
                                            foreach (AppListItemSmall item in list_appListItemSmall)
                                            {
                                                if (item.appId == appid)
                                                {
                                                    appname = item.appName;
                                                    break;
                                                }
                                            }
                                            
                                            // The dialog text carries [APPNAME] and [COUNT]
                                            // placeholders. Example: a name "Demo" and Count 3
                                            // replace them with "Demo" and "3".
                                            w2.text3.Text = w2.text3.Text.Replace("[APPNAME]", appname).Replace("[COUNT]", Count.ToString());
                                            w2.ShowDialog();

                                            // A null DialogResult means the dialog closed without
                                            // a choice, and no reply is published. Otherwise
                                            // Action=1 confirms and Action=0 declines, and the
                                            // reply is keyed by the process id from the request.
                                            if (w2.DialogResult != null)
                                            {
                                                String fun = "";
                                                if (w2.DialogResult == true)
                                                {
                                                    fun = "1";
                                                }
                                                else
                                                {
                                                    fun = "0";
                                                }

                                                // Example: process id 1234 and a confirm give
                                                // "ProcessID=1234;Action=1".
                                                String Msg0 = "ProcessID=" + ProcessID.ToString() + ";Action=" + fun;
                                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "send topic MANAGER_MSG "
                                                    + 2.ToString() + " " + Msg0 });
                                                object target = "";
                                                // The reply goes out on the MANAGER_MSG topic with
                                                // type 2 through memberAPI. If memberAPI is null the
                                                // call throws, the catch logs it and no reply is
                                                // sent.
                                                memberAPI.TopicPublish("MANAGER_MSG", 2, Msg0, ref target);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this,
                                                                                                new string[] { ex.Message + Environment.NewLine + ex.StackTrace});
                                        }
                                    }), DispatcherPriority.Normal);
                            }
                        }
                    }
                    // Every MANAGER_MSG branch ends here. A payload with no matching prefix does
                    // nothing and writes no log.
                    break;
                default:
                    break;
            }
        }
    }
}
