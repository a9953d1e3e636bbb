/*
 * Lists the account groups and swaps in one shared TradeAccountGroupModify page when a group is
 * opened or added. ShowModifyPage loads the chosen item into that page, then puts it where this
 * page was shown: the all-settings window's Context first, else a Border or ContentControl parent.
 * Delete and Done switch every row between delete mode and normal mode, changing the cursor, the
 * arrows and the delete images.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Account groups (page10): one TradeAccountGroupItem per group, filled by
    /// TradeAccount.TradeAccountAPI_OnGroupAccountUpdate (default groups first, then the user's).
    /// A row opens TradeAccountGroupModify in the place this page is shown; Add opens it for a
    /// new group. In delete mode the user's groups show image_delete.
    /// </summary>
    public partial class TradeAccountGroup : UserControl
    {
        public static TradeAccountGroup self = null;
        /// <summary>
        /// Static, so every open of a group reuses one modify page, and each call overwrites its
        /// state.
        /// </summary>
        private static TradeAccountGroupModify modifyPage = null;

        public TradeAccountGroup()
        {
            InitializeComponent();
            self = this;
        }

        /// <summary>Shows the group's members (read-only for a default group) in this page's place.</summary>
        public void ShowModifyPage(TradeAccountGroupItem item)
        {
            try
            {
                if (modifyPage == null)
                {
                    modifyPage = new TradeAccountGroupModify();
                }
                modifyPage.groupItem = item;
                // userAdd is static on TradeAccountGroupModify, so it holds the value of the item
                // opened last.
                TradeAccountGroupModify.userAdd = item.userAdd;
                modifyPage.UpdateAccountInfo();

                // The all-settings window is used only when its Context shows this page. With no
                // matching host, the modify page is filled but not shown.
                if (MainContent.allSettingWin != null && MainContent.allSettingWin.Context.Content == this)
                {
                    MainContent.allSettingWin.Context.Content = modifyPage;
                }
                else if (Parent is Border)
                {
                    ((Border)Parent).Child = modifyPage;
                }
                else if (Parent is ContentControl)
                {
                    ((ContentControl)Parent).Content = modifyPage;
                }
            }
            catch (Exception ex)
            {
                // On any failure the message and stack trace are logged, and the group list stays
                // in place.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            // A new group starts with an empty name and userAdd 1, so it is handled as one of the
            // user's groups.
            TradeAccountGroupItem item = new TradeAccountGroupItem();
            item.groupName = "";
            item.userAdd = 1;
            ShowModifyPage(item);
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            btn_add.Visibility = Visibility.Collapsed;
            btn_delete.Visibility = Visibility.Collapsed;
            btn_done.Visibility = Visibility.Visible;
            // The cast requires stackPanel to hold only TradeAccountGroupItem rows.
            foreach (TradeAccountGroupItem item in stackPanel.Children)
            {
                item.grid.Cursor = Cursors.Arrow;
                item.image_arrow.Visibility = Visibility.Collapsed;
                if (item.userAdd == 1)
                {
                    item.image_delete.Visibility = Visibility.Visible;
                }
            }
        }

        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            btn_add.Visibility = Visibility.Visible;
            btn_delete.Visibility = Visibility.Visible;
            btn_done.Visibility = Visibility.Collapsed;
            foreach (TradeAccountGroupItem item in stackPanel.Children)
            {
                item.grid.Cursor = Cursors.Hand;
                item.image_arrow.Visibility = Visibility.Visible;
                // Done hides every delete image, and sets the hand cursor and arrow on every row,
                // default groups included.
                item.image_delete.Visibility = Visibility.Collapsed;
            }
        }
    }
}
