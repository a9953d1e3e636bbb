/*
 * A tile for one account group in the TradeAccountGroup page. A click on the tile asks the open
 * TradeAccountGroup page to show its modify page for this tile, but only while the tile's delete
 * icon is hidden. A click on the delete icon asks the trade API to remove the group by its name,
 * and logs either the call or the exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One account group of TradeAccountGroup. userAdd 1 marks a group the user made (editable
    /// and deletable); 0 a default group of the trading core.
    /// </summary>
    public partial class TradeAccountGroupItem : UserControl
    {
        private string _groupName = "";
        public int userAdd = 0;

        public string groupName
        {
            get { return _groupName; }
            set
            {
                // The field and the shown text are set together, so the name removed at delete
                // time is the name the user sees.
                _groupName = value;
                text1.Text = value;
            }
        }

        public TradeAccountGroupItem()
        {
            InitializeComponent();
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no TradeAccountGroup page open, the click does nothing.
            if (image_delete.Visibility != Visibility.Visible && TradeAccountGroup.self != null)
            {
                TradeAccountGroup.self.ShowModifyPage(this);
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A failed removal is only logged. The tile stays in place either way, since this
            // handler never touches the list.
            try
            {
                MainContent.TradeAccountAPI.RemoveGroupAccount(groupName);
                Func.SystemLogger(Define.LogStatus.INFO, this, "TradeAccountAPI.RemoveGroupAccount GroupName=" + groupName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
