/*
 * Popup that holds one swappable user control at a time inside main_grid, with an m_type marker
 * that starts at -1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TechLine.Container
{
    /// <summary>
    /// mypopup.xaml 的互動邏輯
    /// </summary>
    public partial class myPopup : Popup
    {
        public int m_type = -1;
        public myPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing before adding keeps only the new control in the grid.
        /// </summary>
        public void changeContent(UserControl uc)
        {
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }

        public void TC_Clear()
        {
            main_grid.Children.Clear();
        }
    }
}
