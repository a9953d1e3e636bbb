/*
 * Keeps a panel of quote provider accounts in step with two background quote APIs and shares their
 * state through static fields. QuoteAccountAPIConnect and QuoteAdvAPIConnect each start a thread
 * that creates its API once, stores it on MainContent, attaches the callbacks and connects. A
 * quote status callback reads the matching item from the API list and caches it, then on the UI
 * dispatcher reuses or builds the list item, header and group objects kept in the static
 * dictionaries and arranges the category rows in stackPanel1. A Greeks list update builds a Greeks
 * category at the top of the panel in the same way and publishes the raw list.
 * UpdateConnectQuoteStatus copies the cached quote statuses onto the connection rows' QuoteChecked
 * and QuoteEnable flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using I4Framework;
using System.Windows.Threading;
using Newtonsoft.Json;
using APPManager;
using static I4Framework.Define;
using APPManager.SystemManager;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace APPManager.SystemManager
{
    public partial class QuoteAccountEX : UserControl
    {
        /// <summary>
        /// Set by the constructor to the most recently built instance, so static code elsewhere can
        /// reach the live control.
        /// </summary>
        public static QuoteAccountEX self = null;
        /// <summary>
        /// One header per quote group, keyed by group name; the Greeks header uses the key
        /// "Greeks". Cleared by the ClearQuoteList message.
        /// </summary>
        public static Dictionary<string, QuoteListHeader> dict_quoteHeader = new Dictionary<string, QuoteListHeader>();
        /// <summary>
        /// Keyed by group, an underscore and broker group name, for example "Greeks_G1"; cleared
        /// together with the headers.
        /// </summary>
        public static Dictionary<string, QuoteListGroupItemEX> dict_quoteGroupItem = new Dictionary<string, QuoteListGroupItemEX>();
        /// <summary>
        /// A quote ID is removed from this list as soon as any status callback arrives for it.
        /// </summary>
        public static List<string> list_waiting_connect_quoteid = new List<string>();
        /// <summary>
        /// The last raw Greeks list string received, entries separated by ';'.
        /// </summary>
        public static string GreeksList = "";
        /// <summary>
        /// Holds the ID of the first entry in the most recent Greeks list.
        /// </summary>
        public static string default_greeksID = "";
        /// <summary>
        /// Maps greeksID to brokerGroupName; emptied and refilled on each Greeks list update.
        /// </summary>
        public static Dictionary<string, string> dict_greeks_id = new Dictionary<string, string>();
        /// <summary>
        /// List items keyed by QuoteID; every Greeks entry shares the single key "Greeks_ICE".
        /// ClearQuoteList does not empty it, so items survive a clear and are reused afterwards.
        /// </summary>
        public static Dictionary<string, QuoteListItemEX> dict_quoteID_quoteListItem = new Dictionary<string, QuoteListItemEX>();

        /// <summary>
        /// Latest QuoteItem per QuoteID as read in the status callback; UpdateConnectQuoteStatus
        /// reads it to set connection flags.
        /// </summary>
        private static Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dict_quoteItem = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();

        /// <summary>
        /// 分群組顯示報價商, [key="報價商群組", key="報價商ID", value=QuoteItem]
        /// </summary>
        public static Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>> dict_quote_group_id = new Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>>();

        public QuoteAccountEX()
        {
            InitializeComponent();

            self = this;

            // In these layout modes the group box frame is hidden and the scroll viewer takes its
            // space with no margin.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            // Subscribes this control so OnFrameworkMessageEx receives the "ClearQuoteList" group.
            Func.RegisterMessage(this, "ClearQuoteList", false);
        }

        /// <summary>
        /// Receives framework messages and acts only on the "ClearQuoteList" group; a null Group
        /// throws in ToString and ends in the catch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ClearQuoteList")
                {
                    // Only headers, group items and panel children go; dict_quoteID_quoteListItem,
                    // dict_quoteItem and dict_quote_group_id keep their entries, so later
                    // callbacks rebuild headers around the existing list items.
                    dict_quoteHeader.Clear();
                    dict_quoteGroupItem.Clear();
                    stackPanel1.Children.Clear();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Connects on a new thread so the caller is not blocked while Connect runs.
        /// </summary>
        public void QuoteAccountAPIConnect()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAccountAPIConnect]");
            Thread thrd = new Thread(new ThreadStart(quoteAPIConnect));
            thrd.Start();
        }

        public void QuoteAdvAPIConnect()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAdvAPIConnect]");
            Thread thrd = new Thread(new ThreadStart(quoteAdvAPIConnect));
            thrd.Start();
        }

        /// <summary>
        /// Thread body for the quote account API; once MainContent.QuoteAccountAPI is set, any
        /// later call returns at once.
        /// </summary>
        private void quoteAPIConnect()
        {
            try
            {
                if (MainContent.QuoteAccountAPI != null)
                    return;
                TCQuoteAccountAPILib.QuoteAccountAPI api = new TCQuoteAccountAPILib.QuoteAccountAPI();
                api.OnCommandMsg += quoteAcc_OnCommandMsg;
                api.OnQuoteStatus += quoteAcc_OnQuoteStatus;
                // Stored before Connect so that a status callback raised during connection already
                // finds MainContent.QuoteAccountAPI, which quoteAcc_OnQuoteStatus calls GetList
                // on.
                MainContent.QuoteAccountAPI = api;
                // The host address comes from global permanent data, "." when absent; the return
                // code is only logged.
                int ret = api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
                Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAPIConnect] Connect ret=" + ret);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as quoteAPIConnect for the advanced API, which supplies connection state
        /// and the Greeks list.
        /// </summary>
        private void quoteAdvAPIConnect()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                    return;
                TCQuoteAdvAPILib.QuoteAdvAPI api = new TCQuoteAdvAPILib.QuoteAdvAPI();
                api.OnCommandMsg += quoteAdv_OnCommandMsg;
                api.OnGreeksListUpadte += quoteAdv_OnGreeksListUpadte;
                MainContent.QuoteAdvAPI = api;
                int ret = api.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
                Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAdvAPIConnect] Connect ret=" + ret);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing until quoteAdvAPIConnect has created the advanced API; errors from the
        /// engine call are logged.
        /// </summary>
        public void StartGreeksEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAdvAPI.StartGreekEngine");
                    MainContent.QuoteAdvAPI.StartGreekEngine();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        public void StopGreeksEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAdvAPI.StopGreekEngine");
                    MainContent.QuoteAdvAPI.StopGreekEngine();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs the handling on the UI thread; only MsgType 2 is read, where code 0 clears and code
        /// 1 sets MainContent.quoteAdvAPI_connected, and other codes change nothing.
        /// </summary>
        private void quoteAdv_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    if (MsgType == 2)//狀態
                    {
                        switch (MsgCode)
                        {
                            case 0:
                                MainContent.quoteAdvAPI_connected = false;
                                break;

                            case 1:
                                MainContent.quoteAdvAPI_connected = true;
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Runs on the API's thread: stores the list, queues the panel rebuild, then publishes the
        /// same string on topic "App_GreeksList" when memberAPI exists. The publish is not held
        /// back until the queued UI work finishes.
        /// </summary>
        private void quoteAdv_OnGreeksListUpadte(string greeksList)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "GreeksList=" + greeksList);
                GreeksList = greeksList;
                AddGreeksQuoteItem(GreeksList);

                if (MainContent.memberAPI != null)
                {
                    object publishResult = null;
                    MainContent.memberAPI.TopicPublish("App_GreeksList", 0, GreeksList, ref publishResult);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Messages with MsgType 2 and MsgCode 11 are dropped before logging; every other message
        /// is logged.
        /// </summary>
        private void quoteAcc_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }

                Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAcc_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " Msg=" + Msg);

                // MsgType 1 raises a tray notification unless the common property
                // SystemAlertMessage is set to something other than "1"; the tray call is
                // marshalled to the UI thread.
                if (MsgType == 1 && Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918", "Quote Error").ToString(), Msg);
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }));
                }

            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// dict_greeks_id is emptied at once on the calling thread, but refilled only when the
        /// queued dispatcher work runs.
        /// </summary>
        private void AddGreeksQuoteItem(string GreeksList)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[AddGreeksQuoteItem] GreeksList=" + GreeksList);
            dict_greeks_id.Clear();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    // Each entry has the form greeksID,brokerGroupName; "A,G1;B,G2" makes
                    // default_greeksID "A" and dict_greeks_id {A:G1, B:G2}. Split always returns
                    // at least one element, so an empty list or a trailing ';' gives an entry with
                    // no comma; datas[1] then throws and the catch logs it, skipping the remaining
                    // entries.
                    string[] greeksSet = GreeksList.Split(new char[] { ';' });
                    if (greeksSet.Length > 0)
                    {
                        // A later update reuses the Greeks category row already in the panel.
                        QuoteListCategoryItemEX catItem = stackPanel1.Children.OfType<QuoteListCategoryItemEX>().FirstOrDefault(c => c.cate == "Greeks");
                        if (catItem == null)
                        {
                            catItem = new QuoteListCategoryItemEX();
                            catItem.cate = "Greeks";
                            catItem.text.Text = Func.GetResource("SM.k148", "Greeks Quote Service").ToString();
                            // Inserted at index 0 so the Greeks category is the first child of the
                            // panel.
                            stackPanel1.Children.Insert(0, catItem);
                        }

                        for (int i = 0; i < greeksSet.Length; i++)
                        {
                            string[] datas = greeksSet[i].Split(new char[] { ',' });
                            string greeksID = datas[0];
                            string brokerGroupName = datas[1];
                            if (i == 0)
                            {
                                default_greeksID = greeksID;
                            }
                            dict_greeks_id[greeksID] = brokerGroupName;

                            QuoteListItemEX quoteItemEX = null;
                            // Every entry writes to the same "Greeks_ICE" item, so after the loop
                            // it carries the greeksID and brokerGroupName of the last entry.
                            if (dict_quoteID_quoteListItem.ContainsKey("Greeks_ICE"))
                            {
                                quoteItemEX = dict_quoteID_quoteListItem["Greeks_ICE"];
                            }
                            if (quoteItemEX == null)
                            {
                                quoteItemEX = new QuoteListItemEX();
                                quoteItemEX.quoteid = "Greeks_ICE";
                                dict_quoteID_quoteListItem["Greeks_ICE"] = quoteItemEX;
                            }
                            quoteItemEX.greeksID = greeksID;
                            quoteItemEX.quotename = "Greeks_ICE";
                            quoteItemEX.group = "Greeks";
                            quoteItemEX.brokerGroupName = brokerGroupName;

                            #region QuoteListHeader
                            // The Greeks header is built once and then reused; it is inserted right
                            // after the category only while it is not in the panel.
                            QuoteListHeader qlHeader = dict_quoteHeader.ContainsKey("Greeks") ? dict_quoteHeader["Greeks"] : new QuoteListHeader("Greeks");
                            dict_quoteHeader["Greeks"] = qlHeader;
                            if (!stackPanel1.Children.Contains(qlHeader))
                            {
                                // The header goes directly after the Greeks category row; the loop
                                // only confirms a Greeks category is in the panel before inserting
                                // next to catItem.
                                foreach (object item in stackPanel1.Children)
                                {
                                    if (item is QuoteListCategoryItemEX)
                                    {
                                        QuoteListCategoryItemEX newCat = (QuoteListCategoryItemEX)(item as QuoteListCategoryItemEX);
                                        if (newCat.cate == "Greeks")
                                        {
                                            stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(catItem) + 1, qlHeader);
                                            break;
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region QuoteListGroupItem
                            QuoteListGroupItemEX groupItemEX = null;
                            // A group item is created and added to the header only the first time
                            // a broker group name appears; later updates with the same name change
                            // neither the group item nor its map.
                            if (!dict_quoteGroupItem.ContainsKey("Greeks_" + brokerGroupName))
                            {
                                groupItemEX = new QuoteListGroupItemEX("Greeks", brokerGroupName);
                                dict_quoteGroupItem["Greeks_" + brokerGroupName] = groupItemEX;

                                if (!groupItemEX.dict_brokerGruopName_quoteListItem.ContainsKey(quoteItemEX.brokerGroupName))
                                {
                                    groupItemEX.dict_brokerGruopName_quoteListItem[quoteItemEX.brokerGroupName] = quoteItemEX;
                                }

                                qlHeader.AddItem(groupItemEX);
                            }
                            #endregion
                        }
                    }
                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Runs on the API's callback thread and rebuilds only the entry for QuoteID. The Status
        /// argument is only logged; the shown status comes from the item read back from the API.
        /// </summary>
        private void quoteAcc_OnQuoteStatus(string QuoteID, int Status)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status);

            try
            {
                if (list_waiting_connect_quoteid.Contains(QuoteID))
                {
                    list_waiting_connect_quoteid.Remove(QuoteID);
                }

                List<TCQuoteAccountAPILib.QuoteItem> quotelist = new List<TCQuoteAccountAPILib.QuoteItem>();
                // GetList(-1, null) returns the number of entries; GetList(n, item) fills item and
                // returns a positive value on success, so a failed read skips that index.
                int quoteCount = MainContent.QuoteAccountAPI.GetList(-1, null);
                Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] quoteCount=" + quoteCount);
                for (int n = 0; n < quoteCount; n++)
                {
                    // A fresh item for each index, so the objects cached in the dictionaries are
                    // not overwritten by later reads.
                    TCQuoteAccountAPILib.QuoteItem item = Common.Get_TCQuoteAccountAPILib_QuoteItem();
                    if (MainContent.QuoteAccountAPI.GetList(n, item) > 0)
                    {
                        if (item.QuoteID == QuoteID)
                        {
                            quotelist.Add(item);

                            dict_quoteItem[item.QuoteID] = item;
                            Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] QuoteItem LoginID=" + item.LoginID + " QuoteGroup=" + item.QuoteGroup + " QuoteID=" + item.QuoteID + " QuoteName=" + item.QuoteName + " BrokerGroupName=" + item.BrokerGroupName + " Status=" + item.Status);

                            //分群組顯示報價商
                            if (!dict_quote_group_id.ContainsKey(item.QuoteGroup))
                            {
                                Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dict_brokerid = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();
                                dict_quote_group_id[item.QuoteGroup] = dict_brokerid;
                            }
                            // Uses the untrimmed QuoteGroup as key, while the list item below
                            // stores the trimmed group.
                            dict_quote_group_id[item.QuoteGroup][item.QuoteID] = item;

                            // Only the first entry whose QuoteID matches is used.
                            break;
                        }
                    }
                }

                // Panel work is queued at Background priority, so it runs after pending
                // normal-priority UI work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                {
                    try
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem item in quotelist)
                        {
                            QuoteListItemEX quoteItemEX = null;
                            if (dict_quoteID_quoteListItem.ContainsKey(item.QuoteID))
                            {
                                quoteItemEX = dict_quoteID_quoteListItem[item.QuoteID];
                            }
                            if (quoteItemEX == null)
                            {
                                quoteItemEX = new QuoteListItemEX();
                                quoteItemEX.quoteid = item.QuoteID;
                                dict_quoteID_quoteListItem[quoteItemEX.quoteid] = quoteItemEX;
                            }
                            quoteItemEX.quotename = item.QuoteName;
                            quoteItemEX.loginid = item.LoginID;
                            // Group and broker group name are trimmed here, and these trimmed
                            // values form the header and group item keys.
                            quoteItemEX.group = item.QuoteGroup.Trim();
                            quoteItemEX.brokerGroupName = item.BrokerGroupName.Trim();
                            quoteItemEX.isBackup = item.IsBackup;
                            quoteItemEX.isDefault = item.IsDefault;
                            quoteItemEX.needpassword = item.NeedPassword;
                            quoteItemEX.status = item.Status;
                            quoteItemEX.memoCode = item.MemoCode;

                            #region QuoteListHeader
                            QuoteListHeader qlHeader = null;
                            // One header per group, created on first use and reused afterwards.
                            if (!dict_quoteHeader.ContainsKey(quoteItemEX.group))
                            {
                                qlHeader = new QuoteListHeader(quoteItemEX.group);
                                dict_quoteHeader[quoteItemEX.group] = qlHeader;
                            }
                            else
                            {
                                qlHeader = dict_quoteHeader[quoteItemEX.group];
                            }
                            #endregion
                            #region QuoteListGroupItemEX
                            QuoteListGroupItemEX groupItemEX = null;
                            if (!dict_quoteGroupItem.ContainsKey(quoteItemEX.group + "_" + quoteItemEX.brokerGroupName))
                            {
                                groupItemEX = new QuoteListGroupItemEX(quoteItemEX.group, quoteItemEX.brokerGroupName);
                                dict_quoteGroupItem[quoteItemEX.group + "_" + quoteItemEX.brokerGroupName] = groupItemEX;
                            }
                            else
                            {
                                groupItemEX = dict_quoteGroupItem[quoteItemEX.group + "_" + quoteItemEX.brokerGroupName];
                            }
                            // The first list item registered under a broker group name stays in
                            // the group's map; later items with the same name are not added.
                            if (!groupItemEX.dict_brokerGruopName_quoteListItem.ContainsKey(quoteItemEX.brokerGroupName))
                            {
                                groupItemEX.dict_brokerGruopName_quoteListItem[quoteItemEX.brokerGroupName] = quoteItemEX;
                            }

                            qlHeader.AddItem(groupItemEX);
                            #endregion

                            #region QuoteListCategoryItem
                            // A group with no category row in the panel gets one appended at the
                            // end, titled with the group name.
                            bool isShowQuoteHeader = false;
                            foreach (object n in stackPanel1.Children)
                            {
                                if (n is QuoteListCategoryItemEX)
                                {
                                    QuoteListCategoryItemEX existCat = (QuoteListCategoryItemEX)n;
                                    if (existCat.cate == quoteItemEX.group)
                                    {
                                        isShowQuoteHeader = true;
                                        break;
                                    }
                                }
                            }
                            if (!isShowQuoteHeader)
                            {
                                QuoteListCategoryItemEX catItem = new QuoteListCategoryItemEX();
                                catItem.cate = quoteItemEX.group;
                                catItem.text.Text = quoteItemEX.group;
                                stackPanel1.Children.Add(catItem);
                            }

                            // The header is placed right after its category row; for a panel
                            // [Greeks cat, Greeks header, A cat, A header], a new group B adds B
                            // cat at the end and then B header after it.
                            if (!stackPanel1.Children.Contains(qlHeader))
                            {
                                foreach (object m in stackPanel1.Children)
                                {
                                    if (m is QuoteListCategoryItemEX)
                                    {
                                        QuoteListCategoryItemEX n = (QuoteListCategoryItemEX)(m as QuoteListCategoryItemEX);
                                        if (n.cate == quoteItemEX.group)
                                        {
                                            stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(n) + 1, qlHeader);
                                            break;
                                        }
                                    }
                                }
                            }
                            #endregion

                            // Refreshes the info page only when it exists and shows this item's
                            // group.
                            if (QuoteInfoPageEX.self != null && QuoteInfoPageEX.self.group == quoteItemEX.group)
                            {
                                QuoteInfoPageEX.self.UpdateAccountInfo();
                            }
                        }

                        //右側帳號清單的類別是否要顯示
                        foreach (object itemEX in stackPanel1.Children)
                        {
                            // A non-Greeks category is collapsed when it is the last child or is
                            // directly followed by another category, meaning no header sits under
                            // it. In [A cat, A header, B cat], A stays visible and B is collapsed.
                            if (itemEX is QuoteListCategoryItemEX)
                            {
                                QuoteListCategoryItemEX q = (QuoteListCategoryItemEX)(itemEX as QuoteListCategoryItemEX);
                                if (q.cate != "Greeks")
                                {
                                    if (stackPanel1.Children.IndexOf(q) == (stackPanel1.Children.Count - 1))
                                    {
                                        q.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int idx = stackPanel1.Children.IndexOf(q);
                                        if (stackPanel1.Children[idx + 1] as QuoteListCategoryItemEX != null)
                                        {
                                            q.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            q.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                    }
                }));
                // Runs on the callback thread right after the UI work is queued; dict_quoteItem
                // already holds the new item, so the flags use the fresh status.
                if(MainContent.MainWindowPostfix == "4")
                {
                    UpdateConnectQuoteStatus();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }

            Func.SystemLogger(LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status + " ......end");
        }

        /// <summary>
        /// Applies the same matching to both connection lists and decides each row by its first
        /// matching cached quote item. Only rows with Status 2 are matched; any other row, or one
        /// with no match, ends with both flags false.
        /// </summary>
        public static void UpdateConnectQuoteStatus()
        {
            try
            {
                foreach (ConnectionData conndata in ConnectionWindow.connDatas)
                {
                    bool exist = false;
                    string temp_brokerID = conndata.SelectBrokerID;

                    // SelectBrokerID is used when set, otherwise BrokerID.
                    if (String.IsNullOrEmpty(conndata.SelectBrokerID))
                    {
                        temp_brokerID = conndata.BrokerID;
                    }

                    // Only the part before the first comma is kept, so "Q1,Q2" becomes "Q1"; a
                    // comma at index 0 is left as is.
                    if (temp_brokerID.IndexOf(",") > 0)
                    {
                        temp_brokerID = temp_brokerID.Split(new char[] { ',' })[0];
                    }

                    if (conndata.Status == 2)
                    {
                        // Iterates a snapshot of the values taken by ToList.
                        foreach (TCQuoteAccountAPILib.QuoteItem item in dict_quoteItem.Values.ToList())
                        {
                            //TCore Backup TCore ID Unable to Get.
                            if (temp_brokerID == item.QuoteID || conndata.BrokerID.Contains(item.QuoteID))
                            {
                                exist = true;
                                // Inside this branch conndata.Status is 2, so item status 1 gives
                                // QuoteChecked true and QuoteEnable true.
                                if (item.Status == 1)
                                {
                                    conndata.QuoteChecked = true;
                                    if (conndata.Status == 2)
                                    {
                                        conndata.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        conndata.QuoteEnable = false;
                                    }
                                    break;
                                }
                                else if (item.Status == 0 || item.Status == 3)
                                {
                                    conndata.QuoteChecked = true;
                                    conndata.QuoteEnable = false;
                                    break;
                                }
                                else
                                {
                                    // Any other item status gives QuoteChecked false and
                                    // QuoteEnable true.
                                    conndata.QuoteChecked = false;
                                    if (conndata.Status == 2)
                                    {
                                        conndata.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        conndata.QuoteEnable = false;
                                    }
                                    break;
                                }
                            }
                        }

                        if (!exist)
                        {
                            conndata.QuoteChecked = false;
                            conndata.QuoteEnable = false;
                        }
                    }
                    else
                    {
                        conndata.QuoteEnable = false;
                        conndata.QuoteChecked = false;
                    }
                }

                // Same rules for the login list, except that item status 3 is not grouped with 0
                // and falls to the last branch, giving QuoteChecked false and QuoteEnable true.
                foreach (ConnectionData conndata in ConnectionWindow.connDatas_login)
                {
                    bool exist = false;
                    string temp_brokerID = conndata.SelectBrokerID;

                    if (String.IsNullOrEmpty(conndata.SelectBrokerID))
                    {
                        temp_brokerID = conndata.BrokerID;
                    }

                    if (temp_brokerID.IndexOf(",") > 0)
                    {
                        temp_brokerID = temp_brokerID.Split(new char[] { ',' })[0];
                    }

                    if (conndata.Status == 2)
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem item in dict_quoteItem.Values.ToList())
                        {
                            //TCore Backup TCore ID Unable to Get.
                            if (temp_brokerID == item.QuoteID || conndata.BrokerID.Contains(item.QuoteID))
                            {
                                exist = true;
                                if (item.Status == 1)
                                {
                                    conndata.QuoteChecked = true;
                                    if (conndata.Status == 2)
                                    {
                                        conndata.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        conndata.QuoteEnable = false;
                                    }
                                    break;
                                }
                                else if (item.Status == 0)
                                {
                                    conndata.QuoteChecked = true;
                                    conndata.QuoteEnable = false;
                                    break;
                                }
                                else
                                {
                                    conndata.QuoteChecked = false;
                                    if (conndata.Status == 2)
                                    {
                                        conndata.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        conndata.QuoteEnable = false;
                                    }
                                    break;
                                }
                            }
                        }

                        if (!exist)
                        {
                            conndata.QuoteChecked = false;
                            conndata.QuoteEnable = false;
                        }
                    }
                    else
                    {
                        conndata.QuoteEnable = false;
                        conndata.QuoteChecked = false;
                    }
                }
            }
            catch (Exception err)
            {
                // The method is static, so the error is logged with Application.Current as the
                // source.
                Func.SystemLogger(LogStatus.ERROR, Application.Current, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

    }
}
