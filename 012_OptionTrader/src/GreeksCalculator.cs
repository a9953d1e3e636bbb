using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using static I4Framework.Func;
using Xceed.Wpf.Toolkit;
using CommonControl;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for GreeksCalculator.xaml
    /// </summary>
    public partial class GreeksCalculator : UserControl
    {
        /// <summary>
        /// Holds the calculator's state for this panel; each control instance gets its own copy.
        /// </summary>
        GreeksData greeksData = new GreeksData();

        public GreeksCalculator()
        {
            // Must run first so the named controls from the XAML exist before any code touches
            // them.
            InitializeComponent();
        }
    }
}
