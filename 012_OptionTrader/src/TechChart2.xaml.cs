/*
 * Hosts a technical chart control chosen by Common.IsM2. On first load it creates that control on
 * group "ChangeSymbol2", adds it to grid, and applies dark colours when the resource setting is
 * "Dark".
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// TechChart2.xaml 的互動邏輯
    /// </summary>
    public partial class TechChart2 : UserControl
    {
        /// <summary>
        /// Typed as UserControl because either of two chart types is stored; the dark-theme code
        /// casts back to reach SetViewProperty.
        /// </summary>
        private UserControl uc;

        public TechChart2()
        {
            InitializeComponent();
            Loaded += TechChart2_Loaded;
        }

        void TechChart2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creation is done only once per instance, even if Loaded fires again.
                if (uc == null)
                {
                    if (Common.IsM2)
                    {
                        uc = new TechApp.UserControl5("ChangeSymbol2", 0);
                    }
                    else
                    {
                        uc = new TechApp.UserControl4("ChangeSymbol2", 0);
                    }
                    uc.Tag = "1";
                    grid.Children.Add(uc);

                    // Other resource settings keep the control's own colours.
                    if (Common.strAppExtendedResources == "Dark")
                    {
                        TechApp.UserControl4 uc4;
                        TechApp.UserControl5 uc5;

                        // Only one cast can succeed, so exactly one set of properties is applied.
                        if ((uc4 = uc as TechApp.UserControl4) != null)
                        {
                            uc4.SetViewProperty("ChartBackground", "#181818");
                            uc4.SetViewProperty("ChartBorderColor", "#5D5D5D");
                            uc4.SetViewProperty("ChartFontColor", "#9d9d9d");
                            uc4.SetViewProperty("ChartParColor", "#5D5D5D");
                            uc4.SetViewProperty("CrossLineColor", "#9d9d9d");
                        }
                        else if ((uc5 = uc as TechApp.UserControl5) != null)
                        {
                            uc5.SetViewProperty("ChartBackground", "#181818");
                            uc5.SetViewProperty("ChartBorderColor", "#5D5D5D");
                            uc5.SetViewProperty("ChartFontColor", "#9d9d9d");
                            uc5.SetViewProperty("ChartParColor", "#5D5D5D");
                            uc5.SetViewProperty("CrossLineColor", "#9d9d9d");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
