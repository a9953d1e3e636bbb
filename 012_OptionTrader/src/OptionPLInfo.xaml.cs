/*
 * A user control whose XAML bindings read one static InfoData object, which each instance sets as
 * its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OptionTrader
{
    /// <summary>
    /// OptionPLInfo.xaml ¿¡ ´ëÇÑ »ó¼ÓÀÚ¼³¸í
    /// </summary>
    public partial class OptionPLInfo : UserControl
    {
        /// <summary>
        /// Static, so all instances bind to this same object.
        /// </summary>
        public static InfoData infoData = new InfoData();

        public OptionPLInfo()
        {
            InitializeComponent();

            DataContext = infoData;
        }
    }
}
