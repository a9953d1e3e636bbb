using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();

            // Resource text may carry a literal backslash-n pair, which is turned into a real line
            // break here.
            txtBlock1.Text = Func.GetResource("NewOrderBox.k30", "Confirm to use stop loss / stop profit order?").ToString().Replace(@"\n", Environment.NewLine);
            checkBox.Content = Func.GetResource("NewOrderBox.k31", "Don't show this message next time").ToString();

            this.btn_ok.Click += btn_ok_Click;
            this.btn_no.Click += btn_no_Click;


        }

        /// <summary>
        /// The ticket's message box: the callers set its text. Like QuasaVan.DialogWindow, a closable box
        /// (true) may also be closed from its title bar; otherwise one of the buttons must answer it.
        /// </summary>
        public DialogWindow(bool closable) : this()
        {
            Closing += (s, e) => e.Cancel = !closable && DialogResult == null;
        }

        void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog; choosing No never
            // stores the preference.
            base.DialogResult = false;
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The preference is stored only when the box is visible, ticked and the user confirms
            // with Yes.
            if (checkBox.Visibility == Visibility.Visible)
                if (checkBox.IsChecked == true)
                    Func.SetAppCommonProperty("DontShowStopLossProfitOrderAlert","1",false);
            base.DialogResult = true;

        }
    }
}
