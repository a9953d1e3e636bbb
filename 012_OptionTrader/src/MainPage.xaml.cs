using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace OptionTrader
{
    /// <summary>
    /// The option page: the component the host shows for the app (AppFiles\OptionTrader\Host.exe.config). At
    /// its first showing it tells the start-up notice (StartupAlertWindow) unless that was turned off
    /// (ShowStartupAlertWindnow "0"); its buttons open the order queries, the lock report and the auto exercise.
    /// </summary>
    public partial class MainPage : UserControl
    {
        private bool alertShown;

        public MainPage()
        {
            InitializeComponent();
            Loaded += MainPage_Loaded;
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (alertShown)
                return;
            alertShown = true;
            if (Func.GetAppCommonProperty("ShowStartupAlertWindnow", "1").ToString() != "0")
                new StartupAlertWindow { Owner = Application.Current.MainWindow }.Show();
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            new QueryWindow().Show();
        }

        private void btn_lockReport_Click(object sender, RoutedEventArgs e)
        {
            new LockReportWindow().Show();
        }

        private void btn_autoExercise_Click(object sender, RoutedEventArgs e)
        {
            new AutoExerciseWindow().Show();
        }
    }
}
