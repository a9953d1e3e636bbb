/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

using TechApp;
using TechLine;


namespace TechTrader
{
	public partial class TechListControl : UserControl
	{
        public TechListControl()
        {
            // Skipping this call leaves the XAML content unloaded.
            this.InitializeComponent();
        }
    }
}
