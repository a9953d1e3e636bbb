/*
 * Order box window that opens over the main window and takes its icon and a localized title.
 * Closing is cancelled and the window is only hidden, so the same instance can be shown again
 * later. It is centred on the screen when the main window is minimized or hidden, and otherwise on
 * the main window.
 */
using System;
using System.Windows;

namespace Q7_Trade
{
    /// <summary>
    /// OrderBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBoxWindow : Window
    {
        public OrderBoxWindow()
        {
            InitializeComponent();

            // Assumes Application.Current.MainWindow exists; if it is null this and the next lines
            // throw.
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            this.Title = I4Framework.Func.GetResource("KeyTrader.OrderBox.s10", "Order Box").ToString();

            this.Closing += new System.ComponentModel.CancelEventHandler(OrderBoxWindow_Closing);

            // Centring on a minimized or hidden owner would not place the window anywhere visible,
            // so both cases fall back to the screen centre.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
                if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
        }

        private void OrderBoxWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window object alive after Hide, so a later Show
            // reuses it instead of needing a new one.
            e.Cancel = true;
        }
    }
}
