using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using I4Framework;
using QuasaVan;
using System.Windows;
using System.Windows.Input;
using ReadINI;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using Newtonsoft.Json;
using APPManager;
using System.Linq;

namespace APPManager
{
    /// <summary>
    /// InvestGroupModifyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InvestGroupModifyWindow : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares one quote API. It stays null until
        /// ObtainQuoteCoreFromMainContent assigns it. load_product and the findproductsymbol
        /// methods call it directly, so they depend on that assignment having happened first.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Also static. Once any instance has seen a classification update, later instances build
        /// the product tree on load without waiting for another event.
        /// </summary>
        private static bool symbolClassisifationsReady = false;//報價中心品種類型是否加载

        /// <summary>
        /// Name of the ini section being edited. An empty value means a new group: Reload then
        /// starts with nothing ticked, and Btn_ok_Click rejects any name already present in
        /// sectionlist. Cancel, the close button, Escape, the Closing handler and the end of a save
        /// all reset it to empty.
        /// </summary>
        public string group_name = "";
        /// <summary>
        /// Read by load_product. "modify" ticks nodes found in productlist, "add" ticks every node,
        /// and any other value leaves the product tree unbuilt.
        /// </summary>
        public string addormodify = "";
        /// <summary>
        /// Saved product selections for the group. Each entry is three comma-separated levels with
        /// empty trailing levels kept, such as "A,," for a whole top-level entry, "A,B," for a
        /// second-level one or "A,B,C" for a leaf.
        /// </summary>
        List<string> productlist = new List<string>();
        /// <summary>
        /// Saved account ids, in the broker-group, dash, account form that load_trade_account
        /// composes, so the two can be compared directly.
        /// </summary>
        List<string> accountlist = new List<string>();
        /// <summary>
        /// Ini section names read by Reload. Btn_ok_Click uses them to refuse a name that another
        /// group already holds.
        /// </summary>
        List<string> sectionlist = new List<string>();
        /// <summary>
        /// Model behind the product tab. Its Trees hold the top-level classification nodes, each
        /// with up to two levels of children.
        /// </summary>
        TreeViewerModel tvm1 = new TreeViewerModel();
        /// <summary>
        /// Model behind the account tab. It is a flat list of account nodes that never get
        /// children.
        /// </summary>
        TreeViewerModel tvm2 = new TreeViewerModel();
        /// <summary>
        /// First argument of every GetSymbolClassifications call in this class. The remaining four
        /// arguments choose the path beneath it, one level per argument.
        /// </summary>
        string param1 = "Portfolio";


        public InvestGroupModifyWindow()
        {
            InitializeComponent();
            //Window Icon in Taskbar
            if (Prop.MainWindow.IsLoaded)
                this.Icon = Prop.MainWindow.Icon;

            //預設Window樣式
            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow", null) as Style;

            tab_product.DataContext = tvm1;
            tab_account.DataContext = tvm2;

            // Called by hand to hook the close button and the title-bar drag. Each template part
            // is looked up by name and skipped when it is absent.
            this.OnApplyTemplate();

            // UI components event register
            this.Loaded += new System.Windows.RoutedEventHandler(InvestGroupModifyWindow_Loaded);
            // Closing is cancelled and the window hidden instead, so the same instance can be
            // shown again later. The two state fields are cleared so the next opening starts
            // fresh.
            this.Closing += InvestGroupModifyWindow_Closing;
            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;

            // FindResource throws when the key cannot be found, and nothing here catches it, so
            // the resource must exist for construction to succeed.
            var _style1 = treeView2.FindResource("tvistyletrue") as Style;
            treeView2.ItemContainerStyle = _style1;
            
        }

        private void InvestGroupModifyWindow_Closing(object sender, CancelEventArgs e)
        {
            this.group_name = "";
            this.addormodify = "";
            this.Hide();
            e.Cancel = true;
        }

