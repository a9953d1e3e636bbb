/*
 * Takes one queued JSON command message per call, decodes it and turns it into user feedback: a
 * tray alert, an announcement, a dialog, a sound, or an account action such as a reconnect, a
 * password reset or a forced shutdown. The message type (MsgType) picks the branch and the message
 * code (MsgCode) refines it. Broker, login and account fields are read first and shared by every
 * branch as the alert prefix. Work that touches windows is queued through the control's
 * Dispatcher, so this method returns before any of those windows open. The caught exception path
 * logs failures instead of letting them escape.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xaml;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Management;
using APPManager.SystemManager;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Handles at most one entry per call, so the caller must call it again to drain the queue.
        /// Some branches return early and raise no tray alert: a -263 trade reconnect, a -206 or
        /// -268 type 4 message, and disabled no-response alerts (codes 3, 5 and 6 under type 6).
        /// Any other message that reaches the end raises a tray alert unless an alert setting has
        /// turned show_alert_windows off.
        /// </summary>
        private void DequeueCommandMsg()
        {
            // A single catch around the whole body means malformed JSON, a missing required field
            // or a non-numeric MsgType or MsgCode only logs a FATAL entry. The entry is still
            // removed from the queue.
            try
            {
                // An empty queue is a no-op, so calling this on a timer or in a loop costs nothing
                // when idle.
                if (commandMsg_queue.Count > 0)
                {
                    // The explicit cast means every queued item must be a string; anything else
                    // throws here and is logged by the outer catch after it has already been
                    // dequeued.
                    string msg_text = (string)commandMsg_queue.Dequeue();
                    // The title is read before parsing because the fallback tray alert for a
                    // message that deserializes to null also uses it. Without a stored TCoreName
                    // value it falls back to "TCore".
                    string tcore_title = I4Framework.Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
                    // Deserializing to object rather than a typed class lets each branch pull only
                    // the fields it needs. A missing key reads as null and is replaced by an empty
                    // string below.
                    object obj = Newtonsoft.Json.JsonConvert.DeserializeObject(msg_text);
                    // When deserialization yields null, the raw text is shown as a plain tray
                    // alert by the else branch at the end instead of being dropped.
                    if (obj != null)
                    {
                        // The as-cast yields a JObject for a top-level JSON object; every field
                        // lookup below goes through this variable.
                        Newtonsoft.Json.Linq.JObject json_package = obj as Newtonsoft.Json.Linq.JObject;
                        // Messages without MsgType are ignored silently: no alert, no log.
                        if (json_package["MsgType"] != null)
                        {
                            // Msg_code keeps 0 for type 5 announcements, which carry no code. The
                            // ann_* fields stay empty for every other type. disable_new_ann starts
                            // true, and only an announcement dated on a different day clears it.
                            int Msg_type = int.Parse(json_package["MsgType"].ToString());
                            int Msg_code = 0;
                            string ann_date = "";
                            string ann_time = "";
                            bool disable_new_ann = true;
                            // Type 5 is an announcement, so it carries a date and time instead of
                            // a MsgCode. Every other type must carry MsgCode or the message is
                            // discarded.
                            if (Msg_type == 5)
                            {
                                if (json_package["annDate"] != null)
                                    ann_date = json_package["annDate"].ToString();
                                if (json_package["annTime"] != null)
                                    ann_time = json_package["annTime"].ToString();
                                // The date is compared in its raw yyyyMMdd form before it is
                                // reformatted below. An announcement dated today keeps
                                // disable_new_ann true; any other date, or a missing date (empty
                                // string), sets it false.
                                if (ann_date != DateTime.Now.ToString("yyyyMMdd"))
                                    disable_new_ann = false;
                                // Left-padding restores a leading zero lost when the time was sent
                                // as a number: "93005" becomes "093005", which the next step turns
                                // into "09:30:05".
                                ann_time = ann_time.PadLeft(6, '0');
                                // An 8-character yyyyMMdd date is cut down to "MM/dd" from
                                // characters 4–5 and 6–7. Shorter dates are left unchanged, so
                                // Substring can't run past the end.
                                if (ann_date.Length >= 8)
                                    ann_date = ann_date.Substring(4, 2) + "/" + ann_date.Substring(6, 2);
                                if (ann_time.Length >= 6)
                                    ann_time = ann_time.Substring(0, 2) + ":" + ann_time.Substring(2, 2) + ":" + ann_time.Substring(4, 2);
                            }
                            else
                            {
                                // A non-announcement without MsgCode ends handling here with no
                                // alert or log. A non-numeric MsgCode instead throws in int.Parse
                                // and is logged by the outer catch.
                                if (json_package["MsgCode"] == null)
                                    return;
                                Msg_code = int.Parse(json_package["MsgCode"].ToString());
                            }
                            // These fields are optional in every message type, so each defaults to
                            // an empty string when its key is absent. Later code can then
                            // concatenate and compare them without null checks.
                            string MsgTitle = "";
                            if (json_package["MsgTitle"] != null)
                                MsgTitle = json_package["MsgTitle"].ToString().Trim();
                            string MsgText = "";
                            if (json_package["MsgText"] != null)
                                MsgText = json_package["MsgText"].ToString().Trim();
                            string BrokerName = "";
                            if (json_package["BrokerName"] != null)
                                BrokerName = json_package["BrokerName"].ToString();
                            string LoginID = "";
                            if (json_package["LoginID"] != null)
                                LoginID = json_package["LoginID"].ToString();
                            string Account = "";
                            if (json_package["Account"] != null)
                                Account = json_package["Account"].ToString();
                            string Side = "";
                            if (json_package["Side"] != null)
                                Side = json_package["Side"].ToString();
                            string OrderQty = "";
                            if (json_package["OrderQty"] != null)
                                OrderQty = json_package["OrderQty"].ToString();
                            string ErrorCode = "";
                            if (json_package["ErrorCode"] != null)
                                ErrorCode = json_package["ErrorCode"].ToString();
                            // TryParse leaves ErrorCodeInt at 0 when ErrorCode is empty or
                            // non-numeric. The value is only used by the type 6, code 2 failure
                            // text.
                            int ErrorCodeInt = 0;
                            int.TryParse(ErrorCode, out ErrorCodeInt);
                            string URL = "";
                            if (json_package["URL"] != null)
                                URL = json_package["URL"].ToString();
                            // msg starts as the identity prefix, e.g. "BrokerX 1234 5678 " with a
                            // trailing space after each part, and the branches below append to it.
                            // Type 5 replaces it outright, and the generic branch may put a
                            // Quote/Trade label in front of it.
                            string msg = "";
                            if (BrokerName != "")
                                msg += BrokerName + " ";
                            if (LoginID != "")
                                msg += LoginID + " ";
                            if (Account != "")
                                msg += Account + " ";
                            // Only the type 6 and type 8 branches clear this flag, according to
                            // the user's alert preferences. All other messages that reach the end
                            // are shown.
                            bool show_alert_windows = true;
                            // Type 2 codes -263 and -202/-208 trigger account actions before any
                            // alert text is built. -263 always returns here; -202/-208 falls
                            // through and still gets its generic alert text below.
                            if (Msg_type == 2)
                            {
                                // -263 handling is controlled by the TradeErrorAutoReconnect
                                // setting: "-1" drops the message, "1" reconnects at once, "0"
                                // asks the user first. Any other value does nothing. All four
                                // cases return, so no tray alert is raised.
                                if (Msg_code == -263)
                                {
                                    string BrokerID = "";
                                    if (json_package["BrokerID"] != null)
                                        BrokerID = json_package["BrokerID"].ToString();
                                    string broker_name = "";
                                    // The broker display name is looked up from BrokerID for the
                                    // dialog text. An unknown ID leaves it empty, and the dialog
                                    // then shows just a leading space and the login.
                                    if (TradeAccount.dict_broker_name.ContainsKey(BrokerID))
                                        broker_name = TradeAccount.dict_broker_name[BrokerID];
                                    string TradeErrorAutoReconnect = I4Framework.Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0", false);
                                    if (TradeErrorAutoReconnect == "-1")
                                    {
                                        return;
                                    }
                                    else if (TradeErrorAutoReconnect == "1")
                                    {
                                        // Runs on the current thread, not through the Dispatcher,
                                        // so DisconnectAndConnect is called directly from wherever
                                        // the queue is being drained.
                                        ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                    }
                                    else if (TradeErrorAutoReconnect == "0")
                                    {
                                        // The confirmation dialog is modal, so it is queued to the
                                        // UI thread. The reconnect only happens after the user
                                        // closes it with a true result.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                DialogWindow window = new DialogWindow(DialogWindow.MSG_CODE.TRADE_AUTO_RECONNECT, true, "", broker_name + " " + LoginID, true);
                                                try
                                                {
                                                    // The main window becomes the owner only when it is
                                                    // meant to be shown and has loaded. Otherwise the
                                                    // dialog has no owner and uses its own startup
                                                    // placement.
                                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                                        window.Owner = Application.Current.MainWindow;
                                                    // In main-window mode "4" the dialog is centred on
                                                    // the screen even when it has an owner.
                                                    if (MainWindowPostfix == "4")
                                                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If setting the owner or placement throws, the
                                                    // dialog is still shown, centred on screen and given
                                                    // a taskbar button so it isn't lost behind other
                                                    // windows.
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    window.ShowInTaskbar = true;
                                                }
                                                // Topmost keeps the reconnect prompt above other
                                                // applications while ShowDialog blocks this queued
                                                // delegate until the user answers.
                                                window.Topmost = true;
                                                window.ShowDialog();
                                                // DialogResult is nullable; closing the window
                                                // without choosing leaves it null or false, and then
                                                // no reconnect is made.
                                                if (window.DialogResult.HasValue && window.DialogResult == true)
                                                {
                                                    ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    return;
                                }
                                else if (Msg_code == -202 || Msg_code == -208)
                                {
                                    // -202 and -208 clear the saved password for the matching
                                    // login. In mode "4" the matches come from the connection
                                    // lists; otherwise they come from the trade account panels.
                                    if (MainWindowPostfix == "4")
                                    {
                                        // Only the first match in each list is handled (break). A
                                        // match needs an exact InventorID and a broker name
                                        // containing BrokerName; an empty BrokerName matches every
                                        // broker name, because Contains("") is true.
                                        foreach (ConnectionData connData in ConnectionWindow.connDatas)
                                        {
                                            if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                            {
                                                // The reset is queued to the UI thread, but the
                                                // password fields below are cleared at once on this
                                                // thread. The queued delegate reads only the broker
                                                // IDs and InventorID, so clearing first does not
                                                // change what it sends.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    try
                                                    {
                                                        string brokerid = connData.SelectBrokerID;
                                                        // SelectBrokerID wins when set; otherwise BrokerID
                                                        // is used. A comma-separated value keeps only its
                                                        // first entry: "A,B" becomes "A". A value starting
                                                        // with a comma is not split, because IndexOf returns
                                                        // 0, which fails the > 0 test.
                                                        if (string.IsNullOrEmpty(connData.SelectBrokerID)) brokerid = connData.BrokerID;
                                                        if (brokerid.IndexOf(",") > 0) brokerid = brokerid.Split(',')[0];
                                                        TradeAccountAPI.ResetAccountPassword(brokerid, connData.InventorID);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }));
                                                // The trade password, the quote password and the
                                                // quote login are all blanked for the matched
                                                // connection, so a later connect attempt doesn't
                                                // reuse them.
                                                connData.Password = "";
                                                connData.Password_Quote = "";
                                                connData.InventorID_Quote = "";
                                                break;
                                            }
                                        }
                                        // The same match-and-reset is repeated for the login-time
                                        // connection list. A login present in both lists gets two
                                        // reset calls.
                                        foreach (ConnectionData connData in ConnectionWindow.connDatas_login)
                                        {
                                            if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    try
                                                    {
                                                        string brokerid = connData.SelectBrokerID;
                                                        if (string.IsNullOrEmpty(connData.SelectBrokerID)) brokerid = connData.BrokerID;
                                                        if (brokerid.IndexOf(",") > 0) brokerid = brokerid.Split(',')[0];
                                                        TradeAccountAPI.ResetAccountPassword(brokerid, connData.InventorID);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }));
                                                connData.Password = "";
                                                connData.Password_Quote = "";
                                                connData.InventorID_Quote = "";
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside mode "4" the accounts live in the two
                                        // TradeAccount stack panels. Those are UI elements, so the
                                        // whole search runs inside the queued delegate.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                // Each child is cast to AccountListItem; a child of
                                                // another type throws, and the catch logs it. The
                                                // first account in each panel whose broker name
                                                // contains BrokerName and whose account equals
                                                // LoginID gets its password reset and cleared.
                                                foreach (AccountListItem account in TradeAccount.self.stackPanel1.Children)
                                                {
                                                    if (account.brokerName.Contains(BrokerName) && account.account == LoginID)
                                                    {
                                                        TradeAccountAPI.ResetAccountPassword(account.brokerID, account.account);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ResetAccountPassword BrokerID=" + account.brokerID + " InventorID=" + account.account);
                                                        account.password = "";
                                                        break;
                                                    }
                                                }
                                                foreach (AccountListItem account in TradeAccount.self.stackPanel2.Children)
                                                {
                                                    if (account.brokerName.Contains(BrokerName) && account.account == LoginID)
                                                    {
                                                        TradeAccountAPI.ResetAccountPassword(account.brokerID, account.account);
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ResetAccountPassword BrokerID=" + account.brokerID + " InventorID=" + account.account);
                                                        account.password = "";
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                }
                            }
                            // From here each branch builds the alert text in msg. The chain checks
                            // MsgType 5, 6 and 8 first. After that come messages whose MsgText
                            // starts with "ERRCODE_", then specific codes, then a generic lookup
                            // by code.
                            if (Msg_type == 5)
                            {
                                // Announcement text sends line breaks as the literal characters
                                // backslash-r backslash-n; these are turned into real new lines.
                                // The identity prefix is discarded for announcements.
                                msg = MsgText.Replace("\\r\\n", Environment.NewLine);
                            }
                            else if (Msg_type == 6)
                            {
                                // Type 6 carries order events, and MsgCode selects the kind: 1
                                // fill, 2 order failure, 3 order timeout, 4 order accepted, 5
                                // market timeout, 6 edit/delete timeout.
                                string Symbol = "";
                                if (json_package["Symbol"] != null)
                                    Symbol = json_package["Symbol"].ToString();
                                string SymbolA = "";
                                if (json_package["SymbolA"] != null)
                                    SymbolA = json_package["SymbolA"].ToString();
                                string SymbolB = "";
                                if (json_package["SymbolB"] != null)
                                    SymbolB = json_package["SymbolB"].ToString();
                                // AvgPrice arrives as a scaled integer string and is converted to
                                // a display price only when present. Otherwise the average price
                                // line in the alert stays blank.
                                string AvgPrice = "";
                                if (json_package["AvgPrice"] != null)
                                    AvgPrice = json_package["AvgPrice"].ToString();
                                string AvgPriceShow = "";
                                if (AvgPrice != "")
                                {
                                    Int64 ll_AvgPrice = 0;
                                    // A non-numeric AvgPrice leaves ll_AvgPrice at 0, which is
                                    // still formatted as a price. Only Int64.MinValue is shown as
                                    // blank.
                                    Int64.TryParse(AvgPrice, out ll_AvgPrice);
                                    string tickSize = "";
                                    // The tick size comes from the advanced quote API when it is
                                    // connected, otherwise from the basic one. With neither
                                    // connected it stays empty and the plain ConvertToDisplay
                                    // formatting is used.
                                    if (quoteAdvAPI_connected)
                                        tickSize = QuoteAdvAPI.GetInstrumentInfo("2", Symbol);
                                    else if (quoteAPI_connected)
                                        tickSize = QuoteAPI.GetInstrumentInfo("2", Symbol);
                                    Trace.WriteLine(Symbol + " TickSize=" + tickSize);
                                    int decimalCountInt = -1;
                                    decimal decimalCount = 0;
                                    if (decimal.TryParse(tickSize, out decimalCount))
                                    {
                                        string decimalCountStr = decimalCount.ToString();
                                        // Decimal places are counted from the tick size text:
                                        // "0.05" has length 4 and its dot at index 1, giving 4 - 1
                                        // - 1 = 2, which is passed as 3. Text without a dot gives
                                        // IndexOf -1, so "1" yields 1 and is passed as 2.
                                        decimalCountInt = decimalCountStr.Length - decimalCountStr.IndexOf('.') - 1;
                                        AvgPriceShow = ll_AvgPrice == Int64.MinValue ? "" : QuasaVan.Util.ConvertToDisplay2(Symbol, ll_AvgPrice, true, decimalCountInt + 1);
                                    }
                                    else
                                        AvgPriceShow = ll_AvgPrice == Int64.MinValue ? "" : QuasaVan.Util.ConvertToDisplay(Symbol, ll_AvgPrice);
                                }
                                string CumQty = "";
                                if (json_package["CumQty"] != null)
                                    CumQty = json_package["CumQty"].ToString();
                                string ExecType = "";
                                if (json_package["ExecType"] != null)
                                    ExecType = json_package["ExecType"].ToString();
                                string ExecTypeText = "";
                                if (json_package["ExecTypeText"] != null)
                                    ExecTypeText = json_package["ExecTypeText"].ToString();
                                string OrderID = "";
                                if (json_package["OrderID"] != null)
                                    OrderID = json_package["OrderID"].ToString();
                                string OrderType = "";
                                if (json_package["OrderType"] != null)
                                    OrderType = json_package["OrderType"].ToString();
                                // TryParse leaves OrderTypeInt at 0 for a missing or non-numeric
                                // OrderType. That value feeds GetOrderTypeText and the timeout
                                // choice in codes 3, 5 and 6, where only 1 selects the
                                // filled-timeout text.
                                int OrderTypeInt = 0;
                                int.TryParse(OrderType, out OrderTypeInt);
                                string Spread = "";
                                if (json_package["Spread"] != null)
                                    Spread = json_package["Spread"].ToString();
                                string SymbolAB = "";

                                // An empty Symbol leaves SymbolAB empty, so the contract line of
                                // the alert is blank.
                                if (Symbol != "")
                                {
                                    // A symbol containing "^" is a spread. It is shown as "<spread
                                    // type name> <leg A> & <leg B>", with both legs taken from the
                                    // message's SymbolA and SymbolB fields.
                                    if (Symbol.Contains("^"))//價差委託
                                    {
                                        string SpreadTypeName = "";
                                        // The third dot-separated part of the symbol selects an
                                        // exchange-specific spread name, e.g. key
                                        // "TCoreAPI.SpreadType.k" + Spread + "." + that part. If
                                        // that lookup is empty, the key without the exchange part
                                        // is tried.
                                        string[] SymbolArr = Symbol.Split('.');
                                        if (SymbolArr.Length >= 3)
                                        {
                                            String SpreadTypeExchangeFlag = SymbolArr[2];
                                            SpreadTypeName = ((string)I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spread + "." + SpreadTypeExchangeFlag, "")).ToString();
                                        }
                                        if (SpreadTypeName == "") SpreadTypeName = ((string)I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spread, "")).ToString();
                                        string SpreadSideA = SymbolA;
                                        string SpreadSideB = SymbolB;
                                        // Leg and symbol codes are turned into product names only
                                        // while the basic quote API is connected; otherwise the
                                        // raw codes are shown.
                                        if (quoteAPI_connected)
                                        {
                                            SpreadSideA = QuasaVan.Util.GetProductShowName(SymbolA);
                                            SpreadSideB = QuasaVan.Util.GetProductShowName(SymbolB);
                                        }
                                        SymbolAB = SpreadTypeName + " " + SpreadSideA + " & " + SpreadSideB;
                                    }
                                    else
                                    {
                                        SymbolAB = Symbol;
                                        if (quoteAPI_connected)
                                        {
                                            SymbolAB = QuasaVan.Util.GetProductShowName(Symbol);
                                        }
                                    }
                                }

                                // The quantity unit depends on the symbol prefix: "TC.S" uses the
                                // stock unit (or the bond unit when GetBondsType returns a value),
                                // and "TC.F"/"TC.O" use the futures/options unit. Any other prefix
                                // shows quantities with no unit.
                                string as_qty = "";
                                if (Symbol.StartsWith("TC.S")) //股票
                                {
                                    as_qty = ((string)I4Framework.Func.GetResource("APPM.k3124", " Qty")).ToString();
                                    if (QuasaVan.Util.GetBondsType(Symbol) != "")
                                        as_qty = ((string)I4Framework.Func.GetResource("APPM.k3125", " Qty")).ToString();
                                }
                                else if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O")) //期貨 or 選擇權
                                    as_qty = ((string)I4Framework.Func.GetResource("APPM.k3110", " Qty")).ToString();
                                string OrderTypeText = QuasaVan.Util.GetOrderTypeText(OrderTypeInt);
                                // Code 1 is a fill. ExecType "3" is shown as fully filled and
                                // anything else as partially filled. With AlertAllCum at "0", the
                                // popup is suppressed only for full fills.
                                if (Msg_code == 1)
                                {
                                    string AlertAllCum = ((string)I4Framework.Func.GetAppCommonProperty("AlertAllCum", "0")).ToString();
                                    if (ExecType == "3" && AlertAllCum == "0")
                                        show_alert_windows = false;
                                    // The Side code maps "1" to buy and "2" to sell; any other
                                    // value leaves the side word empty but keeps the rest of the
                                    // order line.
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString() + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + (ExecType == "3" ? I4Framework.Func.GetResource("APPM.k3112", "All filled") : I4Framework.Func.GetResource("APPM.k3113", "Partial filled")) + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3114", "Filled")).ToString() + "：" + CumQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3115", "Avg Price")).ToString() + "：" + AvgPriceShow;
                                    // The full-fill sound plays only for ExecType "3" with
                                    // AlertAllCumSound at "1", and only when the culture folder
                                    // holds the wav file. It plays even when the popup is
                                    // suppressed.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertAllCumSound", "0")).ToString() == "1" && ExecType == "3")
                                    {
                                        string wavFile = I4Framework.Prop.AppCulturePath + "alert_ordercum.wav";
                                        if (System.IO.File.Exists(wavFile))
                                        {
                                            try
                                            {
                                                // Each SoundPlayer is created once, on first use,
                                                // and kept in a field. Its file path is fixed, so
                                                // later alerts reuse the same player. Play is
                                                // asynchronous and doesn't block message handling.
                                                if (soundPlayer_ordercum == null)
                                                    soundPlayer_ordercum = new System.Media.SoundPlayer(wavFile);
                                                soundPlayer_ordercum.Play();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                else if (Msg_code == 2)
                                {
                                    // Code 2 is an order failure. ExecType "12" is worded as a
                                    // failed delete/edit, any other value as a failed order. The
                                    // note line turns ExecTypeText and ErrorCodeInt into a
                                    // readable reason.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderFail", "0")).ToString() == "0")
                                        show_alert_windows = false;
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString() + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + (ExecType == "12" ? I4Framework.Func.GetResource("APPM.k3126", "Delete/edit order failed") : I4Framework.Func.GetResource("APPM.k3116", "Order fail")) + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3117", "OrderID")).ToString() + "：" + OrderID + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3118", "Note")).ToString() + "：" + QuasaVan.Util.ExecTypeTextToErrorMessage(ExecTypeText, ErrorCodeInt);
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderFailSound", "0")).ToString() == "1")
                                    {
                                        string wavFile = I4Framework.Prop.AppCulturePath + "alert_orderfail.wav";
                                        if (System.IO.File.Exists(wavFile))
                                        {
                                            try
                                            {
                                                if (soundPlayer_orderfail == null)
                                                    soundPlayer_orderfail = new System.Media.SoundPlayer(wavFile);
                                                soundPlayer_orderfail.Play();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                else if (Msg_code == 3)
                                {
                                    // Code 3 is an order timeout. Unlike codes 1, 2 and 4, a
                                    // disabled AlertOrderNoResponse setting returns at once, so no
                                    // alert, announcement or sound follows.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponse", "0")).ToString() == "0")
                                        return;
                                    // The timeout texts contain a "[SECOND]" placeholder. It is
                                    // filled with TimeOutFilledSecond when OrderTypeInt is 1 and
                                    // with TimeOutSecond otherwise, both from the current order
                                    // status alert settings.
                                    var ordStatusItems = Setting.GetOrderStatusAlert();
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString()
                                          + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)I4Framework.Func.GetResource("APPM.k3119", "Order")).ToString() + " " + OrderID + " " + ((OrderTypeInt == 1 ? ((string)I4Framework.Func.GetResource("APPM.k3121", "")).ToString() : ((string)I4Framework.Func.GetResource("APPM.k3122", "")).ToString()).Replace("[SECOND]", OrderTypeInt == 1 ? ordStatusItems.TimeOutFilledSecond.ToString() : ordStatusItems.TimeOutSecond.ToString()));
                                }   
                                else if (Msg_code == 4)
                                {
                                    // Code 4 is an accepted order. A disabled AlertOrderSuccess
                                    // only hides the popup; the success sound below can still
                                    // play.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderSuccess", "0")).ToString() == "0")
                                        show_alert_windows = false;
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString()
                                          + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + I4Framework.Func.GetResource("APPM.k3123", "Order Success") + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3117", "OrderID")).ToString() + "：" + OrderID;
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderSuccessSound", "0")).ToString() == "1")
                                    {
                                        string wavFile = I4Framework.Prop.AppCulturePath + "alert_orderok.wav";
                                        if (System.IO.File.Exists(wavFile))
                                        {
                                            try
                                            {
                                                if (soundPlayer_orderok == null)
                                                    soundPlayer_orderok = new System.Media.SoundPlayer(wavFile);
                                                soundPlayer_orderok.Play();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                else if (Msg_code == 5)
                                {
                                    // Code 5 is the market-side timeout. It is controlled by its
                                    // own AlertMarketNoResponse setting and uses the same [SECOND]
                                    // substitution as code 3.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertMarketNoResponse", "0")).ToString() == "0")
                                        return;
                                    var ordStatusItems = Setting.GetOrderStatusAlert();
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString()
                                          + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)I4Framework.Func.GetResource("APPM.k3120", "Market")).ToString() + " " + OrderID + " " + ((OrderTypeInt == 1 ? ((string)I4Framework.Func.GetResource("APPM.k3121", "")).ToString() : ((string)I4Framework.Func.GetResource("APPM.k3122", "")).ToString()).Replace("[SECOND]", OrderTypeInt == 1 ? ordStatusItems.TimeOutFilledSecond.ToString() : ordStatusItems.TimeOutSecond.ToString()));
                                }
                                else if (Msg_code == 6)
                                {
                                    // Code 6 is an edit/delete timeout. It shares the
                                    // AlertOrderNoResponse switch with code 3, so turning that off
                                    // silences both.
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponse", "0")).ToString() == "0")
                                        return;
                                    var ordStatusItems = Setting.GetOrderStatusAlert();
                                    msg = msg + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3106", "Order")).ToString() + "：" + (Side == "1" ? ((string)I4Framework.Func.GetResource("APPM.k3107", "Buy")).ToString() : (Side == "2" ? ((string)I4Framework.Func.GetResource("APPM.k3108", "Sell")).ToString() : "")) + " " + OrderTypeText + ((string)I4Framework.Func.GetResource("APPM.k3109", "")).ToString()
                                          + " " + OrderQty + as_qty + Environment.NewLine
                                          + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + ((string)I4Framework.Func.GetResource("APPM.k3127", "Edit/delete order")).ToString() + " " + OrderID + " " + ((OrderTypeInt == 1 ? ((string)I4Framework.Func.GetResource("APPM.k3121", "")).ToString() : ((string)I4Framework.Func.GetResource("APPM.k3122", "")).ToString()).Replace("[SECOND]", OrderTypeInt == 1 ? ordStatusItems.TimeOutFilledSecond.ToString() : ordStatusItems.TimeOutSecond.ToString()));
                                }
                            }
                            else if (Msg_type == 8)
                            {
                                // Type 8 reports a position combine result. Its spread legs come
                                // from Common.GetSymbolAB splitting Symbol, not from
                                // SymbolA/SymbolB fields in the message.
                                string Symbol = "";
                                if (json_package["Symbol"] != null)
                                    Symbol = json_package["Symbol"].ToString();
                                string CombineSide = "";
                                if (json_package["CombineSide"] != null)
                                    CombineSide = json_package["CombineSide"].ToString();
                                string Quantity = "";
                                if (json_package["Quantity"] != null)
                                    Quantity = json_package["Quantity"].ToString();
                                string FilledQuantity = "";
                                if (json_package["FilledQuantity"] != null)
                                    FilledQuantity = json_package["FilledQuantity"].ToString();
                                string ExecType = "";
                                if (json_package["ExecType"] != null)
                                    ExecType = json_package["ExecType"].ToString();
                                string ExecTypeText = "";
                                if (json_package["ExecTypeText"] != null)
                                    ExecTypeText = json_package["ExecTypeText"].ToString();
                                string OptCombCode = "";
                                if (json_package["OptCombCode"] != null)
                                    OptCombCode = json_package["OptCombCode"].ToString();

                                string SpreadType = "";
                                if (json_package["SpreadType"] != null)
                                    SpreadType = json_package["SpreadType"].ToString();
                                string SymbolA = "";
                                string SymbolB = "";
                                Common.GetSymbolAB(Symbol, ref SymbolA, ref SymbolB);

                                string SymbolAB = "";
                                if (Symbol != "")
                                {
                                    if (Symbol.Contains("^"))//價差委託
                                    {
                                        string SpreadTypeName = "";
                                        string[] SymbolArr = Symbol.Split('.');
                                        if (SymbolArr.Length >= 3)
                                        {
                                            String SpreadTypeExchangeFlag = SymbolArr[2];
                                            SpreadTypeName = ((string)I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + SpreadType + "." + SpreadTypeExchangeFlag, "")).ToString();
                                        }
                                        if (SpreadTypeName == "") SpreadTypeName = ((string)I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + SpreadType, "")).ToString();
                                        string SpreadSideA = SymbolA;
                                        string SpreadSideB = SymbolB;
                                        if (quoteAPI_connected)
                                        {
                                            SpreadSideA = QuasaVan.Util.GetProductShowName(SymbolA);
                                            SpreadSideB = QuasaVan.Util.GetProductShowName(SymbolB);
                                        }
                                        SymbolAB = SpreadTypeName + " " + SpreadSideA + " & " + SpreadSideB;
                                    }
                                    else
                                    {
                                        SymbolAB = Symbol;
                                        if (quoteAPI_connected)
                                        {
                                            SymbolAB = QuasaVan.Util.GetProductShowName(Symbol);
                                        }
                                    }
                                }

                                // Combine side, status and combination code are shown through
                                // resource keys built from their raw values, e.g. "APPM.k3131." +
                                // ExecType. When a key has no resource, the raw value itself is
                                // shown.
                                msg = msg + Environment.NewLine
                                  + ((string)I4Framework.Func.GetResource("APPM.k3105", "Contract")).ToString() + "：" + SymbolAB + Environment.NewLine
                                  + ((string)I4Framework.Func.GetResource("APPM.k3128", "CombineSide")).ToString() + "：" + ((string)I4Framework.Func.GetResource("APPM.k3128." + CombineSide, CombineSide)).ToString() + Environment.NewLine
                                    + ((string)I4Framework.Func.GetResource("APPM.k3129", "Quantity")).ToString() + "：" + Quantity + Environment.NewLine
                                    + ((string)I4Framework.Func.GetResource("APPM.k3130", "FilledQuantity")).ToString() + "：" + FilledQuantity + Environment.NewLine
                                    + ((string)I4Framework.Func.GetResource("APPM.k3111", "Status")).ToString() + "：" + I4Framework.Func.GetResource("APPM.k3131." + ExecType, ExecType) + Environment.NewLine
                                  + ((string)I4Framework.Func.GetResource("APPM.k3118", "Note")).ToString() + "：" + ExecTypeText + Environment.NewLine
                                    + ((string)I4Framework.Func.GetResource("APPM.k3132", "OptCombCode")).ToString() + "：" + ((string)I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode, OptCombCode)).ToString();
                                // ExecType "1" (success) and "-1" (failure) are checked against
                                // the same success/failure switches as order alerts. Other
                                // ExecType values are always shown.
                                string AlertOrderSuccess = ((string)I4Framework.Func.GetAppCommonProperty("AlertOrderSuccess", "0")).ToString();
                                if (ExecType == "1" && AlertOrderSuccess == "0")
                                    show_alert_windows = false;
                                string AlertOrderFail = ((string)I4Framework.Func.GetAppCommonProperty("AlertOrderFail", "0")).ToString();
                                if (ExecType == "-1" && AlertOrderFail == "0")
                                    show_alert_windows = false;
                                // Sounds follow the ExecType of the combine result: "1" plays the
                                // success sound and "-1" the failure sound, each only when its
                                // sound setting is "1" and the file exists.
                                if (ExecType == "1")
                                {
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderSuccessSound", "0")).ToString() == "1")
                                    {
                                        string wavFile = I4Framework.Prop.AppCulturePath + "alert_orderok.wav";
                                        if (System.IO.File.Exists(wavFile))
                                        {
                                            try
                                            {
                                                if (soundPlayer_orderok == null)
                                                    soundPlayer_orderok = new System.Media.SoundPlayer(wavFile);
                                                soundPlayer_orderok.Play();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                else if (ExecType == "-1")
                                {
                                    if (((string)I4Framework.Func.GetAppCommonProperty("AlertOrderFailSound", "0")).ToString() == "1")
                                    {
                                        string wavFile = I4Framework.Prop.AppCulturePath + "alert_orderfail.wav";
                                        if (System.IO.File.Exists(wavFile))
                                        {
                                            try
                                            {
                                                if (soundPlayer_orderfail == null)
                                                    soundPlayer_orderfail = new System.Media.SoundPlayer(wavFile);
                                                soundPlayer_orderfail.Play();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (MsgText.StartsWith("ERRCODE_"))
                            {
                                // A broker error looks like "ERRCODE_12(34)": the text before "("
                                // is the broker key ("12"), and the rest without the key and
                                // brackets is the error code ("34"). MsgText without "(" throws in
                                // Substring and is logged by the outer catch.
                                string sErr = MsgText.Replace("ERRCODE_", "");
                                string iErrCode = sErr.Substring(0, sErr.IndexOf("("));
                                string sErrCode = sErr.Replace(iErrCode, "").Replace("(", "").Replace(")", "");
                                // The mapped message is used only when both the broker key and its
                                // error code exist in the INI error table; otherwise the raw
                                // MsgText is appended to the identity prefix.
                                if (ReadINI.ErrCode.dict_broker_errCode.Keys.Contains(iErrCode))
                                {
                                    if (ReadINI.ErrCode.dict_broker_errCode[iErrCode].ContainsKey(sErrCode))
                                        msg += ((string)ReadINI.ErrCode.dict_broker_errCode[iErrCode][sErrCode]);
                                    else
                                        msg += MsgText;
                                }
                                else
                                    msg += MsgText;
                            }
                            else if (Msg_code == -777)
                            {
                                // -777 shows the sender's MsgText as-is after the identity prefix.
                                msg += MsgText;
                            }
                            else if (Msg_code == -218)
                            {
                                // For -218 and -219, ActionType "1" or "2" selects a specific
                                // resource, e.g. "TCoreEventLog.k-218-1". Other values, or an
                                // empty lookup, fall back to the general code text. The raw
                                // MsgText follows in brackets.
                                string ActionType = "";
                                if (json_package["ActionType"] != null)
                                    ActionType = json_package["ActionType"].ToString();
                                string msgText = "";
                                if (ActionType == "1" || ActionType == "2")
                                    msgText = ((string)I4Framework.Func.GetResource("TCoreEventLog.k-218-" + ActionType, "")).ToString();
                                if (msgText == "") msgText = ((string)I4Framework.Func.GetResource("TCoreEventLog.k-218", "")).ToString();
                                msg += msgText + " (" + MsgText + ")";
                            }
                            else if (Msg_code == -219)
                            {
                                string ActionType = "";
                                if (json_package["ActionType"] != null)
                                    ActionType = json_package["ActionType"].ToString();
                                string msgText = "";
                                if (ActionType == "1" || ActionType == "2")
                                    msgText = ((string)I4Framework.Func.GetResource("TCoreEventLog.k-219-" + ActionType, "")).ToString();
                                if (msgText == "") msgText = ((string)I4Framework.Func.GetResource("TCoreEventLog.k-219", "")).ToString();
                                msg += msgText + " (" + MsgText + ")";
                            }
                            else if (Msg_code == -262)
                            {
                                // For -262, MsgText holds the exchange name, which replaces the
                                // "[EXCHANGE]" placeholder in the code's resource text.
                                string Exchange = MsgText;
                                msg += ((string)I4Framework.Func.GetResource("TCoreEventLog.k" + Msg_code, "")).ToString().Replace("[EXCHANGE]", Exchange);
                            }
                            else if (Msg_code == -206)
                            {
                                // -206 with type 4 opens a non-modal dialog and returns without a
                                // tray alert. For any other type, -206 ends with just the identity
                                // prefix as the alert text.
                                if (Msg_type == 4)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            DialogWindow window = new DialogWindow(DialogWindow.MSG_CODE.NO_PWD_PERIOD, true, "", "", true);
                                            try
                                            {
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                window.ShowInTaskbar = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                window.ShowInTaskbar = true;
                                            }
                                            // Topmost is set and cleared around Show and Activate,
                                            // which brings the dialog to the front once but still
                                            // lets other windows cover it later.
                                            window.Topmost = true;
                                            window.Show();
                                            window.Activate();
                                            window.Topmost = false;
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    return;
                                }
                            }
                            else if (Msg_code == -268)
                            {
                                // -268 with type 4 is controlled by EnableBlackListProcess. "1"
                                // shows the window and closes the system only if the user
                                // confirms. "2" kills the "Apps" processes first and then closes
                                // the system whatever the user does. Any other value does nothing.
                                // All three cases return without a tray alert.
                                if (Msg_type == 4)
                                {
                                    string EnableBlackListProcess = I4Framework.Func.GetAppGlobalPermanentData("EnableBlackListProcess", "0", false);
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "EnableBlackListProcess=" + EnableBlackListProcess);
                                    if (EnableBlackListProcess == "1" || EnableBlackListProcess == "2")
                                    {
                                        if (EnableBlackListProcess == "2")
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MsgCode=-268 --> KillProcess \"Apps\"");
                                            // Process killing happens here, on the current thread,
                                            // before the window work is queued, so it doesn't wait
                                            // for the UI.
                                            KillProcess("Apps", false, true);
                                        }
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                // An already open blacklist window is reused and its
                                                // text updated instead of a second one being opened.
                                                // In that path the close decision reads the
                                                // DialogResult the window already has.
                                                if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                                                {
                                                    BlackListWindow.self.SetData(EnableBlackListProcess, MsgText);
                                                    BlackListWindow.self.Topmost = true;
                                                    if (EnableBlackListProcess == "2")
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MsgCode=-268 --> CloseSystem by force");

                                                        CloseSystem(true, false, true);
                                                    }
                                                    else if (BlackListWindow.self != null && BlackListWindow.self.DialogResult.HasValue && BlackListWindow.self.DialogResult == true)
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MsgCode=-268 --> CloseSystem by user");

                                                        CloseSystem(true, false, true);
                                                    }
                                                }
                                                else
                                                {
                                                    // A new window is modal, so the close decision below
                                                    // runs only after the user dismisses it. In mode "2"
                                                    // the system closes whatever DialogResult is.
                                                    BlackListWindow window = new BlackListWindow(EnableBlackListProcess, MsgText);
                                                    try
                                                    {
                                                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                        window.ShowInTaskbar = true;
                                                    }
                                                    window.Topmost = true;
                                                    window.ShowDialog();
                                                    if (EnableBlackListProcess == "2")
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MsgCode=-268 --> CloseSystem by force");

                                                        CloseSystem(true, false, true);
                                                    }
                                                    else if (window.DialogResult.HasValue && window.DialogResult == true)
                                                    {
                                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MsCode=-268 --> CloseSystem by user");

                                                        CloseSystem(true, false, true);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // Generic messages: a type 1 message with code 2 first adds the
                                // symbol's display name, or the raw symbol when no name is found,
                                // after the identity prefix.
                                if (Msg_type == 1)
                                {
                                    if (Msg_code == 2)
                                    {
                                        String Symbol = "";
                                        if (json_package["Symbol"] != null)
                                            Symbol = json_package["Symbol"].ToString();
                                        string Symbol_show = "";
                                        if (Symbol != "")
                                        {
                                            Symbol_show = QuasaVan.Util.GetSymbolName(Symbol);
                                            if (Symbol_show != "")
                                                msg += Symbol_show + " ";
                                            else
                                                msg += Symbol + " ";
                                        }
                                    }
                                }
                                // Code 2000 reuses the -104 event text and skips MsgText and the
                                // Quote/Trade label.
                                if (Msg_code == 2000)
                                {
                                    msg += ((string)I4Framework.Func.GetResource("TCoreEventLog.k-104", "")).ToString();
                                }
                                else
                                {
                                    // Other codes look up "TCoreEventLog.k" + code, e.g. -202
                                    // reads "TCoreEventLog.k-202". A non-blank MsgText follows on
                                    // a new line. Type 1 then gets a Quote label and type 2 a
                                    // Trade label, placed before the identity prefix.
                                    msg += ((string)I4Framework.Func.GetResource("TCoreEventLog.k" + Msg_code, "")).ToString();
                                    if (MsgText.Trim() != "")
                                        msg += Environment.NewLine + MsgText;
                                    if (Msg_type == 1)
                                        msg = I4Framework.Func.GetResource("APPM.k2802", "Quote") + "：" + msg;
                                    else if (Msg_type == 2)
                                        msg = I4Framework.Func.GetResource("APPM.k2803", "Trade") + "：" + msg;
                                }
                            }
                            // Announcements are also sent to ShowAnnouncement on the UI thread.
                            // show_alert_windows is never cleared for type 5, so they get a tray
                            // alert as well.
                            if (Msg_type == 5)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        ShowAnnouncement(ann_date, ann_time, MsgTitle, msg, URL);
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            // Type 7 uses a fixed title instead of the configured TCore name. The
                            // full context, including type, code, login and announcement fields,
                            // is passed so ShowSystemTrayMessage can act on the alert.
                            if (show_alert_windows)
                            {
                                string title = "";
                                if (Msg_type == 7)
                                    title = "MultiCharts";
                                else
                                    title = tcore_title;
                                ShowSystemTrayMessage(title, msg, URL, "", "", false, Msg_type, Msg_code, BrokerName, LoginID, ann_date, ann_time, disable_new_ann);
                            }
                        }
                    }
                    else
                    {
                        // A message that deserializes to null is shown verbatim under the TCore
                        // title with fixed type 2 and code 11, and disable_new_ann passed as true.
                        ShowSystemTrayMessage(tcore_title, msg_text, "", "", "", false, 2, 11, "", "", "", "", true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged against the application object, not this control, unlike the logs inside
                // the branches.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
