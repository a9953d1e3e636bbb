using System.Windows;

namespace TechTrader
{
    /// <summary>
    /// The window the chart trader shows a panel in (the settings). Closing only hides it, so it can be
    /// shown again.
    /// </summary>
    public partial class myWindow : Window
    {
        public myWindow()
        {
            InitializeComponent();
            Closing += (s, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }

        /// <summary>Shows one panel at a time; the previous content is removed.</summary>
        public void changeContent(UIElement uc)
        {
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }
    }
}
