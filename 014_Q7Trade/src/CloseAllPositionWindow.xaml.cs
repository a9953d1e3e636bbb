using System.Windows;

namespace Q7_Trade
{
    /// <summary>
    /// Asks how to close a position row: at market (price_type 0), at the bid or ask (1), or at the
    /// last price moved by a number of ticks (2, tick). OK closes with DialogResult true.
    /// </summary>
    public partial class CloseAllPositionWindow : Window
    {
        public int price_type = 0;
        public int tick = 0;

        public CloseAllPositionWindow(PositionData pdata)
        {
            InitializeComponent();
            if (pdata != null)
                text_symbol.Text = pdata.Account + "  " + pdata.Product;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            price_type = radio_bidask.IsChecked == true ? 1 : radio_last.IsChecked == true ? 2 : 0;
            tick = updown_tick.Value ?? 0;
            DialogResult = true;
        }
    }
}
