// The creator and keeper of the ladder windows: other parts open a ladder through ShowOrderBox;
// the host, started as the app FastOrderBox, shows this control, which opens the ladder of the account and symbol
// given as the app's parameter ("<BrokerID>-<Account>,<Symbol>", after the launcher's arguments).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace FastOrderBox
{
    public class MutilControl : UserControl
    {
        public static List<FastOrderBoxMainWindow> windowlist = new List<FastOrderBoxMainWindow>();

        public MutilControl()
        {
            Loaded += (s, e) =>
            {
                string[] args = Prop.CommandLineArguments;
                string[] param = args.Length > 4 ? args[4].Split(',') : new string[0];
                int dash = param.Length > 1 ? param[0].IndexOf('-') : -1;
                if (dash > 0 && windowlist.Count == 0)
                    ShowOrderBox(param[0].Substring(dash + 1), param[0].Substring(0, dash), param[1]);
            };
        }

        /// <summary>Opens a ladder of the account and symbol at the size last given to one (350 x 700 at first).</summary>
        public static FastOrderBoxMainWindow ShowOrderBox(string account, string brokerid, string symbol)
        {
            FastOrderBoxMainWindow win = new FastOrderBoxMainWindow();
            FOrderBox fob = new FOrderBox();
            fob.m_account = account;
            fob.m_brokerid = brokerid;
            fob.strSymbol = symbol;
            win.Content = fob;
            double size;
            win.Width = double.TryParse(Func.GetAppCommonProperty("FastOrderBox_Width", "350").ToString(), out size) ? size : 350;
            win.Height = double.TryParse(Func.GetAppCommonProperty("FastOrderBox_Height", "700").ToString(), out size) ? size : 700;
            windowlist.Add(win);
            win.Show();
            return win;
        }

        /// <summary>Forgets a closed ladder window; its ladder no longer hears the message groups.</summary>
        public static void RemoveWin(FastOrderBoxMainWindow win)
        {
            try
            {
                windowlist.Remove(win);
                FOrderBox fob = win.Content as FOrderBox;
                if (fob != null)
                    foreach (string group in FOrderBox.MessageGroups)
                        Func.UnRegisterMessage(fob, group);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MutilControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
