/*
 * Builds one row per broker group. UpdateInfo fills the three text columns from the first
 * connection in the dictionary. StatusText turns a connection status number into a label, and
 * QuoteInfoPageEX uses it too. A click passes the quote group, not the broker group, to
 * QuoteInfoPageEX.Show.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One broker group of a quote group: its connections by broker group name. A click opens
    /// QuoteInfoPageEX for the group.
    /// </summary>
    public partial class QuoteListGroupItemEX : UserControl
    {
        public string group = "";
        public string brokerGroup = "";
        public Dictionary<string, QuoteListItemEX> dict_brokerGruopName_quoteListItem = new Dictionary<string, QuoteListItemEX>();

        public QuoteListGroupItemEX(string group, string brokerGroup)
        {
            InitializeComponent();
            this.group = group;
            this.brokerGroup = brokerGroup;
        }

        /// <summary>
        /// Any status other than 1 or 2, such as 0 or 3, falls to the Disconnected label.
        /// </summary>
        public static string StatusText(int status)
        {
            switch (status)
            {
                case 1: return Func.GetResource("SM.k143", "Connected").ToString();
                case 2: return Func.GetResource("SM.k145", "Connecting").ToString();
                default: return Func.GetResource("SM.k144", "Disconnected").ToString();
            }
        }

        public void UpdateInfo()
        {
            // Only the first entry is shown, and with an empty dictionary both data columns stay
            // blank. A Greeks connection shows its greeksID where the others show a status.
            QuoteListItemEX item = dict_brokerGruopName_quoteListItem.Values.FirstOrDefault();
            text1.Text = brokerGroup;
            text2.Text = item == null ? "" : item.loginid;
            text3.Text = item == null ? "" : item.group == "Greeks" ? item.greeksID : StatusText(item.status);
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QuoteInfoPageEX.Show(group);
        }
    }
}
