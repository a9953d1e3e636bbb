/*
 * Lets the user pick a culture from a combo box. A selection saves the chosen item's Tag as the
 * "AppCulture" permanent value and then shows Window1 as a modal dialog over the main window. The
 * control hides itself once loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace LangChanger
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }

        private void combobox_lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string activeCultureId = (combobox_lang.SelectedItem as ComboBoxItem).Tag.ToString();
            Func.SetAppPermanentData("AppCulture", activeCultureId);
            Window1 notice = new Window1()
            {
                Owner = Prop.MainWindow
            };
            // ShowDialog blocks here until Window1 closes.
            notice.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
