/*
 * Shows the margin rows from the shared AccountManager.marginDataList in a grid, limited to the
 * currently selected account. On first load it wraps the list in a collection view with an account
 * filter, and two framework messages keep that view current: an account change reapplies the
 * filter and a refresh-data message re-runs it. The refresh button asks for fresh margin data for
 * the selected account by sending a query message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using I4Framework;

namespace Q7_Trade
{
    /// <summary>
    /// CompactMargin.xaml 的互動邏輯
    /// </summary>
    public partial class CompactMargin : System.Windows.Controls.UserControl
    {
        #region Declare Variable

        /// <summary>
        /// Stays null until the first Loaded event, and SetFilter and the refresh message do
        /// nothing before then.
        /// </summary>
        private ListCollectionView view;

        #endregion

        #region Initialize Code 

        public CompactMargin()
        {
            InitializeComponent();

            I4Framework.Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            I4Framework.Func.RegisterMessage(this, "KeyTrader_Margin_RefreshData", false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the control re-enters the visual tree, so this check
                // builds the view and binds the grid only once.
                if (view == null)
                {
                    // The cast requires the list to implement IList; if it doesn't, the
                    // InvalidCastException is caught and logged below.
                    view = new ListCollectionView((IList)AccountManager.marginDataList);
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();

                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetFilter()
        {
            if (view != null)
            {
                // Rows pass only when they are MarginData and their Account string equals the
                // selected account exactly; with "A01" selected, a row for "A02" is hidden.
                view.Filter = item =>
                    {
                        MarginData md;

                        if ((md = item as MarginData) != null)
                        {
                            if (AccountManager.strSelectedAccount == md.Account)
                                return true;
                        }
                        return false;
                    };
                view.Refresh();

                // Clears any cell selection, which could still point at rows the new filter has
                // just hidden.
                myDataGrid.UnselectAllCells();
            }
        }

        #endregion

        #region Framework Function

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Group is converted with ToString, so a null Group would throw here.
            if (Group.ToString() == "KeyTrader_ChangeAccount")
            {
                SetFilter();
            }
            else if (Group.ToString() == "KeyTrader_Margin_RefreshData")
            {
                if (view != null)
                {
                    // Re-evaluates the existing filter against the list's current contents without
                    // replacing it.
                    view.Refresh();
                }
            }
        }

        #endregion

        #region Event Handler

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The selected account travels as the message data, so the query covers only that
            // account.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ShareMemory, AccountManager.strSelectedAccount, "KeyTrader_QueryMarginData");
        }

        #endregion
    }
}
