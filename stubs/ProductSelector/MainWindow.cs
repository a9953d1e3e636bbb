// Stand-in for the outside symbol picker (ProductSelector), not the picker itself: a window listing the
// trading-core stand-in's instruments (rows "symbol,name"), filtered by the text typed above the list. Choosing one
// (double-click, Enter or OK) sends string[] { symbol, name } on the message group "OrderBox_FindSymbol",
// which the charts' command bars hear, and closes the window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TradingCore;

namespace ProductSelector
{
    public class MainWindow : Window
    {
        /// <summary>The group the chosen symbol is sent on.</summary>
        public const string FindSymbolGroup = "OrderBox_FindSymbol";

        private readonly TextBox keyword = new TextBox();
        private readonly ListBox list = new ListBox();

        public MainWindow(string text)
        {
            Title = "Symbol";
            Width = 360;
            Height = 420;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 75, HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel.SetDock(keyword, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            DockPanel panel = new DockPanel { Margin = new Thickness(6) };
            panel.Children.Add(keyword);
            panel.Children.Add(ok);
            panel.Children.Add(list);
            Content = panel;

            keyword.TextChanged += (s, e) => Fill();
            list.MouseDoubleClick += (s, e) => Choose();
            ok.Click += (s, e) => Choose();
            keyword.Text = text ?? "";
            Fill();
            Loaded += (s, e) => Keyboard.Focus(keyword);
        }

        /// <summary>
        /// Opens the picker over owner with the keyword typed in: modal waits until it is closed. selectMode 1
        /// picks one symbol (the only mode the callers use).
        /// </summary>
        public static void ShowWindow(int selectMode, string text, Window owner, bool modal)
        {
            MainWindow window = new MainWindow(text);
            if (owner != null && owner.IsLoaded)
                window.Owner = owner;
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }

        private void Fill()
        {
            list.Items.Clear();
            foreach (string row in Core.Lookup(keyword.Text.Trim()))
                list.Items.Add(row);
            if (list.Items.Count > 0)
                list.SelectedIndex = 0;
        }

        private void Choose()
        {
            string row = list.SelectedItem as string;
            if (row == null)
                return;
            int comma = row.IndexOf(',');
            Func.SendMessage(this, Define.MessageType.Command, new[] { row.Substring(0, comma), row.Substring(comma + 1) }, FindSymbolGroup);
            Close();
        }
    }
}
