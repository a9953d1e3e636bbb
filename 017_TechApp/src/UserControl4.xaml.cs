using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TechLine.Components;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// A chart that follows a message group's symbol (a QuasaVan.DataObject sent there): the command bar
    /// (symbols, period, drawing tools), the live strip, the chart's rows, the time scale and the scroll bar,
    /// over one chart controller. containerType is the controller's container type (0 the chart form; above
    /// 0 a compact chart, whose scroll bar has no bar-count box).
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        private MultiMainControl mainControl;
        private readonly string m_GroupName;
        private bool isScrollReady;

        public UserControl4(string strGroupName, int containerType = 0)
        {
            InitializeComponent();
            m_GroupName = strGroupName;
            mainControl = new MultiMainControl("TechApp");
            mainControl.m_parent = this;
            mainControl.TC_ContainerType = containerType;
            commandCtrl.setMainControl(mainControl);
            rtControl.setMainControl(mainControl);
            mainControl.TC_AddRTcontrol(rtControl);
            techControl.setMainControl(mainControl);
            mainControl.AddTimeScale(main_grid, Func.GetResource("TimeLine.Canvas") as Style, 3);
            mainControl.RestoreCustSetting();
            Func.RegisterMessage(this, m_GroupName);
            Loaded += UserControl4_Loaded;
        }

        /// <summary>The scroll bar takes the chart once its template is in (at the first load).</summary>
        private void UserControl4_Loaded(object sender, RoutedEventArgs e)
        {
            if (isScrollReady || mainControl == null)
                return;
            isScrollReady = true;
            scrollCtrl.setMainControl(mainControl);
        }

        /// <summary>A symbol sent on the group becomes the chart's (first) symbol.</summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            QuasaVan.DataObject data = MsgData as QuasaVan.DataObject;
            if (Group as string != m_GroupName || data == null || mainControl == null)
                return;
            commandCtrl.find_type = 1;
            commandCtrl.changeSymbol(data.Symbol, data.SecurityName);
        }

        /// <summary>Sets a colour of the chart's view (ChartBackground, ChartBorderColor, ChartFontColor, CrossLineColor ...).</summary>
        public void SetViewProperty(string strKey, string strValue)
        {
            mainControl.TC_SetGlobalValue(GlobalSettingType.BrushProperty, strKey, strValue);
        }

        /// <summary>Lets the chart go: its messages, subscriptions and rows.</summary>
        public void TC_Close()
        {
            if (mainControl == null)
                return;
            Func.UnRegisterMessage(this, m_GroupName);
            Func.UnRegisterMessage(commandCtrl, mainControl.TC_OrderBox_FindSymbol);
            mainControl.MainWindow_Closing(null, null);
            mainControl.TC_GetKData("", mainControl.TC_start_date_k, mainControl.TC_defaultViews, commandCtrl.m_type, 0, commandCtrl.m_minute_interval, mainControl.TC_day_count_minK);
            commandCtrl.DrawCtrl.TC_Clear();
            if (isScrollReady)
                scrollCtrl.TC_Clear();
            techControl.TC_Clear(0);
            mainControl.TC_Clear();
            mainControl = null;
        }
    }

    /// <summary>The chart of the M2 systems: the same chart, under the name their screens create.</summary>
    public class UserControl5 : UserControl4
    {
        public UserControl5(string strGroupName, int containerType)
            : base(strGroupName, containerType)
        {
        }
    }
}
