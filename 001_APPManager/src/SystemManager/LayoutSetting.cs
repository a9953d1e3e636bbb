using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The layout settings page of LayoutSettingWindow. Loading a layout from the launcher's
    /// layout menu goes through it while it exists: the workspace runs the layout's apps.
    /// </summary>
    public class LayoutSetting : UserControl
    {
        public static LayoutSetting self = null;

        public LayoutSetting()
        {
            self = this;
        }

        public void LoadLayout(string layoutName)
        {
            WorkSpace.self.LoadLayout(layoutName);
        }
    }
}
