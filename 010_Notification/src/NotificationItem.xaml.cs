/*
 * A single notification entry whose clear button removes it from the stackPanel of the
 * UserControl2 instance held in the static self field, when one exists.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Notification
{
    public partial class NotificationItem : UserControl
    {
        public NotificationItem()
        {
            InitializeComponent();

            btn_clear.Click += new RoutedEventHandler(btn_clear_Click);
        }

        void btn_clear_Click(object sender, RoutedEventArgs e)
        {
            if (UserControl2.self != null)
            {
                UserControl2.self.stackPanel.Children.Remove(this);
            }
        }
    }
}
