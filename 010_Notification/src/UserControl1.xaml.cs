/*
 * Toggles the NotificationBox panel on the main window and counts the messages that arrive while
 * it is hidden. On load it looks up the element named NotificationBox in the main window and
 * registers that name in this control's name scope. A SystemNotification message raises the count
 * and switches the button to the red style, but only while the panel's opacity is 0. Opening the
 * panel resets the count and switches the button to the yellow style. The tooltip shows the count
 * by putting it in place of [count] in a resource string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Notification
{
    public partial class UserControl1 : UserControl
    {
        private UserControl messageBox;
        /// <summary>
        /// Number of messages received while the panel was hidden; it goes back to 0 each time the
        /// panel is shown.
        /// </summary>
        private int msg_count;

        public UserControl1()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(UserControl1_Loaded);

            btn_showNotification.Click += new RoutedEventHandler(btn_showNotification_Click);
            I4Framework.Func.RegisterMessage(this, "SystemNotification", false);

            // msg_count is still 0 here, so the first tooltip always reports zero messages.
            this.ToolTip = I4Framework.Func.GetResource("Notification.k01", "You got [count] messages").ToString().Replace("[count]", msg_count.ToString());
        }

        void btn_showNotification_Click(object sender, RoutedEventArgs e)
        {
            // Null until Loaded finds a UserControl named NotificationBox, so clicks before that
            // do nothing.
            if (messageBox == null)
                return;

            // Opacity serves as the open/closed state: only exactly 0 counts as hidden, so a value
            // partway through a fade triggers a hide.
            if (messageBox.Opacity == 0)
            {
                ShowMessageBox();
            }
            else
            {
                HideMessageBox();
            }

            // Runs after ShowMessageBox has zeroed the count, so opening the panel makes the
            // tooltip report 0.
            this.ToolTip = I4Framework.Func.GetResource("Notification.k01", "You got [count] messages").ToString().Replace("[count]", msg_count.ToString());
        }

        void ShowMessageBox()
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.From = 0;
            anim.To = 1;
            anim.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            Storyboard.SetTargetName(anim, messageBox.Name);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UserControl.OpacityProperty));

            Storyboard sb = new Storyboard();
            sb.Children.Add(anim);

            // Clicks reach the box only after the 0.1 s fade-in ends; HideMessageBox turns hit
            // testing off again when its fade-out ends.
            sb.Completed += (s, ev) =>
                {
                    messageBox.IsHitTestVisible = true;
                };

            I4Framework.Prop.MainWindow.BeginStoryboard(sb);

            btn_showNotification.Style = I4Framework.Func.GetResource("NotificationButton_Yellow", null) as Style;

            msg_count = 0;
        }

        void HideMessageBox()
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.From = 1;
            anim.To = 0;
            anim.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            Storyboard.SetTargetName(anim, messageBox.Name);
            Storyboard.SetTargetProperty(anim, new PropertyPath(UserControl.OpacityProperty));

            Storyboard sb = new Storyboard();
            sb.Children.Add(anim);

            sb.Completed += (s, ev) =>
            {
                messageBox.IsHitTestVisible = false;
            };

            I4Framework.Prop.MainWindow.BeginStoryboard(sb);
        }

        void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            messageBox = I4Framework.Prop.MainWindow.FindName("NotificationBox") as UserControl;
            this.RegisterName(messageBox.Name, messageBox);
            I4Framework.Func.RegisterMessage(this, "SystemNotification", false);
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Messages that arrive while the panel is open are not counted. Any exception
                // here, such as a null Group or a null messageBox before Loaded, is swallowed.
                if (Group.ToString() == "SystemNotification" && messageBox.Opacity == 0)
                {
                    msg_count++;
                    btn_showNotification.Style = I4Framework.Func.GetResource("NotificationButton_Red", null) as Style;
                    this.ToolTip = I4Framework.Func.GetResource("Notification.k01", "You got [count] messages").ToString().Replace("[count]", msg_count.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
