using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The connections of one quote group, shown in the place of the quote list (page4); for the
    /// Greeks group also the Greeks engine's state with start and stop. The back row returns to
    /// the list.
    /// </summary>
    public partial class QuoteInfoPageEX : UserControl
    {
        public static QuoteInfoPageEX self = null;
        /// <summary>1 while the Greeks engine runs (QuoteAdvAPI.GreekEngineStatus), else 0.</summary>
        public static int GreekEngineStatus = 0;
        public string group = "";

        public QuoteInfoPageEX()
        {
            InitializeComponent();
        }

        /// <summary>Shows the group in the host that holds page4 (a window's border or a content control).</summary>
        public static void Show(string group)
        {
            if (self == null)
            {
                self = new QuoteInfoPageEX();
            }
            self.group = group;
            self.UpdateAccountInfo();
            QuoteAccountEX page4 = MainContent.page4;
            if (page4.Parent is Border)
            {
                ((Border)page4.Parent).Child = self;
            }
            else if (page4.Parent is ContentControl)
            {
                ((ContentControl)page4.Parent).Content = self;
            }
        }

        public void UpdateAccountInfo()
        {
            text_title.Text = group;
            stackPanel.Children.Clear();
            foreach (QuoteListItemEX item in QuoteAccountEX.dict_quoteID_quoteListItem.Values.Where(o => o.group == group).ToList())
            {
                TextBlock row = new TextBlock();
                row.Margin = new Thickness(0, 2, 0, 2);
                row.Text = item.group == "Greeks" ? item.brokerGroupName + "  " + item.greeksID
                    : item.quotename + "  " + item.loginid + "  " + QuoteListGroupItemEX.StatusText(item.status);
                stackPanel.Children.Add(row);
            }
            stackPanel_engine.Visibility = group == "Greeks" ? Visibility.Visible : Visibility.Collapsed;
            if (group == "Greeks" && MainContent.QuoteAdvAPI != null)
            {
                GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
                text_engine.Text = GreekEngineStatus == 0 ? Func.GetResource("APPM.k30012", "Disabled").ToString() : Func.GetResource("APPM.k30011", "Enabled").ToString();
            }
        }

        private void btn_start_Click(object sender, RoutedEventArgs e)
        {
            QuoteAccountEX.self.StartGreeksEngine();
            UpdateAccountInfo();
        }

        private void btn_stop_Click(object sender, RoutedEventArgs e)
        {
            QuoteAccountEX.self.StopGreeksEngine();
            UpdateAccountInfo();
        }

        private void back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Parent is Border)
            {
                ((Border)Parent).Child = MainContent.page4;
            }
            else if (Parent is ContentControl)
            {
                ((ContentControl)Parent).Content = MainContent.page4;
            }
        }
    }
}
