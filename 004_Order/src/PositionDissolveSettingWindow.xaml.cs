/*
 * Lets the user split a combined option position by choosing its long or its short side and a
 * quantity, then sends one "OPTCOMB" request through ToggleButtons.TradeAPI.GeneralQuery. The
 * constructor binds the given PositionData, fills the two quantity boxes from its summed long and
 * short quantities, and preselects a side. OnApplyTemplate hooks the custom title bar so the
 * window can be closed and dragged. The input handlers keep the quantity boxes to filtered typing
 * only. Btn_ok_Click builds the query string from the position and the chosen box, logs it and
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using System.Xml.XPath;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// PositionDissolveSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionDissolveSettingWindow : Window
    {
        /// <summary>
        /// The position being split, also used as the DataContext so XAML bindings read from it;
        /// when it is null the boxes keep their defaults and OK returns without sending.
        /// </summary>
        PositionData positionData;
        public PositionDissolveSettingWindow(PositionData pdata)
        {
            InitializeComponent();

            this.positionData = pdata;
            this.DataContext = positionData;

            // Only the "Dark" resource setting switches the window to the BlackWindow style and
            // shows the line element; any other value keeps the XAML style.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                this.line.Visibility = System.Windows.Visibility.Visible;
            }

            this.Icon = Application.Current.MainWindow.Icon;

            if (positionData != null)
            {
                this.intUpDown_qty_long.Value = positionData.SumLongQty;
                this.intUpDown_qty_short.Value = positionData.SumShortQty;
                // A side whose summed quantity is zero or less gets its panel disabled, so its
                // radio button and box can't be used.
                if (positionData.SumLongQty <= 0)
                {
                    this.stackPanel_long.IsEnabled = false;
                }
                if (positionData.SumShortQty <= 0)
                {
                    this.stackPanel_short.IsEnabled = false;
                }
                // Long is preselected when it has quantity, short otherwise; when both sums are
                // zero or less neither radio button is checked.
                if (positionData.SumLongQty > 0)
                {
                    this.radio_long.IsChecked = true;
                }
                else if (positionData.SumShortQty > 0)
                {
                    this.radio_short.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// The close button and title bar come from the window template, so their handlers can only
        /// be attached once the template is applied; a part the active template lacks is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button Btn_Close = this.GetTemplateChild("PART_Close") as Button;
                if (Btn_Close != null)
                {
                    Btn_Close.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border border_TitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border_TitleBar != null)
                {
                    border_TitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Typed text that Common.IsTextAllowed_PosInt rejects is marked handled, so it never
        /// reaches the box.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }
        /// <summary>
        /// Copy, cut and paste are swallowed, so clipboard text can't get past the typed-input
        /// filter.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
               e.Command == ApplicationCommands.Cut ||
               e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (positionData == null)
                {
                    return;
                }
                // The checked side must have a positive quantity; otherwise nothing is sent and
                // the window stays open.
                if (radio_long.IsChecked == true && intUpDown_qty_long.Value <= 0)
                {
                    return;
                }
                else if (radio_short.IsChecked == true && intUpDown_qty_short.Value <= 0)
                {
                    return;
                }
                int qty = 0;
                int side = 0;
                // Side code is 1 for long and 2 for short. Example: long checked with 3 in its box
                // gives SIDE=1&VOLUME=3.
                if (radio_long.IsChecked == true)
                {
                    qty = (int)intUpDown_qty_long.Value;
                    side = 1;
                }
                else if (radio_short.IsChecked == true)
                {
                    qty = (int)intUpDown_qty_short.Value;
                    side = 2;
                }

                // Symbol=PD999CBF9&SIDE=1&VOLUME=1&ACTIONTYPE=2&OPTCOMB_CODE=BFP
                string param = "SYMBOL=" + positionData.Symbol + "&SIDE=" + side.ToString() +
                    "&VOLUME=" + qty.ToString() + "&ACTIONTYPE=2&OPTCOMB_CODE=" + positionData.OptCombCode;
                // Both hedge flags are appended after the combination code, taken from the
                // position as they are.
                param += "&HedgeFlag=" + positionData.HedgeFlag;
                param += "&HedgeFlag2=" + positionData.HedgeFlag2;
                // The account is passed as "BrokerID-Account", e.g. broker "B1" and account "123"
                // give "B1-123".
                string broker_acc = positionData.BrokerID + "-" + positionData.Account;
                ToggleButtons.TradeAPI.GeneralQuery(1, "OPTCOMB", param, 1, broker_acc);
                Func.SystemLogger(LogStatus.info, this, "拆分組合 TradeAPI.GeneralQuery OPTCOMB " + param + " " + broker_acc);
                // The window closes only after the request is sent and logged; an exception is
                // logged instead and leaves the window open.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
