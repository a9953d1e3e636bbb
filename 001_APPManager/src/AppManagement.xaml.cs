/*
 * The installed-apps list: a StackPanel of AppListItemSmall rows, reached through the static self
 * that the latest constructed instance sets.
 */
using System.Linq;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>已安裝的應用程式 (每個一列：更新、刪除、取消下載)</summary>
    public partial class AppManagement : UserControl
    {
        public static AppManagement self = null;

        public AppManagement()
        {
            InitializeComponent();
            // Each new instance overwrites self, so callers always reach the most recently created
            // list.
            self = this;
        }

        public void AddItem(AppListItemSmall item)
        {
            // The Contains check keeps the same row from being added twice.
            if (!stackPanel.Children.Contains(item))
                stackPanel.Children.Add(item);
        }

        public void RemoveItem(AppListItemSmall item)
        {
            stackPanel.Children.Remove(item);
        }

        public AppListItemSmall GetCurrentAppListItemSmall(string appId)
        {
            // Returns null when no row has this appId.
            return stackPanel.Children.OfType<AppListItemSmall>().FirstOrDefault(o => o.appId == appId);
        }
    }
}
