/*
 * Hosts the app catalogue page and keeps its single live instance in a static field, so other code
 * can add or remove entries. On load it shows either the wrap-panel view or the grouped list view,
 * depending on MainContent's layout settings. Adding an item first detaches it from any other
 * panel it sits in.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// 應用程式商店頁 (MainContent.AppList.xaml.cs 是 MainContent 的一部分)：
    /// 新版 (MainWindowPostfix 4、NewAppManager 1/2) 以 wrapPanel 排列應用程式；
    /// 舊版以類別分組 (stackPanel1 已安裝、stackPanel2 未安裝)。
    /// </summary>
    public partial class AppList : UserControl
    {
        public static AppList self = null;

        public AppList()
        {
            InitializeComponent();
            self = this;
            Loaded += delegate { ShowLayout(); };
        }

        /// <summary>依目前的版面設定決定排列方式 (設定在建構之後才讀入)</summary>
        private void ShowLayout()
        {
            bool isNew = MainContent.MainWindowPostfix == "4" || MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2";
            scrollViewer_wrap.Visibility = isNew ? Visibility.Visible : Visibility.Collapsed;
            scrollViewer_list.Visibility = isNew ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>加入 (已在時不重複)</summary>
        public void AddAppListItem(AppListItem item)
        {
            if (!wrapPanel.Children.Contains(item))
            {
                // A WPF element can have only one parent panel, so it is taken out of its current
                // one first; otherwise Add would throw.
                if (item.Parent is Panel)
                    ((Panel)item.Parent).Children.Remove(item);
                wrapPanel.Children.Add(item);
            }
        }

        public void RemoveAppListItem(string appId)
        {
            // ToList snapshots the matches before removing, and every item with that ID goes, not
            // just the first.
            foreach (AppListItem item in wrapPanel.Children.OfType<AppListItem>().Where(o => o.appId == appId).ToList())
                wrapPanel.Children.Remove(item);
        }
    }
}
