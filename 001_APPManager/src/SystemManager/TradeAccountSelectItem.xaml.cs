/*
 * An account row of the group-modify list. The constructor shows exactly one of two multiplier
 * spinners, chosen by a global setting. The public fields must be set before the row loads,
 * because the texts are built from them only then. Each check box click asks the open
 * TradeAccountGroupModify page to refresh its check-all state.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One account of TradeAccountGroupModify: checked accounts join the group with their
    /// multiplier (whole numbers unless the setting MultiplierOnlyInteger is "0").
    /// </summary>
    public partial class TradeAccountSelectItem : UserControl
    {
        public string brokerID = "";
        public string account = "";
        public string accountName = "";
        public string accountType = "";
        public string inventorID = "";
        public string inventorName = "";
        public string status = "";

        public TradeAccountSelectItem()
        {
            InitializeComponent();
            // An unset value defaults to "1", which keeps the whole-number spinner. Any other
            // value, such as "0", keeps intUpDown_multiplier2 instead.
            if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
            {
                intUpDown_multiplier2.Visibility = Visibility.Collapsed;
            }
            else
            {
                intUpDown_multiplier.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            text1.Text = account + " (" + accountName + ")";
            // Shows inventorName, falling back to brokerID when the name is empty.
            text2.Text = inventorName == "" ? brokerID : inventorName;
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            if (TradeAccountGroupModify.self != null)
            {
                TradeAccountGroupModify.self.UpdateCheckAllStatus();
            }
        }
    }
}
