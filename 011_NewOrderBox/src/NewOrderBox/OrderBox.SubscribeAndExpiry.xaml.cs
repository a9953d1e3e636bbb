/*
 * Subscribes the order's symbol and its underlying to quote data, plus greeks for the symbol, and
 * shows or hides an expiry warning in the order box's message grid. The warning panel
 * stackPanel_msg1 shares grid_msg with stackPanel_msg2, so hiding the warning collapses the grid
 * only when the other panel is already collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TCQuoteWrapperAPILib;
using QuasaVan;
using Microsoft.Win32;
using Newtonsoft.Json;
using I4Framework;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json.Linq;
using System.Timers;
namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的逻辑混合
    /// </summary>
    public partial class OrderBox : UserControl
    {
        public static int combobox_slice_selectindex = 0;
        private static int m_tick = 0;
        public static int diff_servertime = 0;
        public static string server_date = "";
        public static int capacity = 512;
        /// <summary>
        /// Requests quotes and then greeks for the order symbol; each return string is only written
        /// to the log.
        /// </summary>
        private void SubscribeSymbol()
        {

            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubSymbol:" + orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubGreeks:" + orderData.Symbol);
            string result = Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubSymbol ret=" + result);
            string ret = Quote.SubGreeks(QuoteAPI, orderData.Symbol, "");
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubGreeks ret=" + ret);
        }
        private void SubscribeUnderlying()
        {
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubSymbolUnderlying:" + symbol_underlying);
            string result = Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "SubSymbol Underlying ret=" + result);
        }
        /// <summary>
        /// Fills the warning from m_end_date, m_symbol and m_left_day after making the grid and
        /// panel visible.
        /// </summary>
        private void ShowExpiryWarning()
        {
            grid_msg.Visibility = Visibility.Visible;
            stackPanel_msg1.Visibility = Visibility.Visible;
            text_endDate.Text = m_end_date;
            //期货合约临近到期日   
            if (m_symbol.StartsWith("TC.F."))
            {
                text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
            }
            else if (m_symbol.StartsWith("TC.O."))
            {
                text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString(); //期权合约临近到期日
            }
            // With m_left_day of 3 this gives "(3", then the localized days text, then ")".
            text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";//day to end
            Func.SystemLogger(Define.LogStatus.LOG_INFO, this, "m_left_day <= mIn_left_day Symbol = " + orderData.Symbol + " EndDate = " + this.text_leftday.Text);
        }
        private void HideExpiryWarning()
        {
            // Collapsing grid_msg while stackPanel_msg2 is visible would also hide that message,
            // so the grid stays visible then.
            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                grid_msg.Visibility = Visibility.Collapsed;
            }
            stackPanel_msg1.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// Performs the same steps as HideExpiryWarning.
        /// </summary>
        private void CloseExpiryWarning()
        {
            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                grid_msg.Visibility = Visibility.Collapsed;
            }
            stackPanel_msg1.Visibility = Visibility.Collapsed;
        }
       


    }
}
