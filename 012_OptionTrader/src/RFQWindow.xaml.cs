/*
 * Dialog that sends a request-for-quote for one symbol. The constructor keeps the symbol, makes
 * the main window its owner and shows a product name looked up with an optional price-adjust
 * suffix from Common.SetPRIADJ. Clicking OK sends a "ReqForInquiry" GeneralQuery for the trade
 * account, logs it and closes. The templated close button and title bar take over closing and
 * dragging.
 */
using System;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// RFQWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RFQWindow : Window
    {
        private string m_symbol = "";

        public RFQWindow(string symbol)
        {
            InitializeComponent();
            m_symbol = symbol;
            Owner = Application.Current.MainWindow;

            string PRIADJ_string = "";
            // When SetPRIADJ has entries, the symbol must have at least four dot-separated parts,
            // because the suffix test reads sp[3].
            string[] sp = symbol.Split('.');
            if (Common.SetPRIADJ.Count > 0)
            {
                foreach (string setpriadj in Common.SetPRIADJ)
                {
                    // The first suffix in SetPRIADJ order that matches wins; with no match, PRIADJ_string
                    // stays empty for the name lookup.
                    if (sp[3].EndsWith(setpriadj))
                    {
                        PRIADJ_string = setpriadj;
                        break;
                    }
                }
            }
            text_product.Text = QuasaVan.Util.GetProductShowNameWithSetPRIADJ(symbol, PRIADJ_string);

            btn_ok.Click += btn_ok_Click;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The account argument joins BrokerID and Account with a hyphen, for example
                // broker "B1" and account "123" give "B1-123".
                AccountSelector.TradeAPI.GeneralQuery(0, "ReqForInquiry", "SYMBOL=" + m_symbol, 1, Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "TradeAPI.GeneralQuery ReqForInquiry SYMBOL=" + m_symbol + " BroderID=" + Common.m_trade_account.BrokerID + " Account=" + Common.m_trade_account.Account);
                // The window closes only after the query and the log call both return; if either
                // throws, the error is logged and the dialog stays open.
                Close();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button button =
                GetTemplateChild("PART_Close") as
                    System.Windows.Controls.Button;
            // Each template part is optional, and a template without it simply gets no handler.
            if (button != null)
            {
                button.Click += btn_close_Click;
            }
            System.Windows.Controls.Border border =
                GetTemplateChild("PART_TITLEBAR") as
                    System.Windows.Controls.Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging the custom title bar moves the window.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
