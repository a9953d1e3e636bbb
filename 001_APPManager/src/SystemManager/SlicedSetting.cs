using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// A settings page the launcher shows (MainContent.slicedSetting): an empty page that edits no file (the
    /// sliced and iceberg settings are the shipped SlicedSetting_default.ini / IcebergSetting_default.ini).
    /// </summary>
    public class SlicedSetting : UserControl
    {
        public void Reload()
        {
        }
    }
}
