/*
 * Confirms a restart after a culture change. OK launches a new hidden process of the running
 * application's assembly and then shuts the current application down. Cancel only closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using System.Diagnostics;

namespace LangChanger
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The new instance must be started before Shutdown is called, because the current
            // process ends after Shutdown.
            System.Diagnostics.Process.Start(new ProcessStartInfo()
            {
                FileName = Application.ResourceAssembly.Location,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            Application.Current.Shutdown();
        }
    }
}
