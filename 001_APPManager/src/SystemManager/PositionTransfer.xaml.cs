/*
 * Edits position-rollover settings for one broker account and symbol at a time, and sends them to
 * a trading server through the shared TradeAPI. Reports pushed by the API are cached by report ID
 * in dict_reportData. Choosing an account rebuilds the product list from that cache, and choosing
 * a product loads the matching report into a fresh PosionTransferData bound as DataContext. Each
 * UI edit goes through AddSetExtendOrderQueue, which keeps one pending entry per report ID and
 * starts a one-shot one-second timer. SetExtendOrder then runs on the UI thread, drains the queue
 * and calls ExtendOrder for entries that differ from the cache. The selected account, symbol and
 * report ID are fields shared by the handlers, and an edit is queued only when account and symbol
 * are set.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    public partial class PositionTransfer : UserControl
    {
        /// <summary>
        /// One-shot timer that fires SetExtendOrder one second after the first queued edit. Null
        /// means no drain is pending; SetExtendOrder disposes it and sets it back to null before
        /// draining.
        /// </summary>
        public System.Threading.Timer saveTimer;
        /// <summary>
        /// Settings shown in the form and bound as DataContext. The account and product selection
        /// handlers replace it with a new instance and rebind it.
        /// </summary>
        PosionTransferData transferData = new PosionTransferData();
        private string select_symbol = ""; //當前選取的商品
        private string select_broker_acc = ""; //當前選取的下單帳號
        /// <summary>
        /// Empty when no cached report matches the selected account and symbol. An empty ID makes
        /// SetExtendOrder send the settings with no ReportID field and without comparing them to a
        /// cached copy.
        /// </summary>
        private string reportID = ""; //當前選取的報表ID
        /// <summary>
        /// Keyed by ReportID. A later report with the same ID replaces the earlier one, and a
        /// report with status 0 deletes it.
        /// </summary>
        Dictionary<string, JObject> dict_reportData = new Dictionary<string, JObject>(); //下單回報資料

        /// <summary>
        /// Holds each report ID at most once, because AddSetExtendOrderQueue skips an ID that is
        /// already waiting.
        /// </summary>
        Queue<string> saveQueue = new Queue<string>();//儲存佇列
        /// <summary>
        /// Keeps only the latest pending entry per report ID. A second edit for the same ID before
        /// the timer fires overwrites the first, so only the last action and values are sent.
        /// Products added without a report share the empty ID, and so share one slot.
        /// </summary>
        Dictionary<string, QueueData> dict_queueData = new Dictionary<string, QueueData>();//資料佇列對應報表ID
        /// <summary>
        /// One queued edit: the action, the account and symbol it applies to, an optional display
        /// name, and the settings object that was bound when the edit was queued.
        /// </summary>
        public struct QueueData
        {
            /// <summary>
            /// 1 saves settings, 0 removes, 11 comes from the activate radio and 12 from the park
            /// radio. SetExtendOrder passes it to ExtendOrder as the action.
            /// </summary>
            public int _nAction; //Action參數
            /// <summary>
            /// Account key in BrokerID-Account form, split at the first dash when sent.
            /// </summary>
            public string _broker_acc;//券商帳號
            public string _symbol;//商品代號
            /// <summary>
            /// Sent as UserKey. It is filled only for a product added through the framework
            /// message, and is empty for every other edit.
            /// </summary>
            public string _product_name;//自訂商品名稱
            /// <summary>
            /// Same value as the key under which the entry is stored in dict_queueData.
            /// </summary>
            public string _report_id;//報表ID
            public PosionTransferData _transferData;
        }

        public PositionTransfer()
        {
            InitializeComponent();
            
            // Bound once here. The selection handlers rebind it whenever they create a new
            // settings object.
            this.DataContext = transferData;

            //初始化註冊訊息
            Func.RegisterMessage(this, "APPM_AddPositionTransferProduct", false);

            // The date picker starts at the current date so btn_addDate_Click has a value to add.
            datePicker.Value = DateTime.Now;
        }

        /// <summary>
        /// Starts Connect on a new thread so the caller does not wait for api.Connect to return.
        /// </summary>
        public void TradeAPIConnect()
        {
            new System.Threading.Thread(Connect).Start();
        }

        private void Connect()
        {
            try
            {
                // Only one API instance is created. Once MainContent.TradeAPI is set, later calls
                // return here.
                if (MainContent.TradeAPI != null)
                    return;
                TCTradeWrapperAPILib.CTCTradeAPIEx api = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                // Both handlers are attached before Connect is called, so they are in place for
                // anything the API raises while connecting.
                api.OnCommandMsg += TradeAPI_OnCommandMsg;
                api.OnExtendReport += TradeAPI_OnExtendReport;
                // Stored before Connect is called, so a Connect call made after this point finds
                // it set and returns.
                MainContent.TradeAPI = api;
                // The host comes from the global setting TCHostAddress, with "." passed as the
                // default. The return code is only logged.
                int ret = api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName, "", 1);
                Func.SystemLogger(LogStatus.DEBUG, this, "[Connect] TradeAPI.Connect ret=" + ret);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Only the message with type 2 and code 1 is acted on, and only by logging it. Every other
        /// message is ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                //CONNECTED，連線完成
                if (nMsgType == 2 &&
                nMsgCode == 1)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnCommandMsg] CONNECT_STATUS_CONNECTED");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Handles only reports of type 1. Each report is cached by ReportID, or deleted on status
        /// 0. When it belongs to the selected account and symbol, its dates, months and month
        /// offset are also copied into transferData.
        /// </summary>
        private void TradeAPI_OnExtendReport(int nType, string strReportData)
        {
            try
            {
                if (nType == 1)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnExtendReport] " + strReportData);
                    // A payload that is not a JSON object leaves report null, and the first lookup
                    // below then throws into the catch.
                    JObject report = JsonConvert.DeserializeObject(strReportData) as JObject;
                    string ReportID = "";
                    string BrokerID = "";
                    string Account = "";
                    string CloseSymbol = "";
                    string OpenSymbol = "";
                    string SettlementType = "";
                    string SettlementDate = "";
                    string SettlementTime = "";
                    string DayBefore = "";
                    string OnlyOrder = "";
                    string UserKey = "";
                    string RolloverDate = "";
                    string CalOpen = "";
                    string Status = "";
                    
                    // Missing fields stay empty strings, so the comparisons below need no null
                    // checks.
                    if (report["ReportID"] != null)
                        ReportID = report["ReportID"].ToString();
                    if (report["BrokerID"] != null)
                        BrokerID = report["BrokerID"].ToString();
                    if (report["Account"] != null)
                        Account = report["Account"].ToString();
                    if (report["CloseSymbol"] != null)
                        CloseSymbol = report["CloseSymbol"].ToString();
                    if (report["OpenSymbol"] != null)
                        OpenSymbol = report["OpenSymbol"].ToString();
                    if (report["SettlementType"] != null)
                        SettlementType = report["SettlementType"].ToString();
                    if (report["SettlementDate"] != null)
                        SettlementDate = report["SettlementDate"].ToString();
                    if (report["SettlementTime"] != null)
                        SettlementTime = report["SettlementTime"].ToString();
                    if (report["DayBefore"] != null)
                        DayBefore = report["DayBefore"].ToString();
                    if (report["OnlyOrder"] != null)
                        OnlyOrder = report["OnlyOrder"].ToString();
                    if (report["UserKey"] != null)
                        UserKey = report["UserKey"].ToString();
                    if (report["RolloverDate"] != null)
                        RolloverDate = report["RolloverDate"].ToString();
                    if (report["CalOpen"] != null)
                        CalOpen = report["CalOpen"].ToString();
                    if (report["Status"] != null)
                        Status = report["Status"].ToString();

                    // Deletion removes only the cached entry; the form and reportID are left as
                    // they are.
                    if (Status == "0") //狀態=0表示為刪除報表
                    {
                        lock (dict_reportData)
                        if (dict_reportData.ContainsKey(ReportID))
                        {
                            dict_reportData.Remove(ReportID);
                        }
                        return;
                    }

                    // Any other status replaces the cached report whole, so a field absent from
                    // the new report is not kept from the old one.
                    lock (dict_reportData) dict_reportData[ReportID] = report;

                    // The account key is rebuilt as BrokerID-Account to match the form of
                    // select_broker_acc.
                    if (BrokerID + "-" + Account == select_broker_acc && CloseSymbol == select_symbol)
                    {
                        reportID = ReportID;
                        if (!string.IsNullOrEmpty(RolloverDate))
                        {
                            // An eight-character value is read as yyyyMMdd and split 4-2-2 into
                            // YYYY/MM/DD before DateTime.Parse. A value of any other length is
                            // parsed as it is.
                            if (RolloverDate.Length == 8)
                            {
                                RolloverDate = string.Format("{0}/{1}/{2}", RolloverDate.Substring(0, 4), RolloverDate.Substring(4, 2), RolloverDate.Substring(6, 2));
                            }

                            DateTime dt = DateTime.Parse(RolloverDate);
                            transferData.RolloverDate = dt.ToString("yyyy/MM/dd");
                            // The settlement date is the rollover date moved by the DayBefore
                            // value already in transferData. For example, DayBefore 2 gives the
                            // date two days after rollover.
                            transferData.SettlementDate = dt.AddDays(transferData.DayBefore).ToString("yyyy/MM/dd");
                        }

                        // Symbols are dot-separated and need at least five parts. For A.B.C.D.E,
                        // Product is C.D and the month is E. A symbol with fewer parts throws, and
                        // the catch ends the handler.
                        string[] arrCloseSymbol = CloseSymbol.Split('.');
                        transferData.Product = arrCloseSymbol[2] + "." + arrCloseSymbol[3];
                        transferData.CloseMonth = arrCloseSymbol[4];
                        string[] arrOpenSymbol = OpenSymbol.Split('.');
                        // The open month is the fifth dot-separated part of OpenSymbol, so this
                        // line also needs at least five parts.
                        transferData.OpenMonth = arrOpenSymbol[4];
                        int calOpen = 1;
                        int.TryParse(CalOpen, out calOpen);
                        transferData.MonthPlus = calOpen;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback that drains the save queue and turns each entry into a server call.
        /// Action 1 builds or updates the JSON order; any other action with a known report ID sends
        /// just the ID. The timer thread hands it to the UI thread, where the handlers that fill
        /// the queue also run.
        /// </summary>
        private void SetExtendOrder(object statc)
        {
            try
            {
                // System.Threading.Timer callbacks arrive on a pool thread. Invoke reruns this
                // method on the UI thread and blocks until it finishes, so the queue, the list
                // boxes and the cache are read on the thread where the edit handlers write them.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action<object>(SetExtendOrder), statc);
                    return;
                }
                // The spent one-shot timer is released before draining, so AddSetExtendOrderQueue
                // starts a new one for the next edit.
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }
                // An entry that cannot be sent is skipped, and the loop goes on with the rest.
                while (saveQueue.Count > 0)
                {
                    string ReportID = saveQueue.Dequeue();
                    // Every queued ID has an entry here, because AddSetExtendOrderQueue writes the
                    // dictionary before it enqueues.
                    QueueData queueData = dict_queueData[ReportID];
                    int nAction = queueData._nAction;
                    string broker_acc = queueData._broker_acc;
                    string symbol = queueData._symbol;
                    string product_name = queueData._product_name;

                    if (string.IsNullOrEmpty(broker_acc)) continue;
                    if (string.IsNullOrEmpty(symbol)) continue;
                    string data = "";
                    if (nAction == 1) //新增修改
                    {
                        JObject report = new JObject();
                        bool exec_save = false;
                        string SettlementDate = "";
                        // SettlementDate is built in the text forms that LoadSetting parses. Type
                        // 2 with week 3 and weekday 5 becomes 3:5, type 3 becomes month:trade-day,
                        // and type 4 is the day number alone.
                        switch (queueData._transferData.SettlementType)
                        {
                            case 1://每年固定月份
                                // Type 1 reads the dates from listBox_month at send time and joins
                                // them with '|'. For example, two dates give first|second.
                                foreach (var item in listBox_month.Items)
                                {
                                    if (SettlementDate.Length > 0)
                                        SettlementDate += "|";
                                    SettlementDate += item.ToString();
                                }
                                // With no dates in the list there is nothing to schedule, so the
                                // entry is skipped and nothing is sent.
                                if (string.IsNullOrEmpty(SettlementDate)) continue;
                                break;
                            case 2://每月第O周第O天
                                SettlementDate = queueData._transferData.Week.ToString() + ":" + queueData._transferData.WeekDay.ToString();
                                break;
                            case 3://每年固定月的第O個營業日
                                SettlementDate = queueData._transferData.Month.ToString() + ":" + queueData._transferData.TradeDay.ToString();
                                break;
                            case 4://每月第O日
                                SettlementDate = queueData._transferData.Day.ToString();
                                break;
                        }

                        // For a known report, settings are sent only if they differ from the
                        // cached copy. This keeps a value-changed event that leaves the settings
                        // as they were from reaching the server.
                        if (!string.IsNullOrEmpty(ReportID))
                        {
                            // report now refers to the cached JObject itself, so the fields set
                            // below when saving change the cached entry too. An ID missing from
                            // the cache throws here.
                            lock (dict_reportData) report = dict_reportData[ReportID];
                            //比較資料是否有異動
                            string CalOpen = report["CalOpen"].ToString();
                            if (CalOpen != queueData._transferData.MonthPlus.ToString())
                            {
                                exec_save = true;
                            }
                            string SettlementType = report["SettlementType"].ToString();
                            if (SettlementType != queueData._transferData.SettlementType.ToString())
                            {
                                exec_save = true;
                            }
                            // This is compared with the string built above. For type 1, the cached
                            // list must therefore match listBox_month in both content and order.
                            if (report["SettlementDate"].ToString() != SettlementDate)
                            {
                                exec_save = true;
                            }
                            string DayBefore = report["DayBefore"].ToString();
                            if (DayBefore != queueData._transferData.DayBefore.ToString())
                            {
                                exec_save = true;
                            }
                            string OnlyOrder = report["OnlyOrder"].ToString();
                            if (OnlyOrder != queueData._transferData.OnlyOrder.ToString())
                            {
                                exec_save = true;
                            }
                            //報表啟用/暫存狀態修改
                            if (report["Status"].ToString() == "12" && nAction.ToString() != "12")
                            {
                                // In this branch nAction is always 1, so the test reduces to the
                                // cached status being 12 (parked). Saving then goes through even
                                // with no other change.
                                exec_save = true;
                            }
                        }
                        else
                        {
                            // With no report ID there is nothing to compare against, so the
                            // settings are always sent.
                            exec_save = true;
                        }
                        if (exec_save)//做API傳送
                        {
                            if (!string.IsNullOrEmpty(ReportID))
                                report["ReportID"] = ReportID;
                            report["DataType"] = 1;
                            // broker_acc is split at its first dash: X-12-3 gives BrokerID X and
                            // Account 12-3.
                            string[] arrAccount = broker_acc.Split('-');
                            string BrokerID = arrAccount[0];
                            string Account = broker_acc.Substring(broker_acc.IndexOf("-") + 1);
                            report["LoginID"] = MainContent.login_id;
                            report["BrokerID"] = BrokerID;
                            report["Account"] = Account;
                            report["CloseSymbol"] = symbol;
                            // The open symbol is sent as a month offset. For example, MonthPlus 1
                            // gives +1.
                            report["OpenSymbol"] = "+" + queueData._transferData.MonthPlus.ToString();
                            report["SettlementType"] = queueData._transferData.SettlementType.ToString();
                            report["SettlementDate"] = SettlementDate;
                            // The time goes out as six digits HHmmss, for example 083000 for
                            // 08:30:00. LoadSetting turns this form back into a time.
                            report["SettlementTime"] = queueData._transferData.TransferTime.ToString("HHmmss");
                            report["DayBefore"] = queueData._transferData.DayBefore.ToString();
                            report["OnlyOrder"] = queueData._transferData.OnlyOrder.ToString();
                            if (!string.IsNullOrEmpty(product_name))
                                report["UserKey"] = product_name;
                            // The payload is the JSON text with no indentation.
                            data = report.ToString(Formatting.None, null);
                        }

                    }
                    else if (!string.IsNullOrEmpty(ReportID))
                    {
                        // Actions 0, 11 and 12 drop the cached report and send only its ID. With
                        // an empty ID, data stays empty and nothing is sent.
                        lock (dict_reportData)
                        if (dict_reportData.ContainsKey(ReportID))
                            dict_reportData.Remove(ReportID);
                        data = ReportID;
                    }

                    if (!string.IsNullOrEmpty(data))
                    {
                        // An exception here or earlier in the loop is caught below and ends the
                        // drain. IDs not yet dequeued remain in saveQueue.
                        MainContent.TradeAPI.ExtendOrder(1, nAction, data);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[SetExtendOrder] nType=1"
                            + " nAction=" + nAction.ToString() + " strOrderData=" + data);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }


        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses the window held in RiskSettingProductSelectWindow.self2 when one exists,
                // and otherwise creates one.
                RiskSettingProductSelectWindow win = null;
                if (RiskSettingProductSelectWindow.self2 == null)
                {
                    win = new RiskSettingProductSelectWindow(2);
                }
                else
                {
                    win = RiskSettingProductSelectWindow.self2;
                }

                Window window = Window.GetWindow(this);
                win.parent_win = window;
                win.Owner = window;
                // ShowDialog blocks this handler until the window closes.
                win.ShowDialog();
                   
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectIndex = 0;
                // The removal is queued first, with action 0 and the current report ID. Removing
                // the selected item below fires listBox_product_SelectionChanged, which clears
                // select_symbol and reportID.
                AddSetExtendOrderQueue(0, select_broker_acc, select_symbol, "", reportID);
                // Items are copied to a list so that removing them does not change the collection
                // being enumerated.
                var list_remove = listBox_product.Items.Cast<ListBoxItem>().ToList();
                foreach (ListBoxItem item in list_remove)
                {
                    if (item.Tag.ToString() == select_symbol)
                    {
                        // Selection moves to the item before the removed one: removing index 2
                        // selects index 1. Removing index 0 gives -1, which falls back to index 0
                        // below.
                        selectIndex = listBox_product.Items.IndexOf(item) - 1;
                        listBox_product.Items.Remove(item);
                    }
                }
                if (selectIndex >= 0)
                {
                    listBox_product.SelectedIndex = selectIndex;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region I4C 模塊訊息傳遞函式
        /// <summary>
        /// Receives the framework messages registered in the constructor. Only
        /// APPM_AddPositionTransferProduct is handled.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "APPM_AddPositionTransferProduct": //被風控設定介面呼叫
                        {
                            // MsgData is symbol,name. The first part becomes the item's Tag and
                            // the second its Content.
                            string[] arr = MsgData.ToString().Split(',');
                            int selectIndex = -1;
                            foreach (ListBoxItem item in listBox_product.Items)
                            {
                                if (item.Tag.ToString() == arr[0])
                                {
                                    selectIndex = listBox_product.Items.IndexOf(item);
                                    break;
                                }
                            }

                            // A symbol already in the list is only selected, and no save is
                            // queued.
                            if (selectIndex >= 0)
                            {
                                listBox_product.SelectedIndex = selectIndex;//選取該行即可
                            }
                            else
                            {
                                ListBoxItem item = new ListBoxItem();
                                item.Content = arr[1];
                                item.Tag = arr[0];
                                listBox_product.Items.Add(item);
                                // Selecting the new item runs listBox_product_SelectionChanged,
                                // which binds a fresh settings object before the enqueue below.
                                // The new entry therefore carries default settings.
                                listBox_product.SelectedItem = item;
                                // The symbol comes from the message because select_symbol is set
                                // only later, in the deferred part of the selection handler. The
                                // empty report ID makes SetExtendOrder send it without a ReportID.
                                // Nothing is queued when no account is selected.
                                AddSetExtendOrderQueue(1, select_broker_acc, arr[0], arr[1], "");
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region 按鈕事件
        private void radio_settlementType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radio = sender as RadioButton;
                int setlType = 0;
                // The radio's Tag holds the settlement type number. A Tag that is not a number
                // leaves the type unchanged, but an edit is still queued.
                if (int.TryParse(radio.Tag.ToString(), out setlType))
                {
                    transferData.SettlementType = setlType;
                }

                AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //進場前N天暫停下單
        private void checkBox_onlyOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ckRtn = (sender as CheckBox).IsChecked;
                // IsChecked is nullable. Only true maps to 1; false and an indeterminate null both
                // map to 0.
                if (ckRtn == true)
                {
                    transferData.OnlyOrder = 1;
                }
                else
                {
                    transferData.OnlyOrder = 0;
                }
                AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion


        #region 選單選取後資料
        #region 下單帳號選取事件
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the account also clears the symbol and binds an empty settings object,
                // so no edit is queued until an account is chosen again.
                if (comboBox_account.SelectedItem == null)
                {
                    text_watermark_account.Visibility = Visibility.Visible;
                    select_broker_acc = "";
                    select_symbol = "";
                    transferData = new PosionTransferData();
                    this.DataContext = transferData;
                }
                else
                {
                    text_watermark_account.Visibility = Visibility.Hidden;
                    ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        select_broker_acc = item.Tag.ToString();
                    }

                    // The item tagged + opens an account picker instead of standing for an
                    // account.
                    if (select_broker_acc == "+")
                    {
                        var win = new SelectTradeAlertAccountWindow();
                        Window window = Window.GetWindow(this);
                        if (window != null)
                            win.Owner = window;
                        win.ShowDialog();
                        if (win.DialogResult != null && win.DialogResult == true)
                        {
                            if (!string.IsNullOrEmpty(win.select_broker_acc))
                            {
                                int compIndex = -1;
                                foreach (var item1 in comboBox_account.Items)
                                {
                                    ComboBoxItem comboItem = item1 as ComboBoxItem;
                                    if (comboItem != null && comboItem.Tag.ToString() == win.select_broker_acc)
                                    {
                                        compIndex = comboBox_account.Items.IndexOf(item1);
                                        break;
                                    }
                                }
                                // An account not yet listed is inserted before the last item; with
                                // three items, it goes to index 2. Setting SelectedIndex then runs
                                // this handler again with the real account.
                                if (compIndex < 0)
                                {
                                    ComboBoxItem comboItem = new ComboBoxItem();
                                    comboItem.Content = win.select_account_name;
                                    comboItem.Tag = win.select_broker_acc;
                                    compIndex = comboBox_account.Items.Count - 1;
                                    comboBox_account.Items.Insert(compIndex, comboItem);
                                    comboBox_account.SelectedIndex = compIndex;
                                }
                                else
                                {
                                    comboBox_account.SelectedIndex = compIndex;
                                }
                            }
                            else
                            {
                                // A confirmed picker with no account chosen falls back to the
                                // first item.
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // On cancel, the first item is chosen when the box holds more than one
                            // item; otherwise nothing is selected.
                            if (comboBox_account.Items.Count > 1)
                                comboBox_account.SelectedIndex = 0;
                            else
                                comboBox_account.SelectedIndex = -1;
                        }
                    }
                    else
                    {
                        // The product list is rebuilt from the cached reports of this account.
                        // Setting SelectedIndex to -1 first lets listBox_product_SelectionChanged
                        // reset the settings.
                        listBox_product.SelectedIndex = -1;
                        listBox_product.Items.Clear();
                        // The lock only guards against other code that locks the same object.
                        // TradeAPI_OnExtendReport and SetExtendOrder also lock it when they
                        // change this dictionary.
                        lock (dict_reportData)
                        {
                            foreach (string ReportID in dict_reportData.Keys)
                            {
                                JObject report = dict_reportData[ReportID];
                                string BrokerID = "";
                                string Account = "";
                                if (report["BrokerID"] != null)
                                    BrokerID = report["BrokerID"].ToString();
                                if (report["Account"] != null)
                                    Account = report["Account"].ToString();

                                if (select_broker_acc == BrokerID + "-" + Account)
                                {
                                    string CloseSymbol = "";
                                    string UserKey = "";
                                    if (report["CloseSymbol"] != null)
                                        CloseSymbol = report["CloseSymbol"].ToString();
                                    if (report["UserKey"] != null)
                                        UserKey = report["UserKey"].ToString();
                                    ListBoxItem row = new ListBoxItem();
                                    row.Content = CloseSymbol;
                                    // The shown name is the report's UserKey, or the name looked
                                    // up for the symbol when UserKey is empty. Tag keeps the full
                                    // symbol for matching.
                                    if (string.IsNullOrEmpty(UserKey))
                                    {
                                        UserKey = QuasaVan.Util.GetSymbolName(CloseSymbol);
                                    }
                                    row.Content = UserKey;
                                    row.Tag = CloseSymbol;
                                    listBox_product.Items.Add(row);
                                }
                            }
                        }
                        // Selecting the first product loads its settings through
                        // listBox_product_SelectionChanged.
                        if (listBox_product.Items.Count > 0)
                            listBox_product.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 

        #region 商品選取後事件
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each selection starts from a blank state and a new settings object, so values
                // from the previous product do not carry into edits for this one.
                reportID = "";
                select_symbol = "";
                transferData = new PosionTransferData();
                this.DataContext = transferData;
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }

                // The rest runs later at ContextIdle priority, after the dispatcher's
                // higher-priority work. select_symbol stays empty until then, so
                // AddSetExtendOrderQueue drops any edit made in between.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    ListBoxItem item = listBox_product.SelectedItem as ListBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        select_symbol = item.Tag.ToString();
                        // Same parsing as in TradeAPI_OnExtendReport: parts 2 and 3 form Product,
                        // and part 4 is the close month.
                        string[] arr = select_symbol.Split('.');
                        transferData.Product = arr[2] + "." + arr[3];
                        transferData.CloseMonth = arr[4];
                    }

                    LoadSetting();//載入下單設定
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 

        /// <summary>
        /// Fills transferData and the radio and check box controls from the first cached report
        /// that matches the selected account and symbol, and sets reportID to its key. With no
        /// match, reportID stays empty and the defaults remain.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                if (string.IsNullOrEmpty(select_broker_acc)) return;
                if (string.IsNullOrEmpty(select_symbol)) return;
                JObject report = null;
                lock (dict_reportData)
                {
                    foreach (string ReportID in dict_reportData.Keys)
                    {
                        JObject _report = dict_reportData[ReportID];
                        if (_report["BrokerID"].ToString() + "-" + _report["Account"].ToString() == select_broker_acc
                            && _report["CloseSymbol"].ToString() == select_symbol)
                        {
                            reportID = ReportID;
                            report = _report;
                            break;
                        }
                    }
                }

                if (report != null)
                {
                    string ReportID = "";
                    string BrokerID = "";
                    string Account = "";
                    string CloseSymbol = "";
                    string OpenSymbol = "";
                    string SettlementType = "";
                    string SettlementDate = "";
                    string SettlementTime = "";
                    string DayBefore = "";
                    string OnlyOrder = "";
                    string UserKey = "";
                    string RolloverDate = "";
                    string CalOpen = "";
                    string Status = "";
                    if (report["ReportID"] != null)
                        ReportID = report["ReportID"].ToString();
                    if (report["BrokerID"] != null)
                        BrokerID = report["BrokerID"].ToString();
                    if (report["Account"] != null)
                        Account = report["Account"].ToString();
                    if (report["CloseSymbol"] != null)
                        CloseSymbol = report["CloseSymbol"].ToString();
                    if (report["OpenSymbol"] != null)
                        OpenSymbol = report["OpenSymbol"].ToString();
                    if (report["SettlementType"] != null)
                        SettlementType = report["SettlementType"].ToString();
                    if (report["SettlementDate"] != null)
                        SettlementDate = report["SettlementDate"].ToString();
                    if (report["SettlementTime"] != null)
                        SettlementTime = report["SettlementTime"].ToString();
                    if (report["DayBefore"] != null)
                        DayBefore = report["DayBefore"].ToString();
                    if (report["OnlyOrder"] != null)
                        OnlyOrder = report["OnlyOrder"].ToString();
                    if (report["UserKey"] != null)
                        UserKey = report["UserKey"].ToString();
                    if (report["RolloverDate"] != null)
                        RolloverDate = report["RolloverDate"].ToString();
                    if (report["CalOpen"] != null)
                        CalOpen = report["CalOpen"].ToString();
                    if (report["Status"] != null)
                        Status = report["Status"].ToString();

                    // Date handling is the same as in TradeAPI_OnExtendReport, including the 4-2-2
                    // split of an eight-character value.
                    if (!string.IsNullOrEmpty(RolloverDate))
                    {
                        if (RolloverDate.Length == 8)
                        {
                            RolloverDate = string.Format("{0}/{1}/{2}", RolloverDate.Substring(0, 4), RolloverDate.Substring(4, 2), RolloverDate.Substring(6, 2));
                        }

                        DateTime dt = DateTime.Parse(RolloverDate);
                        transferData.RolloverDate = dt.ToString("yyyy/MM/dd");
                        transferData.SettlementDate = dt.AddDays(transferData.DayBefore).ToString("yyyy/MM/dd");
                    }

                    string[] arrCloseSymbol = CloseSymbol.Split('.');
                    transferData.Product = arrCloseSymbol[2] + "." + arrCloseSymbol[3];
                    transferData.CloseMonth = arrCloseSymbol[4];
                    string[] arrOpenSymbol = OpenSymbol.Split('.');
                    transferData.OpenMonth = arrOpenSymbol[4];
                    int calOpen = 1;
                    int.TryParse(CalOpen, out calOpen);
                    transferData.MonthPlus = calOpen;
                    // SettlementType selects how SettlementDate is parsed. These are the text
                    // forms that SetExtendOrder writes.
                    switch (SettlementType)
                    {
                        case "1": //每年固定月份
                            radio_settlementType1.IsChecked = true;
                            transferData.SettlementType = 1;
                            // Dates are yyyyMMdd strings, so the plain string sort is also
                            // chronological.
                            List<string> dates = SettlementDate.Split('|').ToList();
                            dates.Sort();
                            foreach (var date in dates)
                            {
                                transferData.list_month.Add(date);
                            }
                            // The activate and park radios are set only for type 1 reports, from
                            // status 11 or 12.
                            switch (Status)
                            {
                                case "11"://啟用
                                    radio_activate.IsChecked = true;
                                    break;
                                case "12"://暫停
                                    radio_park.IsChecked = true;
                                    break;
                            }
                            break;
                        case "2": // 每月第O周第O天
                            radio_settlementType2.IsChecked = true;
                            transferData.SettlementType = 2;
                            // Type 2 text is week:weekday, for example 3:5. A part that does not
                            // parse leaves its property unchanged.
                            string[] arrDate = SettlementDate.Split(':');
                            int week = 0;
                            int weekDay = 0;
                            if (int.TryParse(arrDate[0], out week))
                            {
                                transferData.Week = week;
                            }
                            if (int.TryParse(arrDate[1], out weekDay))
                            {
                                transferData.WeekDay = weekDay;
                            }
                            break;
                        case "3": // 每年固定月的第O個營業日
                            radio_settlementType3.IsChecked = true;
                            transferData.SettlementType = 3;
                            // Type 3 text is month:trade-day, handled the same way as type 2.
                            string[] arrDate2 = SettlementDate.Split(':');
                            int month = 0;
                            int tradeDay = 0;
                            if (int.TryParse(arrDate2[0], out month))
                            {
                                transferData.Month = month;
                            }
                            if (int.TryParse(arrDate2[1], out tradeDay))
                            {
                                transferData.TradeDay = tradeDay;
                            }
                            break;
                        case "4": // 每月第O日
                            radio_settlementType4.IsChecked = true;
                            transferData.SettlementType = 4;
                            int day = 0;
                            if (int.TryParse(SettlementDate, out day))
                            {
                                transferData.Day = day;
                            }
                            break;
                    }

                    int dayBefore = 0;
                    if (int.TryParse(DayBefore, out dayBefore))
                    {
                        transferData.DayBefore = dayBefore;
                    }

                    // Six digits HHmmss become HH:mm:ss before parsing, for example 083000 to
                    // 08:30:00. Any other length leaves TransferTime as it was.
                    if (SettlementTime.Length == 6)
                    {
                        SettlementTime = string.Format("{0}:{1}:{2}", SettlementTime.Substring(0, 2), SettlementTime.Substring(2, 2), SettlementTime.Substring(4, 2));
                        transferData.TransferTime = DateTime.Parse(SettlementTime);
                    }

                    // Only the exact value 0 unchecks the box. Any other value, including an empty
                    // one, turns OnlyOrder on.
                    if (OnlyOrder == "0")
                    {
                        transferData.OnlyOrder = 0;
                        checkBox_onlyOrder.IsChecked = false;
                    }
                    else
                    {
                        transferData.OnlyOrder = 1;
                        checkBox_onlyOrder.IsChecked = true;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region 參數設定異動
        private void intUpDown_MonthPlus_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Each value change queues a save. Changes made within the same second merge into one
            // entry for this report ID.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //暫停
        private void radio_park_Click(object sender, RoutedEventArgs e)
        {
            // Action 12 parks the report. SetExtendOrder sends only the report ID for it and drops
            // the cached copy.
            AddSetExtendOrderQueue(12, select_broker_acc, select_symbol, "", reportID);
        }

        //啟用
        private void radio_activate_Click(object sender, RoutedEventArgs e)
        {
            // Action 11 activates the report and is sent the same way as parking, as the report ID
            // alone.
            AddSetExtendOrderQueue(11, select_broker_acc, select_symbol, "", reportID);
        }

        //加入交割月份
        private void btn_addDate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dates are stored as yyyyMMdd. A null picker value throws and is logged, but the
                // save below still runs.
                string date = datePicker.Value.Value.ToString("yyyyMMdd");
                // A date already in the list is not added a second time.
                if (!transferData.list_month.Contains(date))
                {
                    transferData.list_month.Add(date);
                    SortCollection(transferData.list_month);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Queued outside the try, so it runs even when adding the date failed.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        /// <summary>
        /// Sorts by rebuilding the same collection: it is cleared, then refilled in sorted order,
        /// so anything holding this collection sees the new order.
        /// </summary>
        private void SortCollection(ObservableCollection<string> collection)
        {
            List<string> list = collection.ToList<string>();
            list.Sort();
            collection.Clear();
            foreach(var item in list)
            {
                collection.Add(item);
            }
        }

        //移除交割月份
        private void btn_removeDate_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected month. listBox_month_SelectionChanged enables this button only
            // while one is selected.
            string date = listBox_month.SelectedItem.ToString();

            transferData.list_month.Remove(date);
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //設定每月第O周第O天
        private void intUpDown_Week_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Queued as action 1. SetExtendOrder sends the week and weekday together as one
            // week:weekday text.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //設定每月第O周第O天
        private void intUpDown_WeekDay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //每月第O個營業日
        private void intUpDown_Month_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Month and trade day form the month:trade-day text of type 3.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //每月第O個營業日
        private void intUpDown_TradeDay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //每月第O日
        private void intUpDown_Day_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Type 4 sends the day number alone as SettlementDate.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //每月第O日 進場前N日
        private void intUpDown_DayBefore_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // DayBefore is compared and sent for every settlement type.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        //交易時間
        private void timePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The time is sent as HHmmss with the next save that SetExtendOrder sends.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }
        #endregion


        /// <summary>
        /// For each cached report whose account is not yet in the account combo box, adds an item
        /// named from TradeAccount.hash_trade_account.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (dict_reportData)
                {
                    foreach (string ReportID in dict_reportData.Keys)
                    {
                        // BrokerID and Account are declared inside the loop, so each queued
                        // delegate captures its own pair.
                        JObject report = dict_reportData[ReportID];
                        string BrokerID = "";
                        string Account = "";
                        if (report["BrokerID"] != null)
                            BrokerID = report["BrokerID"].ToString();
                        if (report["Account"] != null)
                            Account = report["Account"].ToString();
                        // Deferred with BeginInvoke, so the combo box is changed only after the
                        // lock is released and this handler has returned.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            //下單帳號
                            int compIndex = -1;
                            foreach (var item in comboBox_account.Items)
                            {
                                ComboBoxItem comboItem = item as ComboBoxItem;
                                if (comboItem != null && comboItem.Tag.ToString() == BrokerID + "-" + Account)
                                {
                                    compIndex = comboBox_account.Items.IndexOf(item);
                                    break;
                                }
                            }
                            if (compIndex < 0)
                            {
                                ComboBoxItem comboItem = new ComboBoxItem();
                                string brokerName = "";
                                // Account table keys use the form BrokerID,Account with a comma,
                                // while combo Tags use a dash. A report whose key is absent adds
                                // no item.
                                foreach (string brokerKey in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                                {
                                    if (brokerKey == BrokerID + "," + Account)
                                    {
                                        foreach (var info in (TradeAccount.hash_trade_account[brokerKey] as List<string>).ToList())
                                        {
                                            // Only the first entry of the account's list is used,
                                            // and its second comma-separated field is shown as the
                                            // broker name. The item is inserted before the last
                                            // one, as in comboBox_account_SelectionChanged.
                                            brokerName = info.Split(',')[1];
                                            comboItem.Content = Account + " (" + brokerName + ")";
                                            comboItem.Tag = BrokerID + "-" + Account;
                                            compIndex = comboBox_account.Items.Count - 1;
                                            comboBox_account.Items.Insert(compIndex, comboItem);
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps the remove button enabled only while a month is selected.
        /// </summary>
        private void listBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox_month.SelectedItem == null)
            {
                btn_removeDate.IsEnabled = false ;
                return;
            }
            btn_removeDate.IsEnabled = true;
        }

        /// <summary>
        /// Every edit comes through here. It returns without queuing when the account or symbol is
        /// empty, stores the latest entry per report ID and ensures a single pending timer.
        /// </summary>
        private void AddSetExtendOrderQueue(int nAction, string broker_acc, string symbol, string product_name, string report_id)
        {
            if (string.IsNullOrEmpty(broker_acc)) return;
            if (string.IsNullOrEmpty(symbol)) return;

            QueueData queueData = new QueueData();
            queueData._nAction = nAction;
            queueData._broker_acc = broker_acc;
            queueData._symbol = symbol;
            queueData._product_name = product_name;
            queueData._report_id = report_id;
            // Stores the settings object that is bound at the moment the edit is queued.
            queueData._transferData = transferData;
            // Overwrites any pending entry for the same ID, so the last call wins.
            dict_queueData[report_id] = queueData;
            if (!saveQueue.Contains(report_id))
            {
                saveQueue.Enqueue(report_id);
                if (saveTimer == null)
                {
                    // One-shot: due after 1000 ms with an infinite period, so SetExtendOrder runs
                    // once for the batch. The handlers and SetExtendOrder both run on the UI
                    // thread, so they never touch the queue or the timer at the same time.
                    saveTimer = new Timer(SetExtendOrder, null, 1000, Timeout.Infinite);
                }
            }
        }


    }
}
