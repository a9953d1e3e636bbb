using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// A settings page the launcher shows (MainContent.marketConvertSetting), whose settings no file holds:
    /// an empty page; Reload has nothing to read.
    /// </summary>
    public class MarketConvertSetting : UserControl
    {
        public void Reload()
        {
        }
    }
}
