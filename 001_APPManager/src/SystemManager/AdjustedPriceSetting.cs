using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// A settings page the launcher shows (MainContent.adjustedPriceSetting), whose settings no file holds:
    /// an empty page.
    /// </summary>
    public class AdjustedPriceSetting : UserControl
    {
    }
}
