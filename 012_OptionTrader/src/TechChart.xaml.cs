/*
 * Hosts a day-trend chart control, and the first time it is loaded, creates and styles that
 * control and sends a symbol request for it. m_type 0 requests Common.target_symbol_hot on group
 * "ChangeSymbol1". Any other value requests Common.target_symbol_underlying on
 * "ChangeSymbol1_Underlying".
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// TechChart.xaml 的互動邏輯
    /// </summary>
    public partial class TechChart : UserControl
    {
        private TechApp.DayTrendControl uc1;
        int m_type = 0;
        /// <summary>
        /// A call with no argument binds to this constructor rather than the optional-parameter
        /// one; both give m_type 0.
        /// </summary>
        public TechChart()
        {
            InitializeComponent();
            m_type = 0;
            Loaded += TechChart_Loaded;
        }

        public TechChart(int type = 0)
        {
            InitializeComponent();
            m_type = type;
            Loaded += TechChart_Loaded;
        }

        void TechChart_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creation is done only once per instance, so reloading does not add a second
                // chart.
                if (uc1 == null)
                {
                    // The group string "ChangeSymbol1" passed here is the same one used for the
                    // type 0 request below.
                    uc1 = new TechApp.DayTrendControl("0:平均价:平均价:TechLine.Components.Avg:1,#3571A3,1,1,1", "",
                        "ChangeSymbol1", true,
                        "50,0,1,0,1,0.5");
                    uc1.SetBrushCustomProperty("ChartBackground", "White");
                    uc1.SetBrushCustomProperty("ChartBorderColor", "Black");
                    uc1.SetBrushCustomProperty("ChartFontColor", "Black");
                    uc1.SetBrushCustomProperty("GridLineColor", "Transparent");
                    uc1.SetBrushCustomProperty("ChartParColor", "Black");
                    uc1.SetBrushCustomProperty("CrossLineColor", "DarkGray");
                    uc1.Tag = "1";
                    grid.Children.Add(uc1);

                    if (m_type == 0)
                    {
                        // An empty symbol skips the request.
                        if (Common.target_symbol_hot != "")
                        {
                            // The request carries the symbol and display name and is sent as a PO
                            // message.
                            QuasaVan.DataObject app_request_data_po = new QuasaVan.DataObject();
                            app_request_data_po.Symbol = Common.target_symbol_hot;
                            app_request_data_po.SecurityName = Common.target.Name;
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.PO, app_request_data_po,
                                "ChangeSymbol1");
                        }
                    }
                    else
                    {
                        if (Common.target_symbol_underlying != "")
                        {
                            QuasaVan.DataObject app_request_data_po = new QuasaVan.DataObject();
                            app_request_data_po.Symbol = Common.target_symbol_underlying;
                            app_request_data_po.SecurityName = Common.target.Name_Underlying;
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.PO, app_request_data_po,
                                "ChangeSymbol1_Underlying");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while building or requesting are logged, and the control keeps whatever
                // was added before the failure.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
         }
    }
}
