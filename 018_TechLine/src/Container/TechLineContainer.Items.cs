/*
 * Takes an indicator out of its chart row, and places an info item in the row's corner.
 * RemoveTechLine unregisters the component's messages first, then removes its scale, chart and
 * header, closes it, and has the main control recompute the row's range and redraw.
 */
namespace TechLine.Container
{
    using System.Windows;
    using System.Windows.Controls;
    using I4Framework;
    using TechLine.Components.Base;
    using TechLine.Controller;

    public partial class TechLineContainer
    {
        /// <summary>Takes an indicator (its header's) out of the row: its scale, its header and the component itself.</summary>
        public void RemoveTechLine(InfoItemContainer header)
        {
            BaseControl control = header.m_techline;
            Func.UnRegisterMessage(control, this.mainControl.TC_GroupName);
            this.mainControl.TC_RemoveComponent(control);
            // The scale is removed from both side panels; removing it from the panel that does not
            // hold it does nothing.
            this.Scales_R.Children.Remove((UIElement)control.TC_ScaleInterface);
            this.Scales_L.Children.Remove((UIElement)control.TC_ScaleInterface);
            this.Charts.Children.Remove(control);
            this.techList.Remove(header);
            this.stackPanel_infoitem.Children.Remove(header);
            header.TC_Clear();
            control.TC_Close();
            // The range is rebuilt from the components still in the background's row, and any row
            // whose range changed is redrawn.
            this.mainControl.TC_SetViewLimit(this.background, true);
            this.mainControl.TC_DrawChangeViews();
            if (this.techList.Count == 0)
                this.lblInfo.Visibility = Visibility.Visible;
        }

        /// <summary>Shows an info item in the row's lower right corner.</summary>
        public void PutCornerItem(InfoItem item)
        {
            item.HorizontalAlignment = HorizontalAlignment.Right;
            item.VerticalAlignment = VerticalAlignment.Bottom;
            Grid.SetRow(item, 2);
            this.grid_M.Children.Add(item);
        }
    }
}
