/*
 * A popup whose content is swapped at run time. When it closes, it re-checks the parent's draw
 * button for line type 7 and stops staying open for type 2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TechTrader
{
    /// <summary>
    /// myPopup.xaml 的互動邏輯
    /// </summary>
    public partial class myPopup : Popup
    {
        /// <summary>
        /// -1 means no type has been set. When it is 2, closing turns off StaysOpen.
        /// </summary>
        public int m_type = -1;
        public int m_linetype;
        public UserControl1 m_parent;
        
        
        public myPopup()
        {
            InitializeComponent();
            Closed += myPopup_Closed;
        }

        private void myPopup_Closed(object sender, System.EventArgs e)
        {
            // m_parent must be set before a popup with line type 7 closes.
            if (m_linetype == 7)
            {
                m_parent.btn_draw.IsChecked = true;
            }
            if (m_type == 2)
            {
                this.StaysOpen = false;
            }
        }

        /// <summary>
        /// Replaces whatever main_grid holds with uc, so the popup shows one element at a time.
        /// </summary>
        public void changeContent(UIElement uc)
        {
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }
    }
}
