/*
 * Turns a tab item into one that can be focused by a hotkey. On load it splits its comma-separated
 * Tag into page, key and hotkey fields, appends the hotkey to the header and records it in
 * MainControl.mapTabHotkeys. The constructor registers it for the "KeyTrader_SystemKeyPressed"
 * message group, and a message whose key matches the hotkey focuses the tab and its content. That
 * hotkey, a click on the header, or the InitFocus option at load each send a FocusChange message
 * for the content UserControl, grouped by that control's hash code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace Q7Trader
{
    public class TabItemHotkey : System.Windows.Controls.TabItem
    {
        static TabItemHotkey()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabItemHotkey), new FrameworkPropertyMetadata(typeof(TabItemHotkey)));
		}

		private string tabKey = "";
        private string tabPage = "";
        private string tabHeader = "";
        private string tabHotkey = "";

        public TabItemHotkey()
		{
			this.Loaded += TabItemHotkey_Loaded;
			this.PreviewMouseLeftButtonDown += TabItemHotkey_PreviewMouseLeftButtonDown;
			//////////////////////////////////////////////
			Func.RegisterMessage(this, "KeyTrader_SystemKeyPressed", false);
		}

		private void TabItemHotkey_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                bool binitfocus = false;

				tabKey = this.Tag as string;
                // Tag is read as "page,key,hotkey[,InitFocus]", so "Order,OrderTab,F2" gives
                // tabPage "Order", tabKey "OrderTab" and tabHotkey "F2". With a single part, both
                // tabPage and tabKey keep the whole Tag. A null Tag throws here, and the exception
                // is caught and logged.
                var temp = tabKey.Split(',');
                if (temp.Length > 0)
                    tabPage = temp[0];
                if (temp.Length > 1)
                    tabKey = temp[1];
                if (temp.Length > 2)
						tabHotkey = temp[2];
                //////////////////////////////////////////////
                if (temp.Length > 3 && temp[3] == "InitFocus")
                    binitfocus = true;
				///////////////////////////////////////////////
				tabHeader = this.Header == null ? "" : this.Header as string;
				//////////////////////////////////////////////
				if(tabHotkey != "")         
					this.Header = string.Format("{0}({1})", tabHeader, tabHotkey);

				// Each loaded tab stores its hotkey under its key, overwriting any earlier entry
				// for the same key. A tab without a hotkey stores an empty string.
				MainControl.mapTabHotkeys[tabKey] = tabHotkey;

				if (binitfocus)
				{
					var userCtrl = this.Content as UserControl;
					if (userCtrl != null)
						Func.SendMessage(this, Define.MessageType.FocusChange, userCtrl, "KeyTrader_Focus" + userCtrl.GetHashCode());
				}
				//////////////////////////////////////////////
			}
			catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message +  Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "KeyTrader_SystemKeyPressed")
            {
                try
                {
                    //////////////////////////////////////////////
                    string key = "";
                    string packet = (MsgData == null) ? "" : MsgData as string;
                    // The key is the segment between the first and second colon, so "x:F2" yields
                    // "F2". A packet without a colon leaves key empty, which never matches because
                    // empty hotkeys are excluded.
                    var temp1 = packet.Split(':');
                    if (temp1.Length > 1)
                    {
                        key = temp1[1];
                    }
                    //////////////////////////////////////////////
                    if (tabHotkey != "" && key == tabHotkey)
                    {
                        try
                        {
							this.Focus();
							var userCtrl = this.Content as UserControl;
							if (userCtrl != null)
							{
								FocusManager.SetFocusedElement(Application.Current.MainWindow, userCtrl);
								Func.SendMessage(this, Define.MessageType.FocusChange, userCtrl, "KeyTrader_Focus" + userCtrl.GetHashCode());
							}
						}
						catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

		private void TabItemHotkey_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				//////////////////////////////////////////////////////////////
				var userCtrl = this.Content as UserControl;
				var mousePoint = e.GetPosition(userCtrl);
				// A press inside the content area, where both coordinates relative to the
				// UserControl are positive, returns early. Only presses on the header region,
				// above or to the left of the content, move focus.
				if( mousePoint.X > 0 && mousePoint.Y > 0)
				{
					return;
				}
				if (userCtrl != null)
				{
					FocusManager.SetFocusedElement(Application.Current.MainWindow, userCtrl);
					Func.SendMessage(this, Define.MessageType.FocusChange, userCtrl, "KeyTrader_Focus" + userCtrl.GetHashCode());
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
	}
}
