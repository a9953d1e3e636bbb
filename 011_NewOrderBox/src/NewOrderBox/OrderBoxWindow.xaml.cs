using System.Windows;
using I4Framework;

namespace NewOrderBox
{
    /// <summary>
    /// The window MutilControl.ShowOrderBox opens around an OrderBox. However it closes, it leaves
    /// MutilControl's window list and its box drops its quote subscriptions and messages, so a closed window is
    /// never reused.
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
                    foreach (string group in new[] { "NewOrderBox_ChangeSymbol", "NewOrderBox_ChangeAccount", "NewOrderBox_OnAccountUpdate", "NewOrderBox_UpdateEnableCoverQty" })
                        Func.UnRegisterMessage(ob, group);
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
