using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Picks a product by keyword (QuoteAPI.SymbolLookup) and hands it on as "symbol,name": the
    /// window made with 1 (self, risk settings) sends message APPM_AddRiskProduct, the one made
    /// with 2 (self2, position rollover, futures only) APPM_AddPositionTransferProduct. Each is
    /// made once and hidden on close, so the callers show it again.
    /// </summary>
    public partial class RiskSettingProductSelectWindow : Window
    {
        public static RiskSettingProductSelectWindow self = null;
        public static RiskSettingProductSelectWindow self2 = null;
        public Window parent_win = null;
        /// <summary>What the caller lists (0 any product, 2 tradable ones); the core's products are all tradable.</summary>
        public int m_type = 0;
        private readonly int m_window;

        public RiskSettingProductSelectWindow(int window)
        {
            InitializeComponent();
            m_window = window;
            if (window == 2)
                self2 = this;
            else
                self = this;
            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            Closing += RiskSettingProductSelectWindow_Closing;
        }

        private void RiskSettingProductSelectWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void textBox_keyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            listBox.Items.Clear();
            if (MainContent.QuoteAPI == null || textBox_keyword.Text.Trim() == "")
                return;
            foreach (string row in MainContent.QuoteAPI.SymbolLookup(0, textBox_keyword.Text.Trim()).Split('|'))
            {
                string[] fields = row.Split(',');
                if (fields.Length < 2 || (m_window == 2 && !fields[0].StartsWith("TC.F.")))
                    continue;
                listBox.Items.Add(new ListBoxItem { Content = fields[0] + "  " + fields[1], Tag = fields[0] + "," + fields[1] });
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listBox.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            Hide();
            Func.SendMessage(this, Define.MessageType.MESSAGE_TYPE_INTERNAL_USE, item.Tag.ToString(), m_window == 2 ? "APPM_AddPositionTransferProduct" : "APPM_AddRiskProduct");
        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btn_ok_Click(sender, e);
        }
    }
}
