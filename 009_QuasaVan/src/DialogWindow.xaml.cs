using System.Windows;

namespace QuasaVan
{
    /// <summary>
    /// The trading library's message box: a text, an optional check box and Yes/No buttons; DialogResult tells
    /// which button closed it. A closable box (true) may also be closed from its title bar, as the callers that
    /// hide both buttons for a plain notice need; otherwise one of the buttons must answer it.
    /// </summary>
    public partial class DialogWindow : Window
    {
        private readonly bool closable;

        public DialogWindow(bool closable)
        {
            InitializeComponent();
            this.closable = closable;
            Closing += (s, e) => e.Cancel = !this.closable && DialogResult == null;
        }

        /// <summary>
        /// A box for a numbered message of the running app: its text is the resource "DialogWindow.k&lt;code&gt;",
        /// in which {0} stands for app and {1} for param.
        /// </summary>
        public DialogWindow(int code, bool closable, string app = "", string param = "") : this(closable)
        {
            txtBlock1.Text = I4Framework.Func.GetResource("DialogWindow.k" + code, "").ToString().Replace("{0}", app).Replace("{1}", param);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
