/*
 * Routes member-service topic messages by name to MainContent actions. HandleMemberAPIOnSetTopic
 * unpacks a MemberAPIOnSetTopicStruct and switches on strTopic. Some cases reply through
 * memberAPI.TopicPublish, some call helpers such as HandleGeneralQueryMessage, DoCheckAppUpdate,
 * DoCheckSystemUpdate and App_ShowSettlement, and many open or reuse a single window kept in a
 * MainContent field. The handler shares state with the rest of MainContent, including
 * dict_pid_appid, hash_update_app, hash_waitToExec_app, ReportCount_data, reportCount_stack,
 * PopReportCountTimer, AccessToken and the window fields. The process-closing cases query WMI and
 * kill matching processes on the calling thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using I4Framework;
using Xceed.Wpf.Toolkit;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices.AccountManagement;
using APPManager.SystemManager;
using QuasaVan;
using ReadINI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.WebRequestMethods;
using TCMemberLoginAPILib;
using System.Windows.Interop;
using System.Windows.Threading;
using APPManager.WebModules;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Handles one topic message from the member service. state must be a
        /// MemberAPIOnSetTopicStruct. Work that touches windows or controls is queued to the
        /// Dispatcher, and other work runs on the calling thread. Any exception thrown directly
        /// here is logged as FATAL and not rethrown.
        /// </summary>
        private void HandleMemberAPIOnSetTopic(Object state)
        {
            try
            {
                // Nothing checks the type before the cast, so any other state object throws here
                // and the call ends in the outer catch with nothing handled.
                var args = (MemberAPIOnSetTopicStruct)state;
                var strTopic = args.strTopic;
                var lParam = args.lParam;
                var strParam = args.strParam;
                var pvparam = args.pvparam;

                // A null topic, like any topic not listed below, passes through without action.
                if (strTopic != null)
                {
                    switch (strTopic)
                    {
                        // The request's lParam and strParam are not read. The reply carries the
                        // stored timeDiff as its numeric parameter and an empty string.
                        case "App_GetServerTimeDiff":
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic App_OnServerTimeDiff " + timeDiff.ToString());
                            memberAPI.TopicPublish("App_OnServerTimeDiff", timeDiff, "", ref _nothing);
                        }
                        break;

                        case "TCore_Msg":
                            {
                                // strParam holds ';'-separated "key=value" segments. ProcessID
                                // carries over between segments, so a Count segment pairs with
                                // the ProcessID before it.
                                string[] arstr = strParam.Split(';');

                                // Maps each process id to its latest positive Count.
                                // "ProcessID=10;Count=3;ProcessID=20;Count=0;Count=5" gives 10→3
                                // and 20→5: the zero count is dropped, and Count=5 still pairs
                                // with 20. A Count before any ProcessID is stored under id 0.
                                Dictionary<int, int> set = new Dictionary<int, int>();
                                {
                                var ProcessID = 0;
                                var Count = 0;
                                foreach (string str in arstr)
                                {
                                    // Segments without '=' are skipped. A value that fails to
                                    // parse is set to 0 by TryParse, so a bad ProcessID turns
                                    // later counts into entries for id 0.
                                    var arstr2 = str.Split('=');
                                    if (arstr2.Length > 1)
                                    {
                                        if (arstr2[0] == "ProcessID")
                                            int.TryParse(arstr2[1], out ProcessID);
                                        else if (arstr2[0] == "Count")
                                            int.TryParse(arstr2[1], out Count);
                                    }
                                    // Only positive counts are kept. A later entry for the same
                                    // key overwrites an earlier one.
                                    if (Count > 0)
                                    {
                                        set[ProcessID] = Count;
                                        Count = 0;
                                    }
                                }
                                }

                                // The inner Count > 0 check always passes, because only positive
                                // counts were stored above.
                                foreach (var ProcessID in set.Keys)
                                {
                                    var Count = set[ProcessID];
                                    if (Count > 0)
                                    {
                                        // Skips process ids that have no app id mapped in
                                        // dict_pid_appid.
                                        if (!dict_pid_appid.ContainsKey(ProcessID))
                                            continue;
                                        var appid = dict_pid_appid[ProcessID];
                                        // One delegate is queued for each mapped process id. Two
                                        // processes of the same app therefore update that app's
                                        // console window twice.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                        {
                                            try
                                            {
                                                // This lookup runs later on the UI thread. The catch
                                                // inside the delegate is needed because exceptions
                                                // from queued work never reach the outer catch.
                                                var appListItemSmall = AppManagement.self.GetCurrentAppListItemSmall(appid);
                                                if (appListItemSmall != null && appListItemSmall.ConsoleWindow != null)
                                                {
                                                    // Each matching console window gets the whole
                                                    // strParam, not only its own count.
                                                    appListItemSmall.ConsoleWindow.UpdateTopicCount(strParam);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                }
                            }
                        break;

                        case "TCore.Common.Data":
                        {
                            if (strParam == "ReportCount")
                            {
                                // pvparam carries the count as text and is compared as a string,
                                // so "05" and "5" count as different values.
                                var data = pvparam.ToString();
                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[memberAPI_OnSetTopic] ReportCount=" + data);
                                // Drops a ReportCount equal to the last one received, so repeats
                                // are neither stacked nor logged twice.
                                if (ReportCount_data == data)
                                    return;
                                ReportCount_data = data;

                                // Values wait on a stack, so the newest value is on top when
                                // PopReportCount runs.
                                reportCount_stack.Push(data);
                                
                                // A pending timer means a pop is already scheduled. The new value
                                // only waits on the stack and no second timer is created.
                                if (PopReportCountTimer != null)
                                    return;
                                // One-shot timer: it fires once after 1000 ms, because the period
                                // is 0.
                                PopReportCountTimer = new System.Threading.Timer(new TimerCallback(PopReportCount), null, 1000, 0);
                            }
                            else if (strParam == "MarketingCount")
                            {
                                int washCount = 0;
                                string data = pvparam.ToString();
                                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[MemberAPI_OnGeneralServiceUpdate] MarketingCount=" + data);
                                // A MarketingCount that is not numeric is treated as 0.
                                if (!int.TryParse(data, out washCount))
                                    washCount = 0;
                                m_MarketingCount = washCount;
                                // floatingModeData may not exist yet. m_MarketingCount still keeps
                                // the value in that case.
                                if (FloatingModeUserControl.floatingModeData != null)
                                {
                                    // The floating mode display gets the same parsed number as
                                    // m_MarketingCount.
                                    FloatingModeUserControl.floatingModeData.WashCount = washCount;
                                }
                            }
                        }
                        break;

                        case "COVER_SHORTAGE":
                        {
                            // COVER_SHORTAGE, QueryExecEtfOptExercise and HOLD_PROMPT all pass the
                            // topic as the tray title and strParam as the message.
                            // HandleGeneralQueryMessage turns an "ERROR:<code>" message into
                            // resource text before showing it.
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                        }
                        break;

                        case "GENERAL.QUERY.RETURN":
                        {
                            // All other query names arriving on GENERAL.QUERY.RETURN are ignored.
                            if (strParam == "QueryExecEtfOptExercise")
                            {
                                // Here the query name in strParam goes in as the topic and pvparam
                                // as the payload, unlike the other HandleGeneralQueryMessage
                                // calls.
                                HandleGeneralQueryMessage(lParam, strParam, pvparam);
                            }
                        }
                        break;

                        case "Do_QueryExecEtfOptExercise":
                        {
                            // Without QuoteAPI the request is dropped, and nothing is logged.
                            if (QuoteAPI != null)
                            {
                                var user_data = strParam;
                                var count = 1;
                                // strParam is passed through as user data, so the result on
                                // GENERAL.QUERY.RETURN can be matched to the request.
                                QuoteAPI.GeneralQuery(count, "QueryExecEtfOptExercise", "", 1, user_data);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + user_data);
                            }
                        }
                        break;

                        case "QueryExecEtfOptExercise":
                        {
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                        }
                        break;

                        case "HOLD_PROMPT":
                        {
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                        }
                        break;

                        case "NEED_CHECK_TRADE_PASSWORD":
                        {
                            // This case runs on the calling thread, not the Dispatcher. strParam
                            // goes straight to ShowTradePasswordWindow, the same method
                            // CheckTradePassword calls with "BrokerID-InventorID" strings.
                            var msg = strParam;
                            // The trade password is fetched before the prompt window is shown.
                            GetTradePassword();

                            ShowTradePasswordWindow(msg);
                        }
                        break;

                        case "CHECK_TRADE_PASSWORD_UPDATE":
                        {
                            // The result is forwarded unchanged through Func.SendMessage under the
                            // ChangeTradePwdResult group. Nothing else is done here.
                            Func.SendMessage(this, Define.MessageType.Condition, strParam, "ChangeTradePwdResult");
                        }
                        break;

                        case "PASSWORD_UPDATE":
                        {
                            // ChangePwdResult is sent before the field count check, so even a
                            // strParam too short for the rest is still forwarded.
                            Func.SendMessage(this, Define.MessageType.Condition, strParam, "ChangePwdResult");
                            // Expected form is "broker-account,...,...,result" with at least four
                            // comma fields. Shorter input leaves the whole handler.
                            var arstr = strParam.ToString().Split(',');
                            if (arstr.Length < 4)
                                return;
                            // With TradeBrokerID "B1" and login_id "u1", the input "B1-u1 ,x,y, 0"
                            // matches after trimming and has field 3 "0", so both saved member
                            // passwords are cleared. The middle two fields are not read.
                            string broker_account1 = arstr[0].Trim();
                            // Saved member passwords are cleared only when field 3 is "0" and
                            // field 0 is this login's "TradeBrokerID-login_id".
                            if (arstr[3].Trim() == "0" && broker_account1 == Common.TradeBrokerID + "-" + login_id)
                            {
                                Func.SetAppCommonProperty("MemberPwd", "", false);
                                Func.SetAppCommonProperty("MemberPwd2", "", false);
                            }
                        }
                        break;

                        // All three trade password change topics take the same action.
                        case "TRADE.FIRSTNEEDCHANGE":
                        case "TRADE.WEAKEXPIRENEEDCHANGE":
                        case "TRADE.EXPIRENEEDCHANGE":
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    try
                                    {
                                        if (settingWin != null)
                                        {
                                            settingWin.Show();
                                            settingWin.Activate();
                                            // Opens the settings window on its tab at index 2.
                                            // This only works if settingWin already exists;
                                            // nothing is created here.
                                            settingWin.tabs_window.SelectedIndex = 2;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        break;

                        case "CTP_SETTLEMENT":
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                {
                                    // strParam is passed unchanged to Func.ShowMessage as its last
                                    // argument, with an empty first argument, on the UI thread.
                                    Func.ShowMessage("", true, false, false, strParam);
                                }));
                            }
                        break;

                        case "TRADE.VERTIFICATE":
                        {
                            // lParam 0 with an empty pvparam counts as a failed login. lParam 1,
                            // or any non-empty pvparam, counts as success. Other lParam values
                            // with an empty pvparam do nothing.
                            if (lParam == 0 && (pvparam == null || pvparam == ""))//登入失敗
                            {
                                // Both outcomes are reported as TradeConnection messages sent on
                                // the UI thread, so listeners never receive them on the member
                                // service thread.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    Func.SendMessage(this, Define.MessageType.TradeConnection, "-2");
                                }));
                            }
                            else if (lParam == 1 || pvparam != null && pvparam != "")//登入成功
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    Func.SendMessage(this, Define.MessageType.TradeConnection, "100");
                                    // The trade password is fetched and checked only after the
                                    // connection status "100" has been sent, and not in the
                                    // localization tool mode.
                                    GetTradePassword();
                                    if (Prop.IsLocalizationToolMode == false)
                                    {
                                        CheckTradePassword();
                                    }
                                }));
                            }
                        }
                        break;

                        case "TRADE.VERTIFICATE_ERROR":
                        {
                            // Both values start empty. A strParam without ';' fills only the
                            // account, leaving the message empty and the text "<account> ".
                            var broker_account = "";
                            var errmsg = "";
                            // strParam is "broker_account;ErrorCode:code(text)". For example,
                            // "X;ErrorCode:123(abc)" gives the code "123" and the resource key
                            // "TCoreEventLog.k123".
                            var arstr = strParam.Split(';').ToList();
                            if (arstr.Count > 0)
                                broker_account = arstr[0];
                            if (arstr.Count > 1)
                            {
                                // Replace removes every "ErrorCode:" in the field, not only a
                                // leading one. A field with no "(" keeps the whole rest as the
                                // code, so "ErrorCode:55" gives k55.
                                var errcode_s = arstr[1].Replace("ErrorCode:", "");
                                if(errcode_s.IndexOf("(") >= 0)
                                {
                                    errcode_s = errcode_s.Substring(0, errcode_s.IndexOf("("));
                                }
                                // The empty default lets the check below tell a missing resource
                                // from a found one.
                                errmsg = Func.GetResource("TCoreEventLog." + "k" + errcode_s, "").ToString();
                                // When no resource exists for the key, the raw second field is
                                // kept as the message.
                                if(errmsg == "")
                                {
                                    errmsg = arstr[1];
                                }
                            }
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                // Skipped while TradeAccount.self is missing or this control has
                                // not finished init.
                                if (TradeAccount.self != null && this.isInit)
                                {
                                    var txt = broker_account + " " + errmsg;
                                        
                                    // For "X;ErrorCode:123(abc)" with no k123 resource, the
                                    // tooltip and the message both read "X ErrorCode:123(abc)".
                                    TradeAccount.self.imageStatus.ToolTip = txt;

                                    Func.SendMessage(this, Define.MessageType.TradeConnection, "-2");
                                    Func.ShowMessage(txt, false);
                                }
                            }));
                        }
                        break;

                        case "App_SystemTrayMessage":
                        {
                            // The default is "1", so balloons show unless SystemAlertMessage is
                            // turned off. Unlike ShowSystemTrayMessage, this path adds no message
                            // panel entry and no log row.
                            if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    // A 3000 ms balloon with the computer name as its title and
                                    // strParam as its text.
                                    m_notifyIcon.ShowBalloonTip(3000, Environment.MachineName, strParam, System.Windows.Forms.ToolTipIcon.Info);
                                }));
                            }
                        }
                        break;

                        case "App_UpdateSystem":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                // A system update check starts only when lockUpdate is empty and
                                // CheckBroker passes.
                                if(lockUpdate.Count == 0 && CheckBroker() == true)
                                {
                                    DoCheckSystemUpdate();
                                }
                            }));
                        }
                        break;

                        case "App_UpdateApp":
                        {
                            // strParam is the app id to check. An empty string checks every app,
                            // because DoCheckAppUpdate treats "" as all.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                if (CheckBroker() == true)
                                {
                                    DoCheckAppUpdate(strParam);
                                }
                            }));
                        }
                        break;

                        case "App_CheckAppUpdate":
                        {
                            try
                            {
                                var acc = strParam;
                                // Replies only for an app id that has a pending update in
                                // hash_update_app, and sends its version with type 1.
                                if (hash_update_app.ContainsKey(acc))
                                {
                                    var jo = new JObject();
                                    jo["appid"] = acc;
                                    // The reply for app A1 at version 2.0 is
                                    // {"appid":"A1","ver":"2.0","type":1}, published in one line
                                    // without formatting.
                                    jo["ver"] = hash_update_app[acc].ToString();
                                    jo["type"] = 1;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic AppManager_Command " + jo.ToString(Formatting.None));
                                    memberAPI.TopicPublish("AppManager_Command", 1, jo.ToString(Formatting.None), ref _nothing);
                                }

                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        }
                        break;

                        case "App_CheckSystemUpdate":
                        {
                            try
                            {
                                // lParam 6 is sent only when hash_update_system2 holds at least
                                // one entry. No reply is sent otherwise.
                                if (hash_update_system2.Count > 0)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic AppManager_Command lParam=" + 6.ToString());
                                    memberAPI.TopicPublish("AppManager_Command", 6, "", ref _nothing);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        }
                        break;

                        case "App_CheckConnectionStatus":
                        {
                            try
                            {
                                // The keys are copied first, so the loop does not enumerate the
                                // dictionary while it changes. If a key is removed in the
                                // meantime, the lookup throws and the catch below logs it.
                                var connKeys = dict_statusInfo.Keys.ToList();
                                foreach (var key in connKeys)
                                {
                                    var status = dict_statusInfo[key];
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic App_ConnectionStatus " + status.ToString() + " " + key);
                                    // One App_ConnectionStatus topic is published per key, with
                                    // the status as the number and the key as the text.
                                    memberAPI.TopicPublish("App_ConnectionStatus", status, key, ref _nothing);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                        }
                        break;

                        case "App_ShowSettlement":
                        {
                            var broker_account = strParam;
                            // The account is recorded before the UI work is queued, and is added
                            // at most once.
                            if(!list_do_not_show_margin_center_url.Contains(broker_account))
                            {
                                list_do_not_show_margin_center_url.Add(broker_account);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "list_do_not_show_margin_center_url add " + broker_account);
                            }
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                if (httpBrowser_margin != null)
                                {
                                    try
                                    {
                                        // The token is fetched once and then cached.
                                        // SendToGetToken runs only on the fetch that gives a
                                        // token, while NetTradeLogin runs on every call that has a
                                        // token.
                                        if (AccessToken == null)
                                        {
                                            // GetAccessToken maps an empty service value to null.
                                            // In that case AccessToken stays null and the fetch is
                                            // tried again on the next App_ShowSettlement.
                                            AccessToken = GetAccessToken();


                                            if (AccessToken != null)
                                            {
                                                // The verbatim interpolated string doubles its
                                                // braces and quotes. For login_id u1 and token t it
                                                // gives {"Username": "u1", "AccessToken": "t"}.
                                                string postString = $@"{{""Username"": ""{login_id}"", ""AccessToken"": ""{AccessToken}""}}";

                                                httpBrowser_margin.SendToGetToken(postString);
                                            }
                                        }
                                        if (AccessToken != null)
                                        {
                                            string postString = $@"{{""Username"": ""{login_id}"", ""AccessToken"": ""{AccessToken}""}}";
                                            httpBrowser_margin.NetTradeLogin(postString);
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                // Runs even when httpBrowser_margin is null or no token could be
                                // obtained.
                                App_ShowSettlement(broker_account);
                            }));
                        }
                        break;

                        case "App_ShowAppStore":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                // ShowPage(1, ...) opens the store either in its own window or in
                                // the main content, depending on MainWindowPostfix.
                                App_ShowAppStore();
                            }));
                        }
                        break;

                        case "App_ShowMainWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                // Called with true here, while the login paths call
                                // ShowMainWindow(false).
                                ShowMainWindow(true);
                            }));
                        }
                        break;

                        case "App_ShowTradeAccountWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // connWin is only shown if it already exists. Unlike the
                                    // windows in the cases below, it is never created here.
                                    if (connWin != null)
                                    {
                                        connWin.Show();
                                        connWin.Activate();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowQuoteConnectionWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // A closed window is no longer loaded, so a fresh instance is
                                    // created instead of reusing it.
                                    if (quoteWin == null || !quoteWin.IsLoaded)
                                    {
                                        quoteWin = new SystemManager.QuoteAccountWindow();
                                    }
                                    // Topmost is set and then cleared so the window comes to the
                                    // front without staying above other windows.
                                    quoteWin.Topmost = true;
                                    quoteWin.Show();
                                    quoteWin.Activate();
                                    quoteWin.Topmost = false;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowHelpWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // Same create-or-reuse pattern as the quote window. A reused
                                    // help window is not reloaded.
                                    if (helpWin == null || !helpWin.IsLoaded)
                                    {
                                        helpWin = new SystemManager.HelpWindow();
                                    }
                                    helpWin.Topmost = true;
                                    helpWin.Show();
                                    helpWin.Activate();
                                    helpWin.Topmost = false;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowRiskSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // Reload runs only when an existing window is reused, because
                                    // a new window starts from fresh settings.
                                    if (riskWin == null || !riskWin.IsLoaded)
                                    {
                                        riskWin = new SystemManager.RiskSettingWindow();
                                    }
                                    else
                                    {
                                        riskSetting.Reload();
                                    }
                                    riskWin.Topmost = true;
                                    riskWin.Show();
                                    riskWin.Activate();
                                    riskWin.Topmost = false;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowMarketConvertSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    if (marketConvertWin == null || !marketConvertWin.IsLoaded)
                                    {
                                        // In this window the reload runs only after a new window
                                        // is created, which is the opposite of the risk settings
                                        // window.
                                        marketConvertWin = new MarketConvertSettingWin();
                                        marketConvertSetting.Reload();
                                    }
                                    marketConvertWin.Topmost = true;
                                    marketConvertWin.Show();
                                    marketConvertWin.Activate();
                                    marketConvertWin.Topmost = false;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ExecApp":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                App_ExecApp();
                            }));
                        }
                        break;

                        case "App_AppManagerConsole":
                        {
                            // Values other than SYSTEM_EXIT, SYSTEM_EXIT_FORCE and LOG_OUT are
                            // ignored.
                            switch(strParam)
                            {
                                case "SYSTEM_EXIT":
                                {
                                    // Both calls are queued at the same priority, so all windows
                                    // except the main one are hidden and the main window is shown
                                    // before CloseSystem runs.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            foreach(Window win in Application.Current.Windows)
                                            {
                                                if(win != Application.Current.MainWindow)
                                                    win.Hide();
                                            }
                                            ShowMainWindow(true);

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    
                                    
                                    // This log line is written on the calling thread, before the
                                    // queued hide step has run.
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT");
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            CloseSystem(true, true, true);
                                        }
                                        catch(Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));

                                }
                                break;

                                case "SYSTEM_EXIT_FORCE":
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT_FORCE");
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            // Differs from SYSTEM_EXIT only in the second
                                            // CloseSystem argument. No windows are hidden first.
                                            CloseSystem(true, false, true);
                                        }
                                        catch(Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));

                                }
                                break;

                                case "LOG_OUT":
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            // Runs on the UI thread. Any exception is logged
                                            // inside the delegate, because it cannot reach the
                                            // outer catch.
                                            TCLogInOut(false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                break;
                            }
                         }
                         break;

                        case "App_GetTradeAccount":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    var joa = new JArray();
                                    // The logged-in connections come first, then the other
                                    // connections. Each list is copied before iterating, and both
                                    // are sent as one JSON array with topic lParam 1.
                                    foreach(var c in ConnectionWindow.connDatas_login.ToList())
                                    {
                                        // Logged-in entries take BrokerID from SelectBrokerID,
                                        // while the second list takes it from BrokerID, so the
                                        // same JSON key comes from different fields.
                                        var mSelectBrokerID = c.SelectBrokerID;
                                        var mInventorID = c.InventorID;
                                        var mInventorName = c.InventorName;
                                        var mStatus = c.Status;
                                        var jo = new JObject();
                                        jo["BrokerID"] = mSelectBrokerID;
                                        jo["InventorID"] = mInventorID;
                                        jo["InventorName"] = mInventorName;
                                        jo["Status"] = mStatus;
                                        joa.Add(jo);
                                    }
                                    foreach(var c in ConnectionWindow.connDatas.ToList())
                                    {
                                        var mSelectBrokerID = c.BrokerID;
                                        var mInventorID = c.InventorID;
                                        var mInventorName = c.InventorName;
                                        var mStatus = c.Status;
                                        var jo = new JObject();
                                        jo["BrokerID"] = mSelectBrokerID;
                                        jo["InventorID"] = mInventorID;
                                        jo["InventorName"] = mInventorName;
                                        jo["Status"] = mStatus;
                                        joa.Add(jo);
                                    }
                                    // The array is serialized on one line, e.g.
                                    // [{"BrokerID":"B1","InventorID":"I1","InventorName":"n","Status":...}],
                                    // and an empty array when there are no connections.
                                    var accountData = joa.ToString(Formatting.None);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "send topic App_TradeAccountUpdate " + 1.ToString() + " " + accountData);
                                    memberAPI.TopicPublish("App_TradeAccountUpdate", 1, accountData, ref _nothing);
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_CloseApp":
                        {
                            var arstr = strParam.Split(',');
                            // Expected form is "OK,<folder>". Anything else is ignored.
                            if (arstr.Length > 1 && arstr[0] == "OK")
                            {
                                var name = arstr[1];
                                // Matches are collected first and killed only after the WMI
                                // searcher and its results have been disposed.
                                List<Process> processesToKill = new List<Process>();
                                // Only ExecutablePath is used for matching. Both the searcher and
                                // the result collection are released by the using blocks.
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                {
                                    using (ManagementObjectCollection results = searcher.Get())
                                    {
                                        // Running processes are joined with WMI rows by process id
                                        // to get executable paths. The path can be null for
                                        // processes whose path cannot be read, and those are
                                        // skipped.
                                        foreach (var m in Process.GetProcesses().Join(results.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"], }))
                                        {
                                            try
                                            {
                                                // A process is matched by a path prefix under
                                                // AppRootPath\AppFiles\<folder>\, so every executable
                                                // inside that install folder is closed.
                                                if (m.Path != null && m.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + name + (name != "" ? "\\" : "")))
                                                {
                                                    processesToKill.Add(m.Process);
                                                }
                                            }
                                            catch(Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                // When nothing matches, nothing is killed and nothing is logged.
                                if (processesToKill.Count > 0)
                                {
                                    foreach(Process process in processesToKill)
                                    {
                                        // Each process has its own try, so a process that has
                                        // already exited or refuses to stop does not block the
                                        // rest.
                                        try
                                        {
                                            process.Kill();
                                            // WaitForExit has no timeout, so this thread blocks
                                            // until each killed process is gone.
                                            process.WaitForExit();
                                            // The log names the folder, not the process, and
                                            // repeats once for each killed process.
                                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, name + " process is killed");
                                            // An app that was killed is dropped from
                                            // list_wait_app_close.
                                            if (list_wait_app_close.Contains(process))
                                                list_wait_app_close.Remove(process);
                                        }
                                        catch(Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                        case "App_CloseApp_TickDownloader":
                        {
                            if (strParam == "OK")
                            {
                                // Works like App_CloseApp but with a fixed folder name, and it may
                                // start an update afterwards.
                                var name = "A00078";
                                List<Process> processesToKill = new List<Process>();
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                {
                                    using (ManagementObjectCollection results = searcher.Get())
                                    {
                                        foreach (var m in Process.GetProcesses().Join(results.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"], }))
                                        {
                                            try
                                            {
                                                // Same WMI join as App_CloseApp, but here the prefix
                                                // always ends with a backslash.
                                                if (m.Path != null && m.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + name + "\\"))
                                                {
                                                    processesToKill.Add(m.Process);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                if (processesToKill.Count > 0)
                                {
                                    foreach (Process process in processesToKill)
                                    {
                                        try
                                        {
                                            // Unlike App_CloseApp, processes killed here are not
                                            // removed from list_wait_app_close.
                                            process.Kill();
                                            process.WaitForExit();
                                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, name + " process is killed");
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                                
                                // The update starts only after the processes are closed, and only
                                // when this app has a pending update and NewAppManager or
                                // MainWindowPostfix allows it.
                                if (hash_update_app.Contains(name) &&
                                    (NewAppManager == "1" ||
                                     NewAppManager == "2" ||
                                     MainWindowPostfix == "4")
                                    )
                                {
                                    // The item is looked up among the children of AppManagement's
                                    // panel. This runs directly on the calling thread, not through
                                    // the Dispatcher.
                                    foreach (AppListItemSmall appListItemSmall in AppManagement.self.stackPanel.Children)
                                    {
                                        if (appListItemSmall != null && appListItemSmall.appId == name)
                                        {
                                            // The loop ends at the first item with this app id,
                                            // whether or not an update is started.
                                            if (!self.hash_update_app.ContainsKey(appListItemSmall.appId))
                                                break;

                                            // The app is marked to be run again once the update
                                            // finishes.
                                            hash_waitToExec_app[name] = name;

                                            // DoUpdate gets the same arguments as the one queued
                                            // in ExecRunAsApp, except the last, which is false
                                            // here.
                                            appListItemSmall.DoUpdate(null, 2, false, true, false, false);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;

                        case "App_ShowGroupAccountWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // A closed group account window is replaced. It is then raised
                                    // with the Topmost on/off toggle and is not reloaded when
                                    // reused.
                                    if(tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                    {
                                        tradeAccountGroupWin = new TradeAccountGroupWindow();
                                    }
                                    tradeAccountGroupWin.Topmost = true;
                                    tradeAccountGroupWin.Show();
                                    tradeAccountGroupWin.Activate();
                                    tradeAccountGroupWin.Topmost = false;
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowGeneralSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // Same create-or-reuse pattern with the Topmost toggle. There
                                    // is no reload for a reused general settings window.
                                    if(generalSettingWin == null || !generalSettingWin.IsLoaded)
                                    {
                                        generalSettingWin = new GeneralSettingWindow();
                                    }
                                    generalSettingWin.Topmost = true;
                                    generalSettingWin.Show();
                                    generalSettingWin.Activate();
                                    generalSettingWin.Topmost = false;
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowSlicedSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    if(slicedWin == null || !slicedWin.IsLoaded)
                                    {
                                        slicedWin = new SlicedSettingWindow();
                                        // slicedSetting is attached as the window content only
                                        // when a new window is created. A reused window reloads it
                                        // instead.
                                        slicedWin.border.Child = slicedSetting;
                                    }
                                    else
                                    {
                                        slicedSetting.Reload();
                                    }
                                    // The sliced settings window is shown without the Topmost
                                    // toggle used by most other windows.
                                    slicedWin.Show();
                                    slicedWin.Activate();
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowInvestGroupSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    if(investWin == null || !investWin.IsLoaded)
                                    {
                                        // investGropuSetting is reloaded only for a reused window,
                                        // as with the risk and sliced settings. This window is
                                        // also shown without the Topmost toggle.
                                        investWin = new InvestGroupSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    investWin.Show();
                                    investWin.Activate();
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowTradePreferenceWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    if(tradePreferenceWin == null || !tradePreferenceWin.IsLoaded)
                                    {
                                        // A closed trade preference window is replaced, then
                                        // raised with the Topmost toggle. There is no reload.
                                        tradePreferenceWin = new TradePreferenceWindow();
                                    }
                                    tradePreferenceWin.Topmost = true;
                                    tradePreferenceWin.Show();
                                    tradePreferenceWin.Activate();
                                    tradePreferenceWin.Topmost = false;
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowGreeksSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // Same create-or-reuse pattern for the greeks settings window,
                                    // with the Topmost toggle and no reload.
                                    if (greeksSettingWin == null || !greeksSettingWin.IsLoaded)
                                    {
                                        greeksSettingWin = new GreeksSettingWindow2();
                                    }
                                    greeksSettingWin.Topmost = true;
                                    greeksSettingWin.Show();
                                    greeksSettingWin.Activate();
                                    greeksSettingWin.Topmost = false;
                                    
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowSystemSettingWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // settingWin is created here when missing. The
                                    // TRADE.*NEEDCHANGE cases above only reuse an existing
                                    // instance.
                                    if(settingWin == null || !settingWin.IsLoaded)
                                    {
                                        settingWin = new SettingWindow();
                                    }
                                    settingWin.Show();
                                    settingWin.Activate();
                                }
                                catch(Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_ShowSystemMessageWindow":
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                            {
                                try
                                {
                                    // The message log window is opened on the UI thread. Errors
                                    // are logged inside the delegate.
                                    ShowSystemMessageLog();
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        break;

                        case "App_GetGreeksList":
                        {
                            // With no member API there is no one to reply to, so the handler
                            // exits.
                            if (memberAPI == null)
                                return;
                            // QuoteAccountEX.GreeksList is sent as the topic text, with 0 as the
                            // number.
                            memberAPI.TopicPublish("App_GreeksList", 0, QuoteAccountEX.GreeksList, ref _nothing);
                        }
                        break;

                        case "App_GetGreekEngineStatus":
                        {
                            // No reply is sent while QuoteAdvAPI is missing.
                            if (QuoteAdvAPI == null)
                                return;
                            // The engine status is read before memberAPI is checked, so the engine
                            // is queried even when no reply can be sent.
                            var status = QuoteAdvAPI.GreekEngineStatus();
                            if (memberAPI == null)
                                return;
                            memberAPI.TopicPublish("App_GreekEngineStatus", status, "", ref _nothing);
                        }
                        break;

                        case "App_SetGreekEngineStatus":
                        {
                            if (QuoteAdvAPI != null)
                            {
                                // lParam 0 stops the Greeks engine and 1 starts it. Other values
                                // are ignored.
                                if (lParam == 0)
                                    QuoteAdvAPI.StopGreekEngine();
                                else if (lParam == 1)
                                    QuoteAdvAPI.StartGreekEngine();
                            }
                        }
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }
    }
}
