/*
 * Builds and runs a side panel of strategy buttons for the option trader. Entries come from the
 * app property "Strategys", or "ETFStrategys" for a non-zero market type, and each id is turned
 * into button text and tooltips through resource keys. The panel is built once on Loaded and
 * rebuilt when a framework message switches market. Optional buttons for a teaching video, a
 * helper, algo strategies and a research report sit under a stretch row at the bottom. The helper
 * and algo buttons toggle two popups, floatingTip2 and floatingTip, each closing the other; while
 * the helper popup is open, moving averages in Common.target pick a highlight code that is
 * broadcast to other views.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static I4Framework.Define;

namespace OptionTrader
{
    public partial class ScenarioSelector : UserControl
    {
        /// <summary>
        /// Wires the visibility and load handlers and registers the three message groups that
        /// OnFrameworkMessageEx dispatches on; the group strings here must match the ones compared
        /// there.
        /// </summary>
        public ScenarioSelector()
        {
            InitializeComponent();
            // Each time the control becomes visible, except the first, the mouse pointer is
            // shifted to the right (see MoveCursor).
            this.IsVisibleChanged += ScenarioSelector_IsVisibleChanged;
            this.Loaded += new RoutedEventHandler(ScenarioSelector_Loaded);
            Func.RegisterMessage(this, "OptionTrader_SetHelpStraregy");
            Func.RegisterMessage(this, "OptionTrader_CloseAlgoGalaxyStrategy");
            Func.RegisterMessage(this, "OptionTrader_ChangeExchangeStrategy");
        }

        /// <summary>
        /// Lets the first visibility change pass without moving the cursor; the Loaded handler also
        /// clears it, so after load every visibility change counts.
        /// </summary>
        private bool isFirstLoad = true;

        private void ScenarioSelector_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first change only clears the flag, so showing the control for the first time
            // leaves the pointer alone.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                return;
            }
            if((this.Visibility != Visibility.Collapsed) && this.Visibility == Visibility.Visible)
            {
                // Moves the pointer 120 pixels right with no vertical change, for example from
                // (500, 300) to (620, 300).
                MoveCursor(120, 0);
            }
        }

        /// <summary>
        /// Reads the current pointer position through Windows Forms, adds the deltas and writes it
        /// back, so the shift is in screen pixels relative to where the pointer is now.
        /// </summary>
        public static void MoveCursor(int deltaX, int deltaY)  // Cursor in Relative coordinates
        {
            int newX = System.Windows.Forms.Cursor.Position.X + deltaX;
            int newY = System.Windows.Forms.Cursor.Position.Y + deltaY;
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(newX, newY);
        }

        /// <summary>
        /// Market type the panel was last built for; 0 is the initial value and the non-ETF case,
        /// set only by ChangeScenarioSelector and read by SetAlgoStrategy.
        /// </summary>
        int ExchangeType = 0;
        /// <summary>
        /// Rebuilds the whole panel for a market type: clears the grid, adds one Auto row per
        /// configured entry, then appends the optional buttons. Called from OnFrameworkMessageEx
        /// when the market changes.
        /// </summary>
        public void ChangeScenarioSelector(int ExType = 0)
        {
            try
            {
                // A repeat of the current type does nothing; since the field starts at 0, a first
                // message with 0 keeps the layout built by the Loaded handler.
                if (ExchangeType == ExType) return;
                // Stored before the rebuild so SetAlgoStrategy, called further down, already sees
                // the new type; if the rebuild then throws, a later call with the same type
                // returns at the check above.
                ExchangeType = ExType;
                string strategy_tmp = Func.GetAppCommonProperty("Strategys", "1:1,1:2,1:3").ToString();
                // The ETF list is used only for a non-zero type on a system whose name is not
                // "GALAXY"; otherwise "Strategys" is kept even for a non-zero type.
                if (ExType != 0 && (Common.TCSystemName != "GALAXY"))
                {
                    strategy_tmp = Func.GetAppCommonProperty("ETFStrategys", "1:1,1:2,1:3").ToString();
                }
                // Entries are comma separated, for example the default "1:1,1:2,1:3" gives three
                // entries and three rows.
                string[] strategys = strategy_tmp.Split(',');
                Func.SystemLogger(LogStatus.Trace, null, "ChangeScenarioSelector: " + Common.TCSystemName + "Strategys= " + strategy_tmp);
                // Both children and row definitions are cleared, so no old rows or buttons remain
                // and row indexes restart at 0.
                myGrid.Children.Clear();
                myGrid.RowDefinitions.Clear();
                // Every entry gets an Auto row; an entry whose first character is neither "1" nor
                // "2" still gets its row but no child, so row i keeps matching entry i.
                for (int i = 0; i < strategys.Length; i++)
                {
                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row);

                    // The first character selects the entry kind; an empty entry, such as one left
                    // by a trailing comma, makes Substring throw, and the catch below logs it with
                    // the grid built only up to that entry.
                    string type = strategys[i].Substring(0, 1);
                    if (type == "1")
                    {
                        // The id is the text after the first ':', so "1:2" gives "2"; an entry
                        // without ':' throws here.
                        string id = strategys[i].Split(':')[1];
                        StrategyItem strategyItem = new StrategyItem();
                        strategyItem.Tag = id;
                        // Resource texts carry a literal backslash-n sequence, which is turned
                        // into a real line break for the tooltip.
                        strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        // For id "2" the resource keys are "Strategy.T2" for the button,
                        // "Strategy.TT2" for the tooltip title and "Strategy.C2" for the tooltip
                        // body.
                        strategyItem.btn.Content = Func.GetResource("Strategy.T" + id, "").ToString();
                        strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                        strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        myGrid.Children.Add(strategyItem);
                        // The item goes in the row created for this entry.
                        Grid.SetRow(strategyItem, i);
                        continue;
                    }
                    // A group entry has the form "2:id=sub;sub", for example "2:5=1:7;1:8" gives a
                    // container with id "5" holding items "7" and "8".
                    if (type == "2")
                    {
                        // Splitting on '=' separates the header "2:5" from the member list
                        // "1:7;1:8"; an entry without '=' throws at the index [1] below.
                        string[] sub_strategy = strategys[i].Split('=');
                        string id = sub_strategy[0].Split(':')[1];
                        StrategyItemContainer strategyItemContainer = new StrategyItemContainer();
                        strategyItemContainer.Tag = id;
                        // The container title and its button text both come from the same
                        // "StrategyContainer.T" key.
                        strategyItemContainer.text_title.Text = Func.GetResource("StrategyContainer.T" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        strategyItemContainer.btn.Content = Func.GetResource("StrategyContainer.T" + id, "").ToString();
                        strategyItemContainer.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                        // Members are separated by ';' and each member's id is again the text
                        // after its first ':'.
                        string[] sub_strategys = sub_strategy[1].Split(';');
                        foreach (string s in sub_strategys)
                        {
                            string sub_id = s.Split(':')[1];
                            StrategyItem strategyItem = new StrategyItem();
                            // Members differ from top-level items: tooltip below the button, a
                            // 2-pixel margin, and a back reference to their container.
                            strategyItem.toolTip.Placement = PlacementMode.Bottom;
                            strategyItem.Margin = new Thickness(2);
                            strategyItem.parent = strategyItemContainer;
                            strategyItem.Tag = sub_id;
                            // In a member's tooltip title a backslash-n becomes a space, while the
                            // button text and body get real line breaks.
                            strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + sub_id, "").ToString().Replace(@"\n", " ");
                            strategyItem.btn.Content = Func.GetResource("Strategy.T" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                            strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                            strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                            // Members are placed in the container's wrapPanel, not in the grid;
                            // only the container takes a grid row.
                            strategyItemContainer.wrapPanel.Children.Add(strategyItem);
                        }
                        myGrid.Children.Add(strategyItemContainer);
                        Grid.SetRow(strategyItemContainer, i);
                        continue;
                    }
                }

                // True until the first optional button is added; that first button inserts one
                // Star row so all optional buttons are pushed to the bottom of the grid below the
                // strategy rows.
                bool binsert = true;
                // Kept in a field because btn_teach_video_Click reads it; an empty value means no
                // button is added.
                teching_video_url = Func.GetAppCommonProperty("TeachingVideoURL", "").ToString();
                if (teching_video_url != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        // A Star row takes the height left over after the Auto rows, which is what
                        // pushes the buttons down.
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row11 = new RowDefinition();
                    row11.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row11);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k01", "Teach Video").ToString();
                    // The "WhiteButton" style is applied only when no extended resource set is
                    // configured; otherwise the button keeps whatever style applies by default.
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.btn_teach_video_Click);

                    // The button goes in the Auto row just added, the last row, so buttons stack
                    // in the order teaching video, helper, algo, research report.
                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                }

                // Only the exact value "1" turns the helper on, and it also sets
                // Common.enableSubUDQuote, which the helper's moving-average data is read
                // alongside.
                if (Func.GetAppCommonProperty("GalaxyHelper", "").ToString() == "1")
                {
                    //如果這個功能ON，強制把報價打開
                    Common.enableSubUDQuote = true;
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k07", "Galaxy Helper").ToString();
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.Btn_helper_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                    SetGalaxyStrategy(btn); // 加在後面是因為popup是建置WPF的時候就一定會構建上去視窗裡面，老舊的方法可以直接連結到視窗，不論是否存在該視窗
                }

                // Any non-empty "AlgoStrategy" value shows the algo button, even when the popup
                // list is later taken from "ETFStrategys".
                if (Func.GetAppCommonProperty("AlgoStrategy", "").ToString() != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row2 = new RowDefinition();
                    row2.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row2);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k06", "Algo Strategy").ToString();

                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.Btn_algoStrategy_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                    // SetAlgoStrategy reads ExchangeType, which was updated at the start of this
                    // method, so the popup is filled for the new market.
                    SetAlgoStrategy(btn); // 加在後面是因為popup是建置WPF的時候就一定會構建上去視窗裡面，老舊的方法可以直接連結到視窗，不論是否存在該視窗
                }

                // Kept in a field for btn_research_report_Click; an empty value means no button is
                // added.
                research_report_url = Func.GetAppCommonProperty("ResearchReportURL", "").ToString();
                if (research_report_url != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row3 = new RowDefinition();
                    row3.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row3);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k05", "Research Report").ToString();
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.btn_research_report_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building is only logged, leaving the panel as far as it got.
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Builds the default layout from "Strategys" on load, with the same row rules as
        /// ChangeScenarioSelector. Loaded can fire again when the control is re-added to a tree
        /// (a tab switch); a layout already built, here or by ChangeScenarioSelector for the
        /// market in use, is kept.
        /// </summary>
        void ScenarioSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the flag here means later visibility changes move the cursor even if
                // the skip in the visibility handler never ran.
                isFirstLoad = false;
                string[] strategys = Func.GetAppCommonProperty("Strategys", "1:1,1:2,1:3").ToString().Split(',');
                // Rows already present mean the layout exists, from an earlier Loaded or from
                // ChangeScenarioSelector, so nothing is rebuilt and the grid is never cleared
                // here.
                if (myGrid.RowDefinitions.Count > 0)
                    return;
                // Parses entries exactly as ChangeScenarioSelector does, but always from
                // "Strategys", whatever market type is current.
                for (int i = 0; i < strategys.Length; i++)
                {
                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row);

                    // An empty entry throws here as in ChangeScenarioSelector and the catch logs
                    // it.
                    string type = strategys[i].Substring(0, 1);
                    if (type == "1")
                    {
                        string id = strategys[i].Split(':')[1];
                        StrategyItem strategyItem = new StrategyItem();
                        strategyItem.Tag = id;
                        strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        strategyItem.btn.Content = Func.GetResource("Strategy.T" + id, "").ToString();
                        strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                        strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        myGrid.Children.Add(strategyItem);
                        Grid.SetRow(strategyItem, i);
                        continue;
                    }
                    if (type == "2")
                    {
                        string[] sub_strategy = strategys[i].Split('=');
                        string id = sub_strategy[0].Split(':')[1];
                        StrategyItemContainer strategyItemContainer = new StrategyItemContainer();
                        strategyItemContainer.Tag = id;
                        strategyItemContainer.text_title.Text = Func.GetResource("StrategyContainer.T" + id, "").ToString().Replace(@"\n", Environment.NewLine);
                        strategyItemContainer.btn.Content = Func.GetResource("StrategyContainer.T" + id, "").ToString();
                        strategyItemContainer.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                        string[] sub_strategys = sub_strategy[1].Split(';');
                        foreach (string s in sub_strategys)
                        {
                            string sub_id = s.Split(':')[1];
                            StrategyItem strategyItem = new StrategyItem();
                            strategyItem.toolTip.Placement = PlacementMode.Bottom;
                            strategyItem.Margin = new Thickness(2);
                            strategyItem.parent = strategyItemContainer;
                            strategyItem.Tag = sub_id;
                            strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + sub_id, "").ToString().Replace(@"\n", " ");
                            strategyItem.btn.Content = Func.GetResource("Strategy.T" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                            strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                            strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                            strategyItemContainer.wrapPanel.Children.Add(strategyItem);
                        }
                        myGrid.Children.Add(strategyItemContainer);
                        Grid.SetRow(strategyItemContainer, i);
                        continue;
                    }
                }

                // From here the optional buttons are appended in the same order and with the same
                // single Star row as in ChangeScenarioSelector.
                bool binsert = true;
                teching_video_url = Func.GetAppCommonProperty("TeachingVideoURL", "").ToString();
                if (teching_video_url != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row11 = new RowDefinition();
                    row11.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row11);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k01", "Teach Video").ToString();
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.btn_teach_video_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                }

                // As in ChangeScenarioSelector, turning the helper on also sets
                // Common.enableSubUDQuote on load.
                if (Func.GetAppCommonProperty("GalaxyHelper", "").ToString() == "1")
                {
                    //如果這個功能ON，強制把報價打開
                    Common.enableSubUDQuote = true;
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k07", "Galaxy Helper").ToString();
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.Btn_helper_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                    SetGalaxyStrategy(btn); // 加在後面是因為popup是建置WPF的時候就一定會構建上去視窗裡面，老舊的方法可以直接連結到視窗，不論是否存在該視窗
                }

                if (Func.GetAppCommonProperty("AlgoStrategy", "").ToString() != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row2 = new RowDefinition();
                    row2.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row2);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k06", "Algo Strategy").ToString();
                    
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.Btn_algoStrategy_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                    // At load ExchangeType is still 0 unless a market message came first, so the
                    // popup normally uses "AlgoStrategy" split by ';'.
                    SetAlgoStrategy(btn); // 加在後面是因為popup是建置WPF的時候就一定會構建上去視窗裡面，老舊的方法可以直接連結到視窗，不論是否存在該視窗
                }

                research_report_url = Func.GetAppCommonProperty("ResearchReportURL", "").ToString();
                if (research_report_url != "")
                {
                    // User Interface
                    if (binsert)
                    {
                        binsert = false;
                        RowDefinition row0 = new RowDefinition();
                        row0.Height = new GridLength(1, GridUnitType.Star);
                        myGrid.RowDefinitions.Add(row0);
                    }

                    RowDefinition row3 = new RowDefinition();
                    row3.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(row3);

                    Button btn = new Button();
                    btn.Margin = new System.Windows.Thickness { Top = 3 };
                    btn.MinHeight = 33;
                    btn.Content = Func.GetResource("OptionTrader.k05", "Research Report").ToString();
                    if (Common.strAppExtendedResources == "")
                    {
                        btn.Style = Func.GetResource("WhiteButton", null) as System.Windows.Style;
                    }
                    btn.Click += new RoutedEventHandler(this.btn_research_report_Click);

                    Grid.SetRow(btn, myGrid.RowDefinitions.Count - 1);
                    myGrid.Children.Add(btn);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Classifies the trend of the underlying and of its GVX moving averages into one of nine
        /// codes and broadcasts it; called on helper clicks and on the
        /// "OptionTrader_SetHelpStraregy" message.
        /// </summary>
        private void SetHelpStraregy()
        {
            try
            {
                // Works only while the helper popup is open; when it is closed no message is sent
                // at all.
                if (!floatingTip2.IsOpen) return;
                // The old highlight is hidden before a new code is sent, so only one highlight is
                // shown.
                Func.SendMessage(this, MessageType.Function, null, "OptionTrader_HideHighlight");
                // 若是通道"下降"(MA5 MA10 MA20)則是flag1 = 2 反之通道為"上升"(MA5 MA10 MA20)則是flag1=1 , 8月3號新增0是zz型態，可能是強勢轉盤整或是弱勢轉盤整的型態
                int flag1 = 0;
                // flag1 is 1 only for strict MA5 > MA10 > MA20, 2 only for strict MA5 < MA10 <
                // MA20, and 0 for any other order, including equal values.
                if (Common.target.MA5_Underlying > Common.target.MA10_Underlying && Common.target.MA10_Underlying > Common.target.MA20_Underlying)
                {//通道是往上的
                    flag1 = 1;
                }
                else if(Common.target.MA5_Underlying < Common.target.MA10_Underlying && Common.target.MA10_Underlying < Common.target.MA20_Underlying)
                {//通道是往下走的
                    flag1 = 2;
                }
                // 若是GVX正在上升通道 flag2 = 1 ,GVX正在下降 flag2 = 2 , 8月4號新增 GVX在震盪 flag2 = 0
                int flag2 = 0;
                // flag2 follows the same rule on GVX MA3, MA5 and MA10.
                if (Common.target.GVX_MA3_Underlying > Common.target.GVX_MA5_Underlying && Common.target.GVX_MA5_Underlying > Common.target.GVX_MA10_Underlying)
                {//通道是往上的
                    flag2 = 1;
                }
                else if(Common.target.GVX_MA3_Underlying < Common.target.GVX_MA5_Underlying && Common.target.GVX_MA5_Underlying < Common.target.GVX_MA10_Underlying)
                {//通道是往下走的
                    flag2 = 2;
                }
                // Both flags are 0, 1 or 2, so every pair sets a code: code = 101 + 3 × row +
                // column, with rows and columns ordered 1, 0, 2. For example flag1 = 2 and flag2 =
                // 0 gives 101 + 6 + 1 = "108".
                string s = "";
                if (flag1 == 1)
                {
                    if (flag2 == 1)
                    {
                        s = "101";
                    }
                    else if (flag2 == 0)
                    {
                        s = "102";
                    }
                    else if (flag2 == 2) {
                        s = "103";
                    }
                }
                else if (flag1 == 0) {
                    if (flag2 == 1)
                    {
                        s = "104";
                    }
                    else if (flag2 == 0)
                    {
                        s = "105";
                    }
                    else if (flag2 == 2)
                    {
                        s = "106";
                    }
                }
                else if (flag1 == 2) {
                    if (flag2 == 1)
                    {
                        s = "107";
                    }
                    else if (flag2 == 0)
                    {
                        s = "108";
                    }
                    else if (flag2 == 2)
                    {
                        s = "109";
                    }
                }

                // The code is broadcast under "OptionTrader_ShowHighlight" for whichever views
                // listen for that group.
                Func.SendMessage(this, MessageType.Function, s, "OptionTrader_ShowHighlight");
                // The inputs and the result are logged so a chosen code can be traced back to the
                // averages.
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] MA5_Underlying=" + Common.target.MA5_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] MA10_Underlying=" + Common.target.MA10_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] MA20_Underlying=" + Common.target.MA20_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] GVX_MA3_Underlying=" + Common.target.GVX_MA3_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] GVX_MA5_Underlying=" + Common.target.GVX_MA5_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] GVX_MA10_Underlying=" + Common.target.GVX_MA10_Underlying);
                Func.SystemLogger(LogStatus.Trace, this, "[SetHelpStraregy] flag1=" + flag1 + " flag2=" + flag2 + " s=" + s);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Toggles the helper popup and closes the algo popup.
        /// </summary>
        private void Btn_helper_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingTip.IsOpen = false;
                // SetHelpStraregy runs after the toggle, so a click that opens the popup sends a
                // highlight and a click that closes it returns before sending anything.
                floatingTip2.IsOpen = !floatingTip2.IsOpen;
                SetHelpStraregy();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        private void Btn_algoStrategy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles the algo popup and closes the helper popup; no highlight message is sent
                // here.
                floatingTip.IsOpen = !floatingTip.IsOpen;
                floatingTip2.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Fills the helper popup with items from "GalaxyStrategy" and anchors it to the given
        /// button; called right after that button is added to the grid.
        /// </summary>
        private void SetGalaxyStrategy(Button btn)
        {
            try
            {
                // Existing items are removed first, so a rebuild does not duplicate them.
                if (wrapPanel2 != null)
                {
                    wrapPanel2.Children.Clear();
                }
                // Leaving the popup with the mouse closes it.
                floatingTip2.MouseLeave += new MouseEventHandler(FloatingTip2_MouseLeave);
                text_title2.Text = btn.Content.ToString();
                floatingTip2.Placement = PlacementMode.Right;
                floatingTip2.PlacementTarget = btn;
                // The popup opens to the right of the button, shifted 75 pixels down.
                floatingTip2.VerticalOffset = 75;
                // Entries are separated by ';' and each id is the text after its first ':'; an
                // empty property gives one empty entry, which throws at the index below and leaves
                // the popup empty.
                string[] s = Func.GetAppCommonProperty("GalaxyStrategy", "").ToString().Split(';');
                foreach (string str in s)
                {
                    // For example "1:4;1:9" gives items "4" and "9", built like the container
                    // members in the main panel.
                    string sub_id = str.Split(':')[1];
                    StrategyItem strategyItem = new StrategyItem();
                    strategyItem.toolTip.Placement = PlacementMode.Bottom;
                    strategyItem.Margin = new Thickness(2);
                    strategyItem.Tag = sub_id;
                    strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + sub_id, "").ToString().Replace(@"\n", " ");
                    strategyItem.btn.Content = Func.GetResource("Strategy.T" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                    strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                    strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                    wrapPanel2.Children.Add(strategyItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Closes the helper popup when the mouse leaves it.
        /// </summary>
        private void FloatingTip2_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip2.IsOpen = false;
        }



        /// <summary>
        /// Fills the algo popup. For a non-zero market type, the list comes from "ETFStrategys" and
        /// is split by ',', as in the main panel; otherwise it is split by ';'.
        /// </summary>
        private void SetAlgoStrategy(Button btn)
        {
            try
            {
                // Existing items are removed first, so a rebuild does not duplicate them.
                if (wrapPanel != null)
                {
                    wrapPanel.Children.Clear();
                }
                // Leaving the popup with the mouse closes it.
                floatingTip.MouseLeave += new MouseEventHandler(FloatingTip_MouseLeave);
                text_title.Text = btn.Content.ToString();
                floatingTip.Placement = PlacementMode.Right;
                floatingTip.PlacementTarget = btn;
                string algoStrategy = Func.GetAppCommonProperty("AlgoStrategy", "").ToString();
                // This test looks only at ExchangeType, not at the system name checked in
                // ChangeScenarioSelector.
                if (ExchangeType != 0)
                {
                    algoStrategy = Func.GetAppCommonProperty("ETFStrategys", "1:1,1:2,1:3").ToString();
                    // The ETF popup opens 40 pixels below the anchor and is limited to 700 pixels
                    // wide.
                    floatingTip.VerticalOffset = 40;
                    floatingTip.MaxWidth = 700;
                }
                else
                {
                    // The default popup opens 155 pixels above the anchor.
                    floatingTip.VerticalOffset = -155;
                }
                Func.SystemLogger(LogStatus.Trace, null, "AlgoStrategy = " + algoStrategy);
                // For example ",": "1:1,1:2" gives items "1" and "2"; ";": "1:3;1:4" gives "3" and
                // "4". An empty value throws at the index below and leaves the popup empty.
                string[] s = algoStrategy.Split(ExchangeType != 0 ? ',' : ';');
                foreach (string str in s)
                {
                    string sub_id = str.Split(':')[1];
                    StrategyItem strategyItem = new StrategyItem();
                    strategyItem.toolTip.Placement = PlacementMode.Bottom;
                    strategyItem.Margin = new Thickness(2);
                    strategyItem.Tag = sub_id;
                    strategyItem.strategyToolTip.text_title.Text = Func.GetResource("Strategy.TT" + sub_id, "").ToString().Replace(@"\n", " ");
                    strategyItem.btn.Content = Func.GetResource("Strategy.T" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                    strategyItem.btn.Foreground = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                    strategyItem.strategyToolTip.text_msg.Text = Func.GetResource("Strategy.C" + sub_id, "").ToString().Replace(@"\n", Environment.NewLine);
                    wrapPanel.Children.Add(strategyItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        /// <summary>
        /// Closes the algo popup when the mouse leaves it.
        /// </summary>
        private void FloatingTip_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip.IsOpen = false;
        }

        /// <summary>
        /// Filled while the panel is built and read by the click handlers; a button exists only
        /// when its value was non-empty.
        /// </summary>
        string research_report_url = "", teching_video_url = "";
        private void btn_research_report_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The stored string is handed to Process.Start; a failure to start it is only
                // logged.
                ProcessStartInfo psi = new ProcessStartInfo(research_report_url);
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        private void btn_teach_video_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the research report button, using the teaching video value.
                ProcessStartInfo psi = new ProcessStartInfo(teching_video_url);
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

        // 自訂功能
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Groups are checked with separate ifs against the names registered in the
                // constructor; a null Group throws here and is logged.
                if (Group.ToString() == "OptionTrader_SetHelpStraregy")
                {
                    SetHelpStraregy();
                }
                // Closes both popups at once.
                if (Group.ToString() == "OptionTrader_CloseAlgoGalaxyStrategy")
                {
                    floatingTip.IsOpen = false;
                    floatingTip2.IsOpen = false;
                }
                if (Group.ToString() == "OptionTrader_ChangeExchangeStrategy") // 切換市場
                {
                    // MsgData is read as the new market type, for example "1" gives 1; a null or
                    // non-numeric value throws and is logged, leaving the panel unchanged.
                    ChangeScenarioSelector(Convert.ToInt32(MsgData.ToString()));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace); // 例外錯誤處理。
            }
        }

    }
}
