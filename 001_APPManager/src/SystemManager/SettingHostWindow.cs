/*
 * A base window hosts one shared settings page, and thin subclasses each give a title and the page
 * to show. Each time the window becomes visible, ShowPage takes the page from whatever Border or
 * ContentControl holds it and puts it in this window's border, so one page instance moves between
 * hosts. Closing is cancelled and turned into Hide, so each window instance is reused.
 * SettingWindow instead hosts a tab control, and its selected tab borrows page5, page4 or page3
 * the same way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The shell of the single-page settings windows, as TradeAccountGroupWindow: the page (a
    /// shared MainContent page, given by Page) is put in border, the "BlackWindow" style is used
    /// when Dark, and closing or Esc only hides the window, putting the page back in border.
    /// </summary>
    public class SettingHostWindow : Window
    {
        public Border border = new Border();

        public SettingHostWindow()
        {
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = border;
            // The icon is copied only from a main window that has loaded; otherwise the default
            // icon stays.
            if (Prop.MainWindow != null && Prop.MainWindow.IsLoaded)
                Icon = Prop.MainWindow.Icon;
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            Closing += SettingHostWindow_Closing;
            KeyDown += SettingHostWindow_KeyDown;
            // Showing the window again re-runs ShowPage, which pulls the page back if another host
            // took it while this window was hidden.
            IsVisibleChanged += (s, e) => { if (IsVisible) ShowPage(); };
        }

        /// <summary>The page this window shows; null keeps what the caller put in border.</summary>
        protected virtual UIElement Page { get { return null; } }

        private void ShowPage()
        {
            UIElement page = Page;
            // Nothing changes when the subclass gives no page or the page is already in this
            // border.
            if (page == null || border.Child == page)
                return;
            // A shared page can have one parent: it leaves the host that shows it now.
            FrameworkElement element = page as FrameworkElement;
            if (element != null && element.Parent is Border)
                ((Border)element.Parent).Child = null;
            else if (element != null && element.Parent is ContentControl)
                ((ContentControl)element.Parent).Content = null;
            border.Child = page;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up by name, so a style without PART_Close or PART_TITLEBAR
            // just lacks that behaviour.
            Button close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
                close.Click += (s, e) => Close();
            Border titleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
                titleBar.MouseLeftButtonDown += (s, e) =>
                {
                    try
                    {
                        // DragMove throws InvalidOperationException unless the left mouse button
                        // is down; the failure is logged instead of propagating.
                        DragMove();
                    }
                    catch (InvalidOperationException ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message);
                    }
                };
        }

        private void SettingHostWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window object for reuse. Esc also goes through Close, so it
            // only hides the window too.
            Hide();
            e.Cancel = true;
        }

        private void SettingHostWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }

    /// <summary>The system settings (page5) alone, for the mode without a main window.</summary>
    public class SettingWindow : SettingHostWindow
    {
        /// <summary>Tabs: 0 system settings (page5), 1 quote connections (page4), 2 trade accounts (page3).</summary>
        public TabControl tabs_window = new TabControl();

        public SettingWindow()
        {
            Title = Func.GetResource("AllSettingWindow.k01", "Setting").ToString();
            tabs_window.Items.Add(new TabItem { Header = Func.GetResource("SM.k160", "System").ToString() });
            tabs_window.Items.Add(new TabItem { Header = Func.GetResource("SM.k161", "Quote Connections").ToString() });
            tabs_window.Items.Add(new TabItem { Header = Func.GetResource("SM.k162", "Trade Accounts").ToString() });
            tabs_window.SelectionChanged += (s, e) => ShowTab();
            // This handler runs after the base one, so ShowPage first puts tabs_window in border,
            // then ShowTab fills the selected tab.
            IsVisibleChanged += (s, e) => { if (IsVisible) ShowTab(); };
        }

        protected override UIElement Page { get { return tabs_window; } }

        private void ShowTab()
        {
            TabItem tab = tabs_window.SelectedItem as TabItem;
            // With no tab selected the index is set to 0. That raises SelectionChanged, which
            // calls ShowTab again to place page5.
            if (tab == null)
            {
                tabs_window.SelectedIndex = 0;
                return;
            }
            // Index 0 maps to page5, 1 to page4, and any other index to page3.
            UIElement page = tabs_window.SelectedIndex == 0 ? (UIElement)MainContent.page5 : tabs_window.SelectedIndex == 1 ? (UIElement)MainContent.page4 : MainContent.page3;
            FrameworkElement element = page as FrameworkElement;
            // A page already in this tab, directly or inside its ScrollViewer, is left where it
            // is.
            if (element == null || tab.Content == page || (tab.Content is ScrollViewer && ((ScrollViewer)tab.Content).Content == page))
                return;
            if (element.Parent is Border)
                ((Border)element.Parent).Child = null;
            else if (element.Parent is ContentControl)
                ((ContentControl)element.Parent).Content = null;
            // A fresh ScrollViewer is made on each placement, so a page that another host took and
            // this tab then brings back gets a new wrapper.
            tab.Content = new ScrollViewer { Content = page, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }

    public class GeneralSettingWindow : SettingHostWindow
    {
        public GeneralSettingWindow() { Title = Func.GetResource("SM.k163", "General Setting").ToString(); }
        protected override UIElement Page { get { return MainContent.generalSetting; } }
    }

    public class RiskSettingWindow : SettingHostWindow
    {
        public RiskSettingWindow() { Title = Func.GetResource("SM.k164", "Risk Setting").ToString(); }
        protected override UIElement Page { get { return MainContent.riskSetting; } }
    }

    /// <summary>The caller puts slicedSetting in border.</summary>
    public class SlicedSettingWindow : SettingHostWindow
    {
        public SlicedSettingWindow() { Title = Func.GetResource("SM.k165", "Sliced Order Setting").ToString(); }
    }

    public class InvestGroupSettingWindow : SettingHostWindow
    {
        public InvestGroupSettingWindow() { Title = Func.GetResource("SM.k166", "Investment Groups").ToString(); }
        protected override UIElement Page { get { return MainContent.investGropuSetting; } }
    }

    public class MarketConvertSettingWin : SettingHostWindow
    {
        public MarketConvertSettingWin() { Title = Func.GetResource("SM.k167", "Market Convert Setting").ToString(); }
        protected override UIElement Page { get { return MainContent.marketConvertSetting; } }
    }

    public class TradePreferenceWindow : SettingHostWindow
    {
        public TradePreferenceWindow() { Title = Func.GetResource("SM.k168", "Trade Preference").ToString(); }
        protected override UIElement Page { get { return MainContent.tradePreference; } }
    }

    public class LayoutSettingWindow : SettingHostWindow
    {
        /// <summary>
        /// Static, so every LayoutSettingWindow shares the one LayoutSetting made here, and
        /// LayoutSetting.self points to it.
        /// </summary>
        private static LayoutSetting layoutSetting = null;

        public LayoutSettingWindow()
        {
            Title = Func.GetResource("SM.k169", "Layout Setting").ToString();
            if (layoutSetting == null)
                layoutSetting = new LayoutSetting();
        }

        protected override UIElement Page { get { return layoutSetting; } }
    }

    /// <summary>Price display options: no file holds them, so the window is empty.</summary>
    public class PriceDisplayWindow : SettingHostWindow
    {
        public PriceDisplayWindow() { Title = Func.GetResource("SM.k170", "Price Display").ToString(); }
    }
}
