using CommonControl;
using I4Framework;
using System;
using System.Runtime.CompilerServices;
using static I4Framework.Func;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for LockReportWindow.xaml
    /// </summary>
    public partial class LockReportWindow : Window
    {
        public LockReportWindow()
        {
            InitializeComponent();
            // Owned by the main window, so it stays above it, minimizes with it and closes when it
            // closes.
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            // The as cast gives null if the resource is missing or not a SolidColorBrush.
            this.Background = Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
        }
    }
}
