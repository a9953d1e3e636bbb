/*
 * Builds and drives a reusable settings dialog whose left-hand menu and content area are switched
 * by three section tabs. The constructor reads persistent application flags once, through
 * Func.GetAppGlobalPermanentData, to decide which menu buttons and tabs exist, then applies the
 * theme and wires the title bar and close button. ChangeSettingSection selects a tab, shows its
 * menu grid and picks a default page. ShowPage then places a control held by MainContent into
 * either the Context host or the scrollViewer, and marks the matching button as selected. In the
 * display section, scrolling is tracked against Setting.systemSetting_offset so that the button
 * for the visible subsection stays highlighted. Closing the window only hides it, so the same
 * instance and its current page survive between openings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    public partial class AllSettingWindow : Window
    {
        /// <summary>
        /// Builds the window and applies every visibility rule before it is shown. Each flag's
        /// second argument is the value used when the flag is unset. A default of "1" keeps a
        /// button visible unless the flag is set to something else, and a default of "0" hides it
        /// unless the flag is set to exactly "1".
        /// </summary>
        public AllSettingWindow()
        {
            InitializeComponent();
            // EnableLayout controls border3, the tab for section 3. It defaults to "0", so that
            // tab stays hidden unless the flag is switched on.
            if (Func.GetAppGlobalPermanentData("EnableLayout", "0") == "1")
            {
                border3.Visibility = Visibility.Visible;
            }
            else
            {
                border3.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1") == "1")
            {
                btn_investGroupSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_investGroupSetting.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") == "1")
            {
                btn_slicedSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_slicedSetting.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "1")
            {
                btn_riskSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_riskSetting.Visibility = Visibility.Collapsed;
            }
            // Unlike most flags here, the adjusted-price button defaults to hidden.
            if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0") == "1")
            {
                btn_adjustedPriceSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_adjustedPriceSetting.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1") == "1")
            {
                btn_marketConvertSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_marketConvertSetting.Visibility = Visibility.Collapsed;
            }
            // The TW version type overrides EnableMarketConvertSetting and hides the button even
            // when the flag is "1". This check must stay after the flag check above, or the flag
            // would make the button visible again.
            if (Common.version_type == Common.VersionType.TW)
            {
                btn_marketConvertSetting.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1") == "1")
            {
                btn_general.Visibility = Visibility.Visible;
            }
            else
            {
                btn_general.Visibility = Visibility.Collapsed;
            }
            if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1") == "1")
            {
                btn_tradePreference.Visibility = Visibility.Visible;
            }
            else
            {
                btn_tradePreference.Visibility = Visibility.Collapsed;
            }

            // This flag can only collapse the trade-group button. When it is "1", the button keeps
            // whatever visibility the XAML gives it.
            if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1") != "1")
            {
                btn_tradeGroup.Visibility = Visibility.Collapsed;
            }

            if (Func.GetAppGlobalPermanentData("EnableRollingPosition", "0") == "1")
            {
                btn_positionTransferSetting.Visibility = Visibility.Visible;
            }
            else
            {
                btn_positionTransferSetting.Visibility = Visibility.Collapsed;
            }

            // The button appears only when CultureList holds more than one comma-separated entry.
            // For example, "A,B" splits into 2 parts and shows the button, while an unset or empty
            // value splits into a single empty part and hides it.
            if (Func.GetAppGlobalPermanentData("CultureList", "").ToString().Split(',').Length > 1)
            {
                btn_systemSetting7.Visibility = Visibility.Visible;
            }
            else
            {
                btn_systemSetting7.Visibility = Visibility.Collapsed;
            }

            // The dark theme swaps in the BlackWindow style and recolours both divider lines with
            // a fixed colour. The light theme instead darkens the text of tabs 2 and 3. Tab 1's
            // text colour is left to the XAML until ChangeSettingSection runs.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as System.Windows.Style;

                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                line2.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
            }
            else
            {
                text2.Foreground = Brushes.Black;
                text3.Foreground = Brushes.Black;
            }

            //window物件的圖標聽從 I4Framework.Prop.MainWindow ，所以指定
            if (Prop.MainWindow.IsLoaded)
            {
                // The main window's icon is copied only once that window has loaded; otherwise the
                // icon is left as it is.
                this.Icon = Prop.MainWindow.Icon;

            }

            // Calling this hooks the close button and the title-bar drag if the template parts can
            // already be found. Both lookups are null-checked, so a missing part is simply
            // skipped.
            this.OnApplyTemplate();
            // Closing is intercepted so that the window is hidden instead of destroyed.
            this.Closing += AllSettingWindow_Closing;
            this.Loaded += AllSettingWindow_Loaded;

            // In the TW version the window is resized to 700 by 600, and every Button in myGrid1
            // whose Tag is not "8" is collapsed. That leaves the page-8 entry, which ShowPage maps
            // to general settings. Buttons with no Tag and children that are not Buttons are left
            // untouched. Any exception in this block is swallowed without logging.
            if (Common.version_type == Common.VersionType.TW) 
            {
                try
                {
                    this.Width = 700;
                    this.Height = 600;
                    foreach (var item in this.myGrid1.Children)
                    {
                        Button btn = item as Button;
                        if (btn != null && btn.Tag != null && btn.Tag.ToString() != "8") //台版只留通用設定
                        {
                            btn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// The Loaded handler is subscribed in the constructor but does no work.
        /// </summary>
        private void AllSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance usable. Callers can Show it
        /// again with its section, page and scroll position intact.
        /// </summary>
        void AllSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            // PART_Close is looked up from the window template and routed to the same handler that
            // the Escape key uses.
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += new RoutedEventHandler(this.btn_close_Click);
            }

            // PART_TITLEBAR lets the user drag the window, because the templated window may not
            // have a standard title bar.
            Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }


        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove throws if the left mouse button is no longer pressed when it runs. That
        /// exception is logged here instead of reaching the UI.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides the window through the close-button handler. Passing nulls is harmless
        /// because that handler ignores its arguments.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }

        /// <summary>
        /// Each section tab is a Border whose Tag "1", "2" or "3" selects the section; any other
        /// tag is ignored. If the sender is not a Border or has no Tag, the resulting exception is
        /// caught and logged.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string tag = (sender as Border).Tag.ToString();
                switch (tag)
                {
                    case "1":
                        ChangeSettingSection(1);
                        break;
                    case "2":
                        ChangeSettingSection(2);
                        break;
                    case "3":
                        ChangeSettingSection(3);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 切換區段
        /// </summary>
        /// <param name="section">區段</param>
        /// <param name="page">顯示頁面</param>
        public void ChangeSettingSection(int section, int page = -1)
        {
            // Switches to section 1, 2 or 3 by highlighting that tab's border, showing its menu
            // grid (myGrid1 to myGrid3) and collapsing the other two. It then shows either the
            // requested page or the section's default page. A page of -1 means "use the default";
            // any other value is passed to ShowPage unchecked, even if it belongs to another
            // section.
            try
            {
                switch (section)
                {
                    case 1:
                        border1.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;
                        border2.Background = Brushes.Transparent;
                        border3.Background = Brushes.Transparent;
                        myGrid1.Visibility = System.Windows.Visibility.Visible;
                        myGrid2.Visibility = System.Windows.Visibility.Collapsed;
                        myGrid3.Visibility = System.Windows.Visibility.Collapsed;


                        // For section 1 the default page follows a priority order: general
                        // settings (8) if its button is visible, else trade group (0), else risk
                        // settings (1). If none of the three is visible, ShowPage is not called,
                        // and the content area keeps whatever page it last showed.
                        if (page == -1)
                        {
                            if (btn_general.Visibility == System.Windows.Visibility.Visible)
                            {
                                ShowPage(8);
                            }
                            else if(btn_tradeGroup.Visibility == System.Windows.Visibility.Visible)
                            {
                                ShowPage(0);
                            }
                           else if (btn_riskSetting.Visibility == System.Windows.Visibility.Visible)
                            {
                                ShowPage(1);
                            }

                        }
                        else
                        {
                            ShowPage(page);
                        }

                        // In the light theme the selected tab's text turns white on the
                        // highlighted background, and the other two turn black. The dark theme
                        // leaves the text colours unchanged.
                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.White;
                            text2.Foreground = Brushes.Black;
                            text3.Foreground = Brushes.Black;
                        }
                        break;
                    case 2:
                        border1.Background = Brushes.Transparent;
                        border2.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;
                        border3.Background = Brushes.Transparent;
                        myGrid1.Visibility = System.Windows.Visibility.Collapsed;
                        myGrid2.Visibility = System.Windows.Visibility.Visible;
                        myGrid3.Visibility = System.Windows.Visibility.Collapsed;
                        // Section 2 defaults to page 5, which loads the display settings into the
                        // scrollViewer and scrolls to the top.
                        if (page == -1)
                        {
                            ShowPage(5);
                        }
                        else
                        {
                            ShowPage(page);
                        }
                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.Black;
                            text2.Foreground = Brushes.White;
                            text3.Foreground = Brushes.Black;
                        }
                        break;
                    case 3:
                        border1.Background = Brushes.Transparent;
                        border2.Background = Brushes.Transparent;
                        border3.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;
                        myGrid1.Visibility = System.Windows.Visibility.Collapsed;
                        myGrid2.Visibility = System.Windows.Visibility.Collapsed;
                        myGrid3.Visibility = System.Windows.Visibility.Visible;
                        // Section 3 defaults to page 6, the workspace page.
                        if (page == -1)
                        {
                            ShowPage(6);
                        }
                        else
                        {
                            ShowPage(page);
                        }
                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.Black;
                            text2.Foreground = Brushes.Black;
                            text3.Foreground = Brushes.White;
                        }
                        break;
                    // Section numbers other than 1 to 3 change nothing.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 按鈕 - 功能頁面切換
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Menu buttons carry their target page number in Tag, and that number must match a
            // case in ShowPage. A Tag that is not numeric is ignored, while a missing Tag or a
            // non-Button sender throws, and the exception is logged.
            try
            {
                int page = -1;
                Button btn = sender as Button;
                if (int.TryParse(btn.Tag.ToString(), out page))
                {
                    ShowPage(page);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 功能頁面切換
        /// </summary>
        /// <param name="page">
        /// 0：交易群組
        /// 1：停損停利
        /// 2：分批設定
        /// 3：投資組合
        /// 4：交易偏好
        /// 5：顯示
        /// 6：資訊窗
        /// 7：調整價格
        /// 8：通用設定
        /// 9：市場轉換
        /// 10：部位轉倉
        /// 501~509：顯示設定區段
        /// </param>
        public void ShowPage(int page)
        {
            // Every menu button is first reset to the unselected style, and then the case for the
            // requested page marks its own button as selected. An unknown page number therefore
            // clears every highlight but leaves the content area as it was.
            try
            {
                btn_general.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_riskSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_slicedSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_investGroupSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_tradePreference.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_adjustedPriceSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_marketConvertSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_positionTransferSetting.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                switch (page)
                {
                    // Pages 0 to 4 and 7 to 10 place a control owned by MainContent into the
                    // Context host and hide the scrollViewer. Exactly one of the two hosts is
                    // visible after each of these pages.
                    case 0:
                        Context.Content = MainContent.page10;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 1:
                        Context.Content = MainContent.riskSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_riskSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 2:
                        Context.Content = MainContent.slicedSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_slicedSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 3:
                        Context.Content = MainContent.investGropuSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_investGroupSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 4:
                        Context.Content = MainContent.tradePreference;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_tradePreference.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 5:
                        // Page 5 puts the display settings into the scrollViewer and jumps to the
                        // top. The resulting ScrollChanged event then recalculates which
                        // subsection button is highlighted.
                        scrollViewer.Content = MainContent.page5;
                        scrollViewer.ScrollToTop();
                        Context.Visibility = System.Windows.Visibility.Collapsed;
                        scrollViewer.Visibility = System.Windows.Visibility.Visible;
                        btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 6:
                        // page9 takes precedence over page11. If both are null, the scrollViewer
                        // keeps its previous content but is still made visible.
                        if (MainContent.page9 != null)
                        {
                            scrollViewer.Content = MainContent.page9;
                        }
                        else if (MainContent.page11 != null)
                        {
                            scrollViewer.Content = MainContent.page11;
                        }
                        Context.Visibility = System.Windows.Visibility.Collapsed;
                        scrollViewer.Visibility = System.Windows.Visibility.Visible;
                        btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 7:
                        Context.Content = MainContent.adjustedPriceSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_adjustedPriceSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 8:
                        Context.Content = MainContent.generalSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_general.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 9:
                        Context.Content = MainContent.marketConvertSetting;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_marketConvertSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 10:
                        Context.Content = MainContent.positionTransfer;
                        Context.Visibility = System.Windows.Visibility.Visible;
                        scrollViewer.Visibility = System.Windows.Visibility.Collapsed;
                        btn_positionTransferSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    // Pages 501 to 509 only scroll the page already loaded in the scrollViewer to
                    // stored offsets 0 to 8. They neither load content nor change which host is
                    // visible, so they assume page 5 is already showing. The button order is not
                    // sequential: offset 4 belongs to btn_systemSetting9, and offsets 5 to 8
                    // belong to buttons 5 to 8. An offset list shorter than the index throws, and
                    // the exception is logged.
                    case 501:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[0]);
                        btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 502:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[1]);
                        btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 503:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[2]);
                        btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 504:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[3]);
                        btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 505:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[4]);
                        btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 506:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[5]);
                        btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 507:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[6]);
                        btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 508:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[7]);
                        btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                    case 509:
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset[8]);
                        btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算顯示設定中滾輪在哪的區段
        /// </summary>
        private void CalcSystemSettingSelectItem(double offset)
        {
            try
            {
                // Finds the subsection whose stored offset is the last one at or below the current
                // offset, which requires Setting.systemSetting_offset to be ascending. Example
                // with offsets [0, 300, 700]: 450 falls between 300 and 700, giving index 1. 700
                // matches exactly, giving 2. 900 is past the last entry, also giving 2. With [100,
                // 300], an offset of 50 is below the first entry, so index becomes -1 and is then
                // forced to 0. An empty list leaves the index at -1.
                int index = -1;
                for (int i = 0; i < Setting.systemSetting_offset.Count; i++)
                {
                    double cur_toffset = Setting.systemSetting_offset[i];
                    if (offset == cur_toffset)
                    {
                        index = i;
                        break;
                    }
                    else
                    {
                        if (i < Setting.systemSetting_offset.Count - 1)
                        {
                            double next_toffset = Setting.systemSetting_offset[i + 1];
                            if (offset > cur_toffset && offset < next_toffset)
                            {
                                index = i;
                                break;
                            }
                            else if (offset < cur_toffset)
                            {
                                index = i - 1;
                                if (i == 0) index = 0;
                                break;
                            }
                        }
                        else
                        {
                            // Only the last entry reaches this branch. With a single-entry list,
                            // an offset below that entry never sets the index, so it stays -1 and
                            // no button is highlighted.
                            if (i == Setting.systemSetting_offset.Count - 1 && offset > Setting.systemSetting_offset[i])
                            {
                                index = i;
                                break;
                            }
                        }

                    }
                }
                // All subsection buttons are reset before one is highlighted, so an index of -1
                // leaves none selected. The index-to-button mapping must match ShowPage's 501 to
                // 509 cases, including index 4 going to btn_systemSetting9.
                btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem") as System.Windows.Style;
                if (index == 0)
                {
                    btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 1)
                {
                    btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 2)
                {
                    btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 3)
                {
                    btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 4)
                {
                    btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 5)
                {
                    btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 6)
                {
                    btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 7)
                {
                    btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
                else if (index == 8)
                {
                    btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as System.Windows.Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the default wheel scrolling with a move of half the wheel delta. For example,
        /// one notch with a delta of 120 moves the view 60 units, upward when the wheel rolls away
        /// from the user because the positive delta is subtracted. Marking the event handled
        /// prevents the ScrollViewer from also applying its own scroll.
        /// </summary>
        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                ScrollViewer scroll = (ScrollViewer)sender;
                double offset = (scroll.VerticalOffset - (e.Delta * 0.5));
                scroll.ScrollToVerticalOffset(offset);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs after every change to the scrollViewer, whether from the wheel, a 501 to 509 jump
        /// or new content being loaded. The highlight therefore always follows the offset actually
        /// reached. If a stored offset lies beyond what the content allows, the button chosen here
        /// can differ from the one ShowPage selected.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            CalcSystemSettingSelectItem(scrollViewer.VerticalOffset);
        }
    }
}
