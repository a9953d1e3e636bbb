/*
 * A clickable tile for one scenario, identified by its Tag. On load it applies "ScenarioStyle1"
 * and loads an image named after the Tag. A click broadcasts "OptionTrader_DisableSelectScenario",
 * which collapses the highlight border on every registered tile. When Common.scenarioType is 1,
 * the click then stores the Tag as the shared selection and shows this tile's border. It then
 * sends "OptionTrader_Senerio". The "OptionTrader_SelectScenario" message re-highlights only the
 * tile whose Tag matches. Hovering opens a floating tip to the right.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionTrader
{
    /// <summary>
    /// ScenarioItem.xaml 的互動邏輯
    /// </summary>
    public partial class ScenarioItem : UserControl
    {
        public string msg = "";

        public ScenarioItem()
        {
            InitializeComponent();
            btn.Click += btn_Click;
            MouseMove += ScenarioItem_MouseMove;
            MouseLeave += ScenarioItem_MouseLeave;
            Loaded += ScenarioItem_Loaded;
            // These are the two groups handled in OnFrameworkMessageEx; the "OptionTrader_Senerio"
            // message this tile sends is not among them.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_DisableSelectScenario", false);
            I4Framework.Func.RegisterMessage(this, "OptionTrader_SelectScenario", false);
        }

        private void ScenarioItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            floatingTip.IsOpen = false;
        }

        private void ScenarioItem_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
            // Placement and target are reassigned on every mouse move, including after the popup
            // is already open.
            floatingTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            floatingTip.PlacementTarget = this;
        }

        void ScenarioItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a Tag, the tile keeps its default style and image, and clicks do
                // nothing.
                if (this.Tag != null)
                {
                    Style style = I4Framework.Func.GetResource("ScenarioStyle1", null) as Style;
                    btn.Style = style;
                    // The template must be applied before FindName can locate "NormalImage" in the
                    // new style.
                    btn.ApplyTemplate();
                    Image img = btn.Template.FindName("NormalImage", btn) as Image;
                    if (img != null)
                    {
                        // A Tag of "3" loads "Images/scenario3.png" under AppDictionariesAPath.
                        img.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/scenario" + this.Tag.ToString() + ".png", System.Drawing.Imaging.ImageFormat.Png, true);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Tag != null)
                {
                    // The collapse broadcast goes out before this tile's border is shown, because
                    // that handler collapses the border on each tile that receives it.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Normal, this.Tag.ToString(), "OptionTrader_DisableSelectScenario");
                    // In other scenario types, a click still clears every highlight and sends the
                    // scenario message, but no selection is recorded.
                    if (Common.scenarioType == 1)
                    {
                        Common.scenarioSelect = this.Tag.ToString();
                        // The selection is copied into both Common and StrategyOrder, so both hold
                        // the same Tag string.
                        StrategyOrder.scenarioSelect = Common.scenarioSelect;
                        border.Visibility = System.Windows.Visibility.Visible;
                    }
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Normal, this.Tag.ToString(), "OptionTrader_Senerio");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionTrader_DisableSelectScenario")
                {
                    border.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OptionTrader_SelectScenario" && MsgData.ToString() == this.Tag.ToString())
                {
                    border.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void HideToolTip()
        {
            if (this.ToolTip != null)
            {
                (ToolTip as ToolTip).IsOpen = false;
                // Clearing ToolTip after closing it stops the same tip from reopening on the next
                // hover.
                ToolTip = null;
            }
        }
    }
}
