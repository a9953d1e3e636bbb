/*
 * Sets up a window owned by the application's main window, using that window's icon and a
 * background brush looked up under "DataGridBG".
 */
using I4Framework;
using System.Windows;
using System.Windows.Media;

namespace OptionTrader
{
    /// <summary>
    /// AutoExerciseWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AutoExerciseWindow : Window
    {
        public AutoExerciseWindow()
        {
            InitializeComponent();

            // With the main window as owner, this window stays above it and closes with it.
            Owner = Application.Current.MainWindow;
            Icon = Application.Current.MainWindow.Icon;

            // The as cast leaves Background null if the resource is not a SolidColorBrush.
            this.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
        }
    }
}
