using System.Windows;

namespace NewOrderBox
{
    /// <summary>
    /// The window MutilControl.ShowOrderBox opens around an OrderBox. However it closes, it leaves
    /// MutilControl's window list and its box drops its quote subscriptions, so a closed window is never reused.
    /// </summary>
    public partial class OrderBoxWindow : Window
    {
        public OrderBoxWindow()
        {
            InitializeComponent();
            Closed += (s, e) =>
            {
                OrderBox ob = Content as OrderBox;
                if (ob != null)
                {
                    ob.UnSubProduct();
                    ob.UnSubAll();
                }
                MutilControl.windowlist.RemoveAll(p => p.Item1 == this);
            };
        }

        /// <summary>Closes the window from the box (cancel, sent order, lock request).</summary>
        public void WindowClose()
        {
            MutilControl.RemoveWin(this);
        }
    }
}
