/*
 * Hosts a day-trend chart: the constructors build a MultiMainControl2 container, the first Loaded
 * event lays out tech lines from a parameter string, and K-line data is reloaded whenever a symbol
 * arrives on the group channel or on "i3SendTopic". A symbol received while the control is not
 * visible is kept as a pending value and applied on the next Loaded event. Every method shares the
 * mainControl and techControl references, and TC_Close unregisters the channels and drops both.
 * The public info-item and showContainer methods address charts by row, meaning a
 * TechLineContainer in techControl.grid, and by index, meaning a chart in that container's
 * M_Charts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using I4Framework;
using QuasaVan;

using TechLine.Controller;
using TechLine.Container;
using TechLine.DrawLine;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechApp
{
    /// <summary>
    /// DayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class DayTrendControl : UserControl
    {
        /// <summary>
        /// Set only by the custom constructor; InitCtrl copies the custom scale width and
        /// left-scale flag into mainControl only when it is true.
        /// </summary>
        private bool m_isCust = false;
        /// <summary>
        /// Guards the one-time layout in UserControl_Loaded, because Loaded can fire again each
        /// time the control is shown.
        /// </summary>
        private bool m_isInit = false;
        private bool m_isleftScale = false;
        private bool m_timeHide = false;
        /// <summary>
        /// Tech-line spec that UserControl_Loaded hands to techControl.simpleTechLine on first
        /// load.
        /// </summary>
        private string t_param = "";
        /// <summary>
        /// Optional sixth custom field. When set, it replaces the container hash code in the
        /// mouse-in channel name, so controls given the same key share that channel.
        /// </summary>
        private string m_strMainKey = "";
        /// <summary>
        /// Passed to MultiMainControl2 in InitCtrl and written to the close log.
        /// </summary>
        private string m_ctrlName = "DayTrend";

        public MultiMainControl mainControl = null;
        public String m_symbol = "";
        /// <summary>
        /// Latest symbol received, stored even when it was not loaded. UserControl_Loaded compares
        /// it with m_symbol to apply a change that arrived while the control was hidden.
        /// </summary>
        public String m_tmpSymbol= "";
        public String m_symbolName = "";
        public String m_tmpName = "";
        public System.Windows.Window parentWindow = null;
        public String m_GroupName = "";
        public string m_MouseEvent = "";
        /// <summary>
        /// When true, the first load collapses every chart, and mouse-in messages no longer show
        /// the info items.
        /// </summary>
        public bool m_hide = false;
        public int m_shift = 0;
        /// <summary>
        /// Read from DateCount_MinK_Simple in InitCtrl; a positive value also switches m_views to
        /// View_Simple.
        /// </summary>
        public int m_day_count_minK = 0;

        /// <summary>
        /// Default 47, replaced by custom field 0 when the custom constructor parses it.
        /// </summary>
        double t_scaleWidth = 47;
        double t_crossThickness = 1;

        #region 畫面選單參數
        public int m_views = -1; // -1 為使用當日
        public int m_type = 4;
        /// <summary>
        /// Passed unchanged, with m_views and m_type, to every TC_GetKData call.
        /// </summary>
        private string m_start_date_k = "20000101";
        #endregion

        public DayTrendControl()
        {
            InitCtrl();
            // Assigned after InitCtrl because it is read only later, in UserControl_Loaded; this
            // default lists an Avg line and a Volume chart.
            t_param = "0:平均价:平均价:TechLine.Components.Avg:1,#990000,1;1:TechLine.Components.Volume:Gray,#990000,#008000";
            m_GroupName = "I4_ChangeSymbol";
            Func.RegisterMessage(this, "I4_ChangeSymbol");
        }

        public DayTrendControl(string techline_param, string CtrlName, string strGroupName = "", bool isCustom = false, string strCustom = "")
        {
            m_isCust = isCustom;
            // Custom layout needs isCustom plus a comma after the first character, and at least
            // five fields: 0 scale width, 1 left scale when "1", 2 hidden time scale when "1", 4
            // cross thickness, and an optional 5 main key.
            if (m_isCust && strCustom.IndexOf(",") > 0)
            {
                var args = strCustom.Split(',');
                if(args.Length>4)
                {
                    // double.TryParse writes 0 when the text is not a number, so a bad entry gives
                    // width 0 rather than the default 47.
                    double.TryParse(args[0], out t_scaleWidth);
                    if (args[1] == "1")
                    {
                        m_isleftScale = true;
                    }
                    if (args[2] == "1")
                    {
                        m_timeHide = true;
                    }
                    double.TryParse(args[4], out t_crossThickness);
                    if (args.Length > 5)
                        m_strMainKey = args[5];       
                }
            }
            if (!String.IsNullOrEmpty(CtrlName))
                m_ctrlName = CtrlName;
            // InitCtrl reads m_ctrlName, m_isCust, the scale settings and m_strMainKey, so all of
            // them must be set before this call.
            InitCtrl();
            // Only an empty string is replaced, and this default holds a single Avg line, unlike
            // the default constructor's spec.
            if (techline_param == "")
                techline_param = "0:平均价:平均价:TechLine.Components.Avg:5,#990000,1";
            t_param = techline_param;

            // Without a group name the control listens on "ChangeSymbol".
            if (String.IsNullOrEmpty(strGroupName))
                m_GroupName = "ChangeSymbol";
            else
                m_GroupName = strGroupName;
            Func.RegisterMessage(this, m_GroupName);
        }
        private void InitCtrl()
        {
            InitializeComponent();

            // int.Parse throws if the property is not an integer. With the default "0", m_views
            // stays -1; a positive day count also loads View_Simple, whose default is 90.
            m_day_count_minK = int.Parse(Func.GetAppProperty("DateCount_MinK_Simple", "0").ToString());
            if (m_day_count_minK > 0)
                m_views = int.Parse(Func.GetAppProperty("View_Simple", "90").ToString());

            if (mainControl == null)
            {
                mainControl = new MultiMainControl2(m_ctrlName);
                if (m_isCust)
                {
                    mainControl.m_scalseWidth = t_scaleWidth;
                    mainControl.m_isLeftScalse = m_isleftScale;
                }

                mainControl.Name = "DayTrendcontainer";
                mainControl.m_Name = this.mainControl.Name; 
                mainControl.TC_ShiftHeader = 18;
                mainControl.TC_ShiftBottom = 8;
                mainControl.m_isTopScalse = true;
                mainControl.TC_ContainerType = 2;
                mainControl.TC_DrawLineType = -1;
                // Builds the mouse-in channel name: with main key "A" it is "DAYTRENDMOUSEIN" +
                // "A", and without a key it uses the container's hash code instead.
                if (String.IsNullOrEmpty(m_strMainKey))
                    m_MouseEvent = "DAYTRENDMOUSEIN" + mainControl.TC_HashCode;
                else
                    m_MouseEvent = "DAYTRENDMOUSEIN" + m_strMainKey;
                Func.RegisterMessage(this, m_MouseEvent);
                // OnFrameworkMessageEx treats "i3SendTopic" messages the same as the group
                // channel.
                Func.RegisterMessage(this, "i3SendTopic");
            }
        }

        public void TC_Close()
        {
            // Locks the same container object that OnFrameworkMessageEx locks around GetData, so
            // teardown cannot interleave with a load started on that path.
            lock (mainControl)
            {
                try
                {

                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "DayTrend_Close:" + m_ctrlName });
                    if (mainControl == null)
                        return;
                    // Unregisters the three channels registered by the constructor and InitCtrl.
                    Func.UnRegisterMessage(this, m_MouseEvent);

                    Func.UnRegisterMessage(this, m_GroupName);
                    Func.UnRegisterMessage(this, "i3SendTopic");
                    mainControl.MainWindow_Closing(null, null);
                    // Issues one more K-data request, with an empty symbol and the current view
                    // settings, before the container is cleared.
                    mainControl.TC_GetKData("", m_start_date_k, m_views, m_type, m_shift, 1, m_day_count_minK);
                    this.Loaded -= UserControl_Loaded;
                    // techControl is cleared before mainControl, which UserControl_Loaded bound it
                    // to.
                    techControl.TC_Clear(0);
                    techControl = null;
                    parentWindow = null;
                    mainControl.TC_Clear();
                    mainControl = null;
                }
                catch (Exception ex)
                {
                    // Teardown failures are logged with the stack trace only; any references
                    // already nulled stay nulled.
                    Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_isInit)
            {
                m_isInit = true;
                // Wires the tech panel to the container before lines are built from t_param, and
                // registers the container's TC_MoveByBar so bar moves reach it.
                techControl.setMainControl(mainControl, 1);
                techControl.simpleTechLine(t_param, 2);
                techControl.regMessage(mainControl.TC_MoveByBar);
                techControl.showInfoItem(false);
                if (!m_timeHide)
                {
                    // The time scale is added to body_grid unless custom field 2 hid it.
                    var resource = Func.GetResource("TimeLine.Canvas") as Style;
                    mainControl.AddTimeScale(body_grid, resource);                    
                }
                techControl.SetCrossThickness(t_crossThickness);
                // Takes the first row; when it holds more than one chart, the second chart gets
                // TC_Container 2.
                TechLineContainer container = techControl.grid.Children[0] as TechLineContainer;
                if (container.M_Charts.Children.Count > 1)
                    ((TechInterface)container.M_Charts.Children[1]).TC_Container = 2;
                if (m_hide)
                {
                    // With row and idx both -1, showContainer collapses every chart in every row.
                    showContainer(false, -1, -1);
                }
            }
            txtView.Focus();
            // Runs on every load and applies a symbol that arrived while the control was not
            // visible.
            if (m_symbol != m_tmpSymbol && mainControl != null)
            {
                m_symbolName = m_tmpName;
                m_symbol = m_tmpSymbol;
                GetData(m_symbol, m_symbolName);
            }
        }

        // Framework API
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                String sGroup = Group as String;
                
                if (sGroup == m_GroupName || sGroup == "i3SendTopic")
                {
                    // Data that is not a DataObject leaves pObj null.
                    QuasaVan.DataObject pObj = MsgData as QuasaVan.DataObject;
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "ChangeSymbol-Param :" + pObj.Symbol });                    
                    if (pObj != null)
                    {
                        // The pending values are stored unconditionally so that a later Loaded
                        // event can pick them up.
                        m_tmpSymbol = pObj.Symbol;
                        m_tmpName = pObj.SecurityName;
                        // Loads only when the symbol changed and the control is visible; otherwise
                        // UserControl_Loaded applies m_tmpSymbol on the next load.
                        if (m_symbol != pObj.Symbol) //有要改才要改
                            if (this.IsVisible && mainControl != null) //不在最上面不會現示，設一旗標 用 loaded事件判斷
                            {
                                lock (mainControl)
                                {
                                    m_symbolName = pObj.SecurityName;
                                    m_symbol = pObj.Symbol;
                                    GetData(m_symbol, m_symbolName);
                                }
                            }
                    }
                }
                else if (sGroup == m_MouseEvent)
                {
                    // Payload "1" on the mouse-in channel shows the info items unless m_hide is
                    // set.
                    if (MsgData.ToString() == "1")
                        if (!m_hide) //如果隱藏不能顯示由收到訊息後清除資料
                        {
                            techControl.showInfoItem(true);
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        private void GetData(string symbol, string symbolName = "")
        {
            // Each new load starts again from shift 0.
            m_shift = 0;

            // An empty symbol changes nothing.
            if (symbol != "")
            {
                mainControl.TC_SymbolName = MultiMainControl.TC_getShowSymbol(this.m_symbol);
                // Sends "Command:" plus the symbol on the container's TC_StatusChange channel,
                // then requests the data.
                Func.SendMessage(this, Define.MessageType.Command, "Command:" + this.m_symbol, mainControl.TC_StatusChange);
                mainControl.TC_GetKData(symbol, m_start_date_k, m_views, m_type, m_shift, 1, m_day_count_minK);
                ChangeTitle();
            }
        }

        private void ChangeTitle()
        {
            if (this.Parent is Window)
            {
                String strTitle = ((Window)this.Parent).Title;
                // Keeps the title up to the first "-" plus one more character, then appends the
                // display symbol. For "Trend - X", IndexOf gives 6, so Substring(0, 8) keeps
                // "Trend - ". With no "-", only the first character is kept.
                strTitle = strTitle.Substring(0, strTitle.IndexOf("-") + 2) + mainControl.TC_SymbolName;
                ((Window)this.Parent).Title = strTitle;
            }
        }

        public void SetBrushCustomProperty(string strKey, string strValue)
        {
            mainControl.TC_SetGlobalValue(GlobalSettingType.BrushProperty, strKey, strValue);
        }

        /// <summary>
        /// 取得某community的所有資訊
        /// </summary>
        /// <param name="idx">community 列號 由0開始</param>
        /// <returns></returns>
        public List<InfoItem> getInfoItemList(int row, int idx = -1)//取得某community的所有資訊
        {
            List<InfoItem> list = null;
            // An out-of-range row returns null rather than an empty list.
            if (row > -1 && techControl.grid.Children.Count > row)
            {
                TechLineContainer container = (techControl.grid.Children[row] as TechLineContainer);
                // An idx of -1 or one past the chart count falls through and gathers the items of
                // every chart, skipping null or empty lists.
                if (idx != -1 && container.M_Charts.Children.Count > idx)//取得某一個圖的資訊
                {
                    list = (container.M_Charts.Children[idx] as BaseControl).TC_GetInfoItemList();
                }
                else//取得所有圖的資訊
                {
                    list = new List<InfoItem>();
                    for (int i = 0; i < container.M_Charts.Children.Count; i++)
                    {
                        var infoList = (container.M_Charts.Children[i] as BaseControl).TC_GetInfoItemList();
                        if (infoList != null && infoList.Count > 0)
                            list.AddRange(infoList);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 設定InfoItem
        /// </summary>
        /// <param name="row">編號 由 0開始</param>
        /// <param name="infoList">資訊List</param>
        /// <param name="itype">type 1:右下角顯示windown type 2:infoItem的子物件</param>
        /// <param name="idx">community 列號 由0開始</param>
        public void setInfoItemList(int row, List<InfoItem> infoList, int itype, int idx = -1)
        {
            // A bad row or a null list does nothing.
            if (row > -1 && techControl.grid.Children.Count > row && infoList != null)//設定某community的所有資訊
            {
                var container = (techControl.grid.Children[row] as TechLineContainer);
                if (container != null)
                {
                    try
                    {
                        for (int i = 0; i < infoList.Count; i++)
                        {
                            InfoItem info = infoList[i];
                            // Type 1 goes only to the first techList entry, and idx here counts
                            // from 1. For example, idx 2 sends only infoList[1], while -1 sends
                            // every item.
                            if (itype == 1)
                            {
                                if (idx == -1 || i == idx - 1)
                                    container.techList[0].setInfoItem(info, itype);
                            }
                            else
                            {
                                // Any other type gives every item to every InfoItemContainer in
                                // the row.
                                foreach (InfoItemContainer iInfo in container.techList)
                                {
                                    iInfo.setInfoItem(info, itype);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, "setInfoItemList", new string[] { ex.StackTrace });
                    }
                }
            }
        }

        /// <summary>
        /// 以segment 來設定visible
        /// </summary>
        /// <param name="isShow"></param>
        /// <param name="row">編號 由 0開始</param>
        /// <param name="idx">community 列號 由0開始</param>
        public void showContainer(bool isShow = false, int row = -1, int idx = -1)
        {
            try
            {
                // A valid row with a valid idx toggles one chart; a valid row without one toggles
                // the whole row.
                if (row >= 0 && techControl.grid.Children.Count > row)
                {
                    var container = (techControl.grid.Children[row] as TechLineContainer);
                    if (idx >= 0 && container.M_Charts.Children.Count > idx)//設定某一個
                    {
                        if (isShow)
                        {
                            var ctrl = container.M_Charts.Children[idx] as BaseControl;
                            //使用ScaleMax來復原數值
                            double max = mainControl.TC_GetScaleMax(row);
                            double viewMax = ctrl.TC_viewMax;
                            if (max < viewMax) //表示原來數值大,復原原數值
                                mainControl.TC_SetScaleMax(row, viewMax);
                            //使用ScaleMin來復原數值
                            double min = mainControl.TC_GetScaleMin(row);
                            double viewMin = ctrl.TC_viewMin;
                            if (min > viewMin) //表示原來數值小,復原原數值
                                mainControl.TC_SetScaleMin(row, viewMin);
                            // Redraws once so the restored scale takes effect before the chart
                            // becomes visible.
                            mainControl.ReDrawChart(row); //補一次畫
                            ctrl.Visibility = System.Windows.Visibility.Visible;
                            (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;//第一張是主圖畫縮放軸管理
                        }
                        else
                        {
                            (container.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Collapsed;
                            (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Collapsed;//第一張是主圖畫縮放軸管理

                            // Hiding a single chart also hides the row's info items.
                            container.showInfoItem(false);//警示消失
                        }
                    }
                    else
                    {
                        // Whole-row path: every chart plus the first chart's scale axis, and the
                        // info items follow isShow.
                        if (isShow)
                        {
                            for (int i = 0; i < container.M_Charts.Children.Count; i++)
                            {
                                (container.M_Charts.Children[i] as BaseControl).Visibility = System.Windows.Visibility.Visible;
                            }
                            (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;//第一張是主圖畫縮放軸管理
                            container.showInfoItem(true);//警示顯示
                        }
                        else
                        {
                            for (int i = 0; i < container.M_Charts.Children.Count; i++)
                            {
                                (container.M_Charts.Children[i] as BaseControl).Visibility = System.Windows.Visibility.Collapsed;
                            }
                            (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Collapsed;//第一張是主圖畫縮放軸管理

                            container.showInfoItem(false);//警示消失
                        }
                    }
                }
                else
                {
                    // Row -1 applies to every row. This path leaves info items and the scale range
                    // untouched.
                    for (int i = 0; i < techControl.grid.Children.Count; i++)
                    {
                        var container = (techControl.grid.Children[i] as TechLineContainer);
                        if (isShow)
                        {
                            if (idx != -1 && container.M_Charts.Children.Count > idx)//設定某一個
                            {
                                (container.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Visible;
                                (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;//第一張是主圖畫縮放軸管理

                            }
                            else
                            {
                                for (int j = 0; j < container.M_Charts.Children.Count; j++)
                                {
                                    (container.M_Charts.Children[j] as BaseControl).Visibility = System.Windows.Visibility.Visible;
                                }
                                (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;//第一張是主圖畫縮放軸管理

                            }
                        }
                        else
                        {
                            // Hiding skips rows with no charts, since chart 0's scale axis is
                            // touched.
                            if (container.M_Charts.Children.Count > 0)
                            {
                                if (idx != -1 && container.M_Charts.Children.Count > idx)//設定某一個
                                {
                                    (container.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Collapsed;
                                    (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Collapsed;//第一張是主圖畫縮放軸管理

                                }
                                else
                                {
                                    for (int j = 0; j < container.M_Charts.Children.Count; j++)
                                    {
                                        (container.M_Charts.Children[j] as BaseControl).Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    (container.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Collapsed;//第一張是主圖畫縮放軸管理

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, "setInfoItemList", new string[] { ex.StackTrace });
            }
        }
    }
}
