using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// A settings page the launcher shows (MainContent.generalSetting), whose settings no file holds:
    /// an empty page.
    /// </summary>
    public class GeneralSetting : UserControl
    {
    }
}
