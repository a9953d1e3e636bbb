/*
 * Keeps the list of notifications. Each SystemNotification message becomes a NotificationItem
 * stamped with the current time as HH:mm and inserted at the top of stackPanel, so the newest
 * entry comes first. The constructor stores the instance in the static self field, which
 * NotificationItem and the context menu use to reach the panel, so the most recently constructed
 * instance is the one they reach. The context menu has one item that clears every entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Notification
{
    public partial class UserControl2 : UserControl
    {
        public static UserControl2 self;

        public UserControl2()
        {
            InitializeComponent();

            self = this;
            this.Loaded += new RoutedEventHandler(UserControl2_Loaded);
            I4Framework.Func.RegisterMessage(this, "SystemNotification", false);

            this.ContextMenu = CreateContextMenu();
        }

        void UserControl2_Loaded(object sender, RoutedEventArgs e)
        {
        }

        ContextMenu CreateContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem item = new MenuItem();

            item.Header = I4Framework.Func.GetResource("Notification.k02", "Clear all message").ToString();
            item.Click += new RoutedEventHandler(item_Click);

            cMenu.Items.Add(item);

            return cMenu;
        }

        void item_Click(object sender, RoutedEventArgs e)
        {
            if (self != null)
            {
                self.stackPanel.Children.Clear();
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "SystemNotification")
                {
                    // MsgData must be a List<string> holding the title at index 0 and the message
                    // at index 1. A wrong type or a list with fewer than two elements throws, and
                    // the exception is logged with its stack trace instead of being rethrown.
                    List<string> MsgList = (List<string>)MsgData;

                    NotificationItem item = new NotificationItem();

                    item.text_title.Text = MsgList[0];
                    item.text_msg.Text = MsgList[1];
                    item.text_time.Text = string.Format("{0:HH:mm}", DateTime.Now);

                    stackPanel.Children.Insert(0, item);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Log, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