        private void InvestGroupModifyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The quote API is fetched on a separate thread because ObtainQuoteCoreFromMainContent
            // blocks in a sleep loop until the launcher has one. Reload runs immediately, and its
            // product tree is built only if classifications were already marked ready; otherwise
            // the update handler builds it later.
            if (QuoteAPI == null)
            {
                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(ObtainQuoteCoreFromMainContent);
                System.Threading.Thread t1 = new System.Threading.Thread(ts);
                t1.Start();
            }
            Reload();
        }

        /// <summary>
        /// Rebuilds both trees for the current group_name, so callers set group_name and
        /// addormodify before showing the window. Both selection lists are cleared first, so ticks
        /// from a previous group never carry over.
        /// </summary>
        public void Reload()
        {
            try
            {
                var iniPath = Prop.AppRootPath + @"InvestGroupSetting.ini";
                string[] sections = Common.ReadSections(iniPath);
                if (sections != null)
                {
                    for (int i = 0; i < sections.Length; i++)
                    {
                        sectionlist.Add(sections[i]);
                    }
                }
                // A new group has no saved selections. The account tree loads unticked, and the
                // product tree's ticks come from the add branch of load_product.
                if (group_name == "")
                {
                    accountlist.Clear();
                    productlist.Clear();
                    load_trade_account();
                    load_product();
                    
                }
                else
                {
                    accountlist.Clear();
                    productlist.Clear();
                    textbox_key.Text = group_name;
                    // If the ini file does not exist, both lists stay empty and the trees load
                    // with nothing ticked from the saved data.
                    if (System.IO.File.Exists(iniPath))
                    {
                        textbox_description.Text = Common.ReadValue(group_name, "Description", iniPath);
                        string[] temp = Common.ReadValue(group_name, "Account", iniPath).Split(';');
                        // Saved values end with a semicolon, so the loop stops one short of the
                        // split length to drop the empty trailing piece. For example, "A;B;"
                        // splits into "A", "B" and "" and yields two entries. Empty pieces in the
                        // middle are skipped by the check below.
                        for (int i = 0; i < temp.Length - 1; i++)
                        {
                            if (temp[i] != "")
                            {
                                accountlist.Add(temp[i]);
                            }
                        }
                        string[] temp2 = Common.ReadValue(group_name, "Product", iniPath).Split(';');
                        // Same trailing-semicolon rule as the account loop. "A,,;A,B,C;" yields
                        // "A,," and "A,B,C".
                        for (int i = 0; i < temp2.Length - 1; i++)
                        {
                            if (temp2[i] != "")
                            {
                                productlist.Add(temp2[i]);
                            }
                        }
                    }
                    load_trade_account();
                    load_product();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds one node per distinct broker-group and account pair across all entries of
        /// hash_trade_account. Each stored value is a comma list whose first five fields are read
        /// as account, alias and three ids; the fifth field is used to look up the broker group.
        /// </summary>
        private void load_trade_account()
        {
            try
            {
                this.tvm2.Trees.Clear();
                List<string> exist = new List<string>();

                // Keys and values are copied with ToList before iterating, so the loops walk
                // snapshots rather than the live collections.
                foreach (var key in APPManager.SystemManager.TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                {
                    foreach (var value in ((List<string>)APPManager.SystemManager.TradeAccount.hash_trade_account[key]).ToList())
                    {
                        // A value with fewer than five comma fields throws here. The catch below
                        // then ends the whole load, keeping only the nodes added before it.
                        var vS = value.Split(',');
                        var account = vS[0];
                        var alias = vS[1];
                        var fcm_id = vS[2];
                        var ib_id = vS[3];
                        var broker_id = vS[4];
                        var broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(broker_id) + "-" + account;
                        // The same account listed under several keys appears only once, because
                        // the exist list deduplicates on the composed id.
                        if (!exist.Contains(broker_group))
                        {
                            exist.Add(broker_group);
                            Treenotes a = new Treenotes();
                            a.Id = broker_group;
                            a.Name = account + " (" + alias + ")";
                            // Matched against accountlist, so this only ticks accounts when Reload
                            // filled the list from a saved group.
                            if (accountlist.Contains(broker_group))
                            {
                                a.IsChecked = true;
                            }
                            this.tvm2.Trees.Add(a);
                        }
                    }
                    this.tab_account.Content = treeView;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds a product tree of up to three levels from nested classification queries. Nothing
        /// happens until the shared ready flag is set. The work is queued on the dispatcher at
        /// ContextIdle, so it runs on the UI thread even when called from the background thread
        /// through QuoteAPI_OnSymbolClassificationsUpdate. Trees is cleared inside the queued work,
        /// so repeated calls replace the tree rather than append to it.
        /// </summary>
        private void load_product()
        {
            try
            {
                if (symbolClassisifationsReady)
                {
                    if (addormodify == "modify")
                    {
                        string symbot_result1 = "";
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                        {
                            try
                            {
                                this.tvm1.Trees.Clear();
                                // Each result is a '|'-separated list of "id,name" items. For
                                // example, "A,Alpha|B,Beta" gives two top-level nodes with ids A
                                // and B. An item without a comma throws on index 1 and is logged
                                // by the inner catch.
                                symbot_result1 = QuoteAPI.GetSymbolClassifications(param1, "", "", "", "");
                                if (symbot_result1 != "" || symbot_result1.Contains("TC."))
                                {
                                    
                                    var vS1 = symbot_result1.Split('|');
                                    for (int i = 0; i < vS1.Length; i++)
                                    {
                                        Treenotes a1 = new Treenotes();
                                        a1.Name = vS1[i].Split(',')[1];//Product name
                                        a1.Id = vS1[i].Split(',')[0];//Product
                                        this.tvm1.Trees.Add(a1);
                                        var istrue_1 = true;

                                        string symbot_result2 = QuoteAPI.GetSymbolClassifications(param1, vS1[i].Split(',')[0], "", "", "");
                                        // A node is treated as having no children when its query
                                        // returns empty or contains "TC.". In that case its
                                        // selection is matched against productlist at this level.
                                        if (symbot_result2 == "" || symbot_result2.Contains("TC.")) 
                                        {
                                            // A childless top-level node is ticked when
                                            // productlist holds its id followed by two empty
                                            // levels, for example "A,,".
                                            if (productlist.Contains(vS1[i].Split(',')[0] + ",,"))
                                            {
                                                a1.IsChecked = true;
                                            }
                                        }
                                        else
                                        {
                                            var vS2 = symbot_result2.Split('|');
                                            for(int j = 0; j < vS2.Length; j++)
                                            {
                                                Treenotes a2 = new Treenotes();
                                                a2.Name = vS2[j].Split(',')[1];//Product name
                                                a2.Id = vS2[j].Split(',')[0];//Product
                                                a2.Parent = a1;
                                                a1.Children.Add(a2);
                                                var istrue_2 = true;

                                                var symbot_result3 = QuoteAPI.GetSymbolClassifications(param1, vS1[i].Split(',')[0], vS2[j].Split(',')[0], "", "");
                                                if (symbot_result3 == "" || symbot_result3.Contains("TC.")) 
                                                {
                                                    // A childless second-level node matches its two ids
                                                    // followed by one empty level, for example "A,B,".
                                                    if (productlist.Contains(vS1[i].Split(',')[0] + "," + vS2[j].Split(',')[0] + ","))
                                                    {
                                                        a2.IsChecked = true;
                                                    }
                                                }
                                                else
                                                {
                                                    var vS3 = symbot_result3.Split('|');
                                                    for(int k = 0; k < vS3.Length; k++)
                                                    {
                                                        Treenotes a3 = new Treenotes();
                                                        a3.Name = vS3[k].Split(',')[1];//Product name
                                                        a3.Id = vS3[k].Split(',')[0];//Product
                                                        a3.Parent = a2;
                                                        
                                                        // Ticking a saved third-level node also expands both
                                                        // of its ancestors, so the saved choice is visible
                                                        // when the tab opens.
                                                        if (productlist.Contains(vS1[i].Split(',')[0] + "," + vS2[j].Split(',')[0] + "," + vS3[k].Split(',')[0]))
                                                        {
                                                            a3.IsChecked = true;
                                                            a1.IsExpanded = true;
                                                            a2.IsExpanded = true;
                                                        }
                                                        istrue_2 = istrue_2 && a3.IsChecked;
                                                        a2.Children.Add(a3);
                                                    }
                                                    a2.IsChecked = istrue_2;
                                                }
                                                a1.IsExpanded = a2.IsChecked;
                                                istrue_1 = istrue_1 && a2.IsChecked;
                                            }
                                            a1.IsChecked = istrue_1;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }

                        });
                    }
                    else if (addormodify == "add")
                    {
                        string symbot_result1 = "";
                        // Add mode builds the same tree shape, but ticks every node so a new group
                        // starts with every product selected.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                        {
                            try
                            {
                                this.tvm1.Trees.Clear();
                                symbot_result1 = QuoteAPI.GetSymbolClassifications(param1, "", "", "", "");
                                if (symbot_result1 != "" || symbot_result1.Contains("TC."))
                                {
                                    var vS1 = symbot_result1.Split('|');
                                    for (int i = 0; i < vS1.Length; i++)
                                    {
                                        Treenotes a1 = new Treenotes();
                                        a1.Name = vS1[i].Split(',')[1];//Product name
                                        a1.Id = vS1[i].Split(',')[0];//Product
                                        this.tvm1.Trees.Add(a1);
                                        var istrue_1 = true;

                                        string symbot_result2 = QuoteAPI.GetSymbolClassifications(param1, vS1[i].Split(',')[0], "", "", "");
                                        if (symbot_result2 == "" || symbot_result2.Contains("TC.")) 
                                        {
                                            a1.IsChecked = true;
                                        }
                                        else
                                        {
                                            var vS2 = symbot_result2.Split('|');
                                            for(int j = 0; j < vS2.Length; j++)
                                            {
                                                Treenotes a2 = new Treenotes();
                                                a2.Name = vS2[j].Split(',')[1];//Product name
                                                a2.Id = vS2[j].Split(',')[0];//Product
                                                a2.Parent = a1;
                                                a1.Children.Add(a2);
                                                var istrue_2 = true;

                                                var symbot_result3 = QuoteAPI.GetSymbolClassifications(param1, vS1[i].Split(',')[0], vS2[j].Split(',')[0], "", "");
                                                if (symbot_result3 == "" || symbot_result3.Contains("TC.")) 
                                                {
                                                    a2.IsChecked = true;
                                                }
                                                else
                                                {
                                                    var vS3 = symbot_result3.Split('|');
                                                    for(int k = 0; k < vS3.Length; k++)
                                                    {
                                                        Treenotes a3 = new Treenotes();
                                                        a3.Name = vS3[k].Split(',')[1];//Product name
                                                        a3.Id = vS3[k].Split(',')[0];//Product
                                                        a3.Parent = a2;
                                                        a3.IsChecked = true;
                                                        a1.IsExpanded = true;
                                                        a2.IsExpanded = true;

                                                        istrue_2 = istrue_2 && a3.IsChecked;
                                                        a2.Children.Add(a3);
                                                    }
                                                    a2.IsChecked = istrue_2;
                                                }
                                                a1.IsExpanded = a2.IsChecked;
                                                istrue_1 = istrue_1 && a2.IsChecked;
                                            }
                                            a1.IsChecked = istrue_1;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message+Environment.NewLine+ex.StackTrace});
                            }
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Takes the launcher's quote API (MainContent.QuoteAPI, made at log-in) once it exists and hears
        /// its classification updates; classifications already loaded count as an update.
        /// </summary>
        private void ObtainQuoteCoreFromMainContent()
        {
            try
            {
                // Polls every 200 ms on the background thread, with no time limit.
                while (MainContent.QuoteAPI == null)
                {
                    Thread.Sleep(200);
                }
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = MainContent.QuoteAPI;
                // Handlers are attached before QuoteAPI is published and before the check below.
                // An update raised in between still reaches this window, and the check covers
                // classifications that arrived before subscription.
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                // Because QuoteAPI is static, a later instance's Loaded handler finds it set and
                // skips starting this thread. The handlers stay attached only to the instance that
                // ran it.
                QuoteAPI = api;
                if (api.GetSymbolClassifications(param1, "", "", "", "") != "")
                {
                    QuoteAPI_OnSymbolClassificationsUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets the shared flag before calling load_product, because load_product does nothing
        /// while the flag is false. When called from ObtainQuoteCoreFromMainContent it runs on that
        /// background thread, which load_product handles by queuing its work on the dispatcher.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate]" });

                symbolClassisifationsReady = true;

                load_product();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Hides without writing anything. Clearing the two fields means the next Reload starts as
        /// a new, empty group unless the caller sets them again.
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.group_name = "";
            this.addormodify = "";
            Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { "Btn_cancel_Click" });
            this.Hide();
        }

        /// <summary>
        /// Validates the name, serialises both trees into four values under the section named by
        /// the key, publishes a change topic, then hides. A validation failure returns early and
        /// leaves the window open with its state intact. An exception while saving is logged, and
        /// the window still hides.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { "Btn_ok_Click" });
                productlist.Clear();
                accountlist.Clear();
                var iniPath = Prop.AppRootPath + @"InvestGroupSetting.ini";
                string key = textbox_key.Text;
                // An empty or whitespace-only name is refused with dialog 58.
                if (string.IsNullOrWhiteSpace(key) ||string.IsNullOrEmpty(key))
                {
                    DialogWindow window = new DialogWindow(58,true,"","", true);
                    try
                    {
                        window.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowInTaskbar = true;
                        // If setting the owner throws, the dialog is shown centred, topmost and in
                        // the taskbar with a composed title instead.
                        window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                        window.Topmost = true;
                    }
                    window.ShowDialog();
                    return;
                }
                else if (this.sectionlist.Contains(key) && this.group_name != key || (key == "ALL" || key == "全部" || key == "全部"))
                {
                    Window _window = new DialogWindow(59, true, "", "", true);
                    try
                    {
                        _window.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                            _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        _window.ShowInTaskbar = true;
                        _window.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                        _window.Topmost = true;
                    }
                    _window.ShowDialog();
                    return;
                }


                
                //存入account
                var account_ini = "";
                // The account string is the id of each ticked account followed by a semicolon, for
                // example "G-1;G-2;". This is the form Reload splits back into accountlist.
                for (int i = 0; i < this.tvm2.Trees.Count; i++)
                {
                    Treenotes item = this.tvm2.Trees[i];
                    if (item.IsChecked)
                    {
                        account_ini +=  item.Id + ";";
                    }
                }

                //存入product
                var product_ini = "";
                var productsymbol_ini = "";
                // Products are written at the deepest level present. A ticked third-level node
                // gives "A,B,C;", a ticked childless second-level node gives "A,B,;", and a ticked
                // childless top-level node gives "A,,;". A ticked parent with children adds
                // nothing itself, because its ticked descendants are listed.
                for (int i = 0; i < this.tvm1.Trees.Count; i++)
                {
                    Treenotes item1 = this.tvm1.Trees[i];
                    for (int j = 0; j < item1.Children.Count; j++)
                    {
                        Treenotes item2 = item1.Children[j];
                        for(int k = 0; k < item2.Children.Count; k++)
                        {
                            Treenotes item3 = item2.Children[k];
                            if (item3.IsChecked)
                            {
                                product_ini += item1.Id + "," + item2.Id + "," + item3.Id + ";";
                                // Each product entry gets a matching symbol entry at the same
                                // position in productsymbol_ini. With param1 in the first slot,
                                // three ids reach findproductsymbol4, two reach findproductsymbol3
                                // and one reaches findproductsymbol2.
                                productsymbol_ini += writeproductsymbol(param1, item1.Id, item2.Id, item3.Id) + ";";
                            }
                        }
                        if (item2.Children.Count == 0 && item2.IsChecked)
                        {
                            product_ini += item1.Id + "," + item2.Id + ",;";
                            productsymbol_ini += writeproductsymbol(param1, item1.Id, item2.Id) + ";";
                        }
                        
                    }
                    if (item1.Children.Count == 0 && item1.IsChecked)
                    {
                        product_ini += item1.Id + ",,;";
                        productsymbol_ini += writeproductsymbol(param1, item1.Id) + ";";
                    }
                }

                // Runs only when the name differs from the one the window was opened with. The old
                // section gets a null key and value before the new section is written, and only
                // after both trees were walked.
                if(this.group_name != key)
                {
                    // This also runs for a new group, since group_name is empty and differs from
                    // any accepted key.
                    Common.WriteString(this.group_name, null, null, iniPath);
                }

                //將資料寫入ini
                Common.WriteString(key, "Description", textbox_description.Text, iniPath);
                // These four writes all use the validated key, so a rename moves the whole group
                // to the new section.
                Common.WriteString(key, "Account", account_ini, iniPath);
                Common.WriteString(key, "Product", product_ini, iniPath);
                Common.WriteString(key, "ProductSymbol", productsymbol_ini, iniPath);

                object replyObject = null;
                // Published only after all four writes, so listeners read the finished section.
                // The reply object is not examined.
                MainContent.memberAPI.TopicPublish("InvestGroupSettingChange", 0, null, ref replyObject);
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, new string[] { "InvestGroupSettingChange" });

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace});
            }
            // Reached after a successful save and after a logged exception, but not after either
            // validation return.
            this.group_name = "";
            this.addormodify = "";
            this.Hide();
        }

        /// <summary>
        /// Chooses the findproductsymbol method by how many leading arguments are non-empty,
        /// counting p1. For example, ("P","A") reaches findproductsymbol2 and ("P","A","B","C")
        /// reaches findproductsymbol4. An empty p1 returns an empty string.
        /// </summary>
        private string writeproductsymbol(string p1 = "", string p2 = "", string p3 = "", string p4 = "", string p5 = "")
        {
            string productsymbol = "";
            if (p1 != "")
            {
                if (p2 == "")
                {
                    productsymbol = findproductsymbol1(p1, p2, p3, p4, p5);
                }
                else if (p3 == "")
                {
                    productsymbol = findproductsymbol2(p1, p2, p3, p4, p5);
                }
                else if (p4 == "")
                {
                    productsymbol = findproductsymbol3(p1, p2, p3, p4, p5);
                }
                else if (p5 == "")
                {
                    productsymbol = findproductsymbol4(p1, p2, p3, p4, p5);
                }
                else if (p5 != "")
                {
                    productsymbol = findproductsymbol5(p1, p2, p3, p4, p5);
                }
            }
            return productsymbol+"";
        }

        /// <summary>
        /// Queries the given path. If that level has no children, the id of each returned item is
        /// split on dots and its first four segments are rejoined, with duplicates dropped and the
        /// results joined by ";". For example, "X.Y.Z.W.1,n|X.Y.Z.W.2,n|X.Y.Z.V,n" gives
        /// "X.Y.Z.W;X.Y.Z.V". An id with fewer than four dot segments throws
        /// IndexOutOfRangeException to the caller.
        /// </summary>
        private string findproductsymbol1(string p1, string p2 = "",string p3 = "",string p4 = "",string p5 = "")
        {
            List<string> data = new List<string>();
            string msg = "";
            var SymbolClassifications = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5);
            if (SymbolClassifications == "" || SymbolClassifications.Contains("TC."))//代表沒有更深層的品種分類
            {
                if (SymbolClassifications == "")
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new[] { "[QuoteAPI_OnCommandMsg] SymbolClassifications =" + "p1"+ p1+ "p2" + p2 + "p3" + p3 + "p4"+ p4 + "result" + SymbolClassifications});

                if (SymbolClassifications != "")
                {
                    var symbol = SymbolClassifications.Split('|');
                    for (int i = 0; i < symbol.Length; i++)
                    {
                        var symbolsplit = symbol[i].Split(',')[0].Split('.');

                        string value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                        if (!data.Contains(value))
                        {
                            data.Add(value);
                            if (msg != "")
                                msg += ";" + value;
                            else
                                msg = value;
                        }
                    }
                }
            }
            else//若有更深一層的品種結構結果會回傳第一個value
            {
                var symbo_reslt = SymbolClassifications.Split('|');
                // Only the first child is followed, so sibling branches below this level add
                // nothing to the result.
                msg = findproductsymbol2(p1, symbo_reslt[0].Split(',')[0], p3, p4, p5);
            }
            return msg;
        }

        /// <summary>
        /// Same scheme as findproductsymbol1, with p2 fixed. It descends by filling p3 with the
        /// first child's id.
        /// </summary>
        private string findproductsymbol2(string p1, string p2, string p3 = "", string p4 = "", string p5 = "")
        {
            List<string> data = new List<string>();
            string msg = "";
            var SymbolClassifications = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5);
            if (SymbolClassifications == "" || SymbolClassifications.Contains("TC."))//代表沒有更深層的品種分類
            {
                if (SymbolClassifications == "")
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new[] { "[QuoteAPI_OnCommandMsg] SymbolClassifications =" + "p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + SymbolClassifications });

                if (SymbolClassifications != "")
                {
                    var symbol = SymbolClassifications.Split('|');
                    for (int i = 0; i < symbol.Length; i++)
                    {
                        var symbolsplit = symbol[i].Split(',')[0].Split('.');

                        string value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                        if (!data.Contains(value))
                        {
                            data.Add(value);
                            if (msg != "")
                                msg += ";" + value;
                            else
                                msg = value;
                        }
                    }
                }
            }
            else//若有更深一層的品種結構結果會回傳第一個value
            {
                var symbo_reslt = SymbolClassifications.Split('|');
                msg = findproductsymbol3(p1, p2,symbo_reslt[0].Split(',')[0], p4, p5);
            }
            return msg;
        }

        /// <summary>
        /// Same scheme with p2 and p3 fixed. It descends by filling p4 with the first child's id.
        /// </summary>
        private string findproductsymbol3(string p1, string p2 , string p3, string p4 = "", string p5 = "")
        {
            List<string> data = new List<string>();
            string msg = "";
            var SymbolClassifications = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5);
            if (SymbolClassifications == "" || SymbolClassifications.Contains("TC."))//代表沒有更深層的品種分類
            {
                if (SymbolClassifications == "")
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new[] { "[QuoteAPI_OnCommandMsg] SymbolClassifications =" + "p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + SymbolClassifications });

                if (SymbolClassifications != "")
                {
                    var symbol = SymbolClassifications.Split('|');
                    for (int i = 0; i < symbol.Length; i++)
                    {
                        var symbolsplit = symbol[i].Split(',')[0].Split('.');

                        string value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                        if (!data.Contains(value))
                        {
                            data.Add(value);
                            if (msg != "")
                                msg += ";" + value;
                            else
                                msg = value;
                        }
                    }
                }
            }
            else//若有更深一層的品種結構結果會回傳第一個value
            {
                var symbo_reslt = SymbolClassifications.Split('|');
                msg = findproductsymbol4(p1, p2, p3, symbo_reslt[0].Split(',')[0],p5);
            }
            return msg;
        }

        /// <summary>
        /// Same scheme with p2 to p4 fixed. It descends by filling p5 with the first child's id.
        /// </summary>
        private string findproductsymbol4(string p1, string p2, string p3, string p4, string p5 = "")
        {
            List<string> data = new List<string>();
            string msg = "";
            var SymbolClassifications = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5);
            if (SymbolClassifications == "" || SymbolClassifications.Contains("TC."))//代表沒有更深層的品種分類
            {
                if (SymbolClassifications == "")
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new[] { "[QuoteAPI_OnCommandMsg] SymbolClassifications =" + "p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + SymbolClassifications });

                if (SymbolClassifications != "")
                {
                    var symbol = SymbolClassifications.Split('|');
                    for(int i = 0; i < symbol.Length; i++)
                    {
                        var symbolsplit = symbol[i].Split(',')[0].Split('.');

                        string value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                        if (!data.Contains(value))
                        {
                            data.Add(value);
                            if (msg != "")
                                msg += ";" + value;
                            else
                                msg = value;
                        }
                    }
                }
            }
            else//若有更深一層的品種結構結果會回傳第一個value
            {
                var symbo_reslt = SymbolClassifications.Split('|');
                msg = findproductsymbol5(p1, p2, p3, p4, symbo_reslt[0].Split(',')[0]);
            }
            return msg;
        }
        //5.	但是有第6層結構 Product套用時，需要查到第5層，然後以",x"取代原本的",xx"但每個x會有n個品種會回傳
        private string findproductsymbol5(string p1, string p2, string p3, string p4, string p5)
        {
            // All five slots are already in use, so when this level still has children, the last
            // slot is deepened in place by dot-joining child ids.
            List<string> data = new List<string>();
            string value = "";
            string msg = "";

            var SymbolClassifications = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5);

            if (SymbolClassifications == "" || SymbolClassifications.Contains("TC."))//代表沒有更深層的品種分類
            {
                if (SymbolClassifications == "")
                    Func.SystemLogger(Define.LogStatus.SYSTEM, this, new[] { "[QuoteAPI_OnCommandMsg] SymbolClassifications =" + "p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + SymbolClassifications });

                if (SymbolClassifications != "")
                {
                    var symbol = SymbolClassifications.Split('|');
                    for (int i = 0; i < symbol.Length; i++)
                    {
                        var symbolsplit = symbol[i].Split(',')[0].Split('.');

                        value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                        if (!data.Contains(value))
                        {
                            data.Add(value);
                            if (msg != "")
                                msg += ";" + value;
                            else
                                msg = value;
                        }
                    }
                }

                // Returns here when the first query already reaches a childless level, so the loop
                // below runs only for deeper structures.
                return msg;
            }

            var t_dsput = p5;
            string symbot_result1;
            // Each pass appends the first child's id to the fifth argument. For example, "E" with
            // first child "F" becomes "E.F", then "E.F.G", until a query returns empty or contains
            // "TC.". The first pass repeats the query made above.
            while (true)
            {
                symbot_result1 = QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, t_dsput);

                if (!((symbot_result1 != "") && !(symbot_result1.Contains("TC."))))
                    break;

                t_dsput = t_dsput + "." + symbot_result1.Split('|')[0].Split(',')[0];
            }

            // When the final query is empty, the result is an empty string, and nothing is logged
            // on this path.
            if (symbot_result1 != "")
            {
                var symbol = symbot_result1.Split('|');
                for (int i = 0; i < symbol.Length; i++)
                {
                    var symbolsplit = symbol[i].Split(',')[0].Split('.');                   
                    value = symbolsplit[0] + "." + symbolsplit[1] + "." + symbolsplit[2] + "." + symbolsplit[3];
                    if (!data.Contains(value))
                    {
                        data.Add(value);
                        if (msg != "")
                            msg += ";" + value;
                        else
                            msg = value;
                    }
                }
            }

            return msg;
        }

        public override void OnApplyTemplate()
        {
            // Template parts are fetched by name, and each is wired only when present.
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border _border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (_border != null)
            {
                _border.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.group_name = "";
            this.addormodify = "";
            this.Hide();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is not pressed. The
            // exception is logged rather than allowed to escape the mouse handler.
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXECEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides and resets the state the same way the cancel button does, without
            // saving.
            if (e.Key == Key.Escape)
            {
                this.group_name = "";
                this.addormodify = "";
                this.Hide();
            }
        }         
    }

    /// <summary>
    /// Checkable tree node used by both trees. Checking and unchecking propagate through Parent and
    /// Children, and each change raises PropertyChanged for the bindings.
    /// </summary>
    public class Treenotes : INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private bool _isChecked;
        private bool _IsExpanded;
        private Treenotes _parent;

        /// <summary>
        /// Parent is not set automatically when a node is added to Children. The builders in
        /// load_product assign it by hand, and upward propagation depends on it.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged("ID");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public Treenotes Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The equality guard is what ends the mutual recursion between a node and its
                // parent and children, since setting an unchanged value does nothing.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                    if (_isChecked)
                    {
                        // Checking pushes true down to every descendant. It then ticks the parent
                        // once all of the parent's children are ticked, which can climb further up
                        // the tree.
                        foreach (Treenotes s in Children)
                        {
                            s.IsChecked = _isChecked;
                        }
                        if (Parent != null)
                        {
                            var istrue = true;
                            foreach (Treenotes t in Parent.Children)
                            {
                                istrue = istrue && t.IsChecked;
                            }
                            if (istrue)
                            {
                                Parent.IsChecked = true;
                            }
                        }
                    }
                    else
                    {
                        // Unchecking a node always unticks its parent, and that climbs to the
                        // root.
                        if (Parent != null)
                        {
                            Parent.IsChecked = false;
                        }
                        // Children are cleared only when all of them were ticked. A user unticking
                        // a fully ticked parent clears its children, while a parent unticked
                        // because one child was unticked keeps its other children ticked, since
                        // that child is already false.
                        bool flag = true;
                        foreach (Treenotes s in Children)
                        {
                            flag = flag && s.IsChecked;
                        }
                        if (flag)
                        {
                            foreach (Treenotes s in Children)
                            {
                                s.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = true;
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Collects ticked nodes in pre-order, so a ticked node appears before its ticked
        /// descendants.
        /// </summary>
        public ObservableCollection<Treenotes> GetCheckedNote()
        {
            ObservableCollection<Treenotes> item = new ObservableCollection<Treenotes>();
            if (IsChecked)
            {
                item.Add(this);
            }
            foreach(Treenotes s in Children)
            {
                foreach(var f in s.GetCheckedNote())
                {
                    item.Add(f);
                }
            }
            return item;
        }

        /// <summary>
        /// Created empty with each node, so Children is never null unless the setter replaces it.
        /// </summary>
        private ObservableCollection<Treenotes> _children = new ObservableCollection<Treenotes>();
        public ObservableCollection<Treenotes> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        /// <summary>
        /// Walks every descendant, giving each one this node's current IsChecked through the
        /// property setter, so the propagation rules above also run.
        /// </summary>
        public void SetChildrenChecked(bool isChecked)
        {
            foreach (Treenotes item in Children)
            {
                item.IsChecked = IsChecked;
                item.SetChildrenChecked(IsChecked);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. A node with no subscribers is skipped.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

}
