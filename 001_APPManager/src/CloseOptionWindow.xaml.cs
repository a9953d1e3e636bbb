/*
 * A dialog whose OK button sets DialogResult to true; closing it any other way does not return
 * true.
 */
using System.Windows;

namespace APPManager
{
    /// <summary>關閉選項：縮到系統列或關閉系統，可記住選擇</summary>
    public partial class CloseOptionWindow : Window
    {
        public CloseOptionWindow()
        {
            InitializeComponent();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
