/*
 * Hosts one chart pane: a grid of indicator controls stacked over a shared background and
 * foundation, a scale column on the left or right, and a strip of info-item headers. Init must run
 * first; it wires the main, draw and container controllers, then builds the background and
 * foundation through the same CreateTechLine path that later builds each indicator. CreateTechLine
 * parses a colon-separated descriptor, loads the class by reflection, pairs it with a "_Scale"
 * class or a plain BaseScale, registers both with the main control and queues the first draw on
 * the dispatcher. RestoreStatus and SaveStatus round-trip the descriptors in techList through a
 * per-row text file, drag-and-drop adds descriptors at run time, and TC_Clear unhooks and releases
 * everything.
 */
namespace TechLine.Container
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using I4Framework;
    using TechLine.Components;
    using TechLine.Components.Base;
    using TechLine.Container;
    using TechLine.Controller;

    public partial class TechLineContainer : UserControl
    {
        /// <summary>
        /// Built in Init from the descriptor "0:TechLine.Components.Base.Foundation" and appended
        /// after the background; it is hit-testable, later inserts go beneath it, and it is redrawn
        /// after each new indicator.
        /// </summary>
        public TechLine.Components.Base.Foundation foundation;
        /// <summary>
        /// Built in Init before the foundation; its scale is registered as a main scale, and a
        /// control created while Charts holds two children copies its chart type, scale parameters
        /// and decimal count here.
        /// </summary>
        public TechLine.Components.Base.Background background;
        /// <summary>
        /// Its iContainerType picks the layout: 0 binds info-item titles, 1 builds no info items, 2
        /// turns on the day-trend mouse handling. Any value but 0 also resizes the header and
        /// bottom rows in Init.
        /// </summary>
        public TechLineControlInterface techcontrol;
        public MainControlInterface mainControl;
        public DrawControlInterface drawControl;
        /// <summary>
        /// Same object as mainControl, cast to MultiMainControl in Init to reach members such as
        /// TC_mapTechIndex, TC_isNormalType and the bar geometry used in MouseMove.
        /// </summary>
        private MultiMainControl pMainCtrl;
        /// <summary>
        /// Set true in Init when the main control puts scales on the left; nothing here sets it
        /// back to false.
        /// </summary>
        public bool m_isLeftScale;
        /// <summary>
        /// Set by AddTechIndex and grid_Drop before calling CreateTechLine, so a dropped indicator
        /// takes its saved custom parameters and shows its info at once; cleared only inside the
        /// dispatched draw in CreateTechLine.
        /// </summary>
        private bool isDrop;
        public TranslateTransform ttH;
        /// <summary>
        /// Copied from the main control in Init; forms the middle of the per-row file name used by
        /// RestoreStatus and SaveStatus.
        /// </summary>
        public string customFileName="";
        /// <summary>
        /// Copied in Init; holds groups separated by ';', each group a '`'-separated list of
        /// descriptors, which RestoreStatus picks by row.
        /// </summary>
        public string defaultTechline="";
        /// <summary>
        /// Starts at -1 and no method here assigns it; compared with the dragged control's Tag in
        /// grid_DragOver and used to look up the main scale and to tag order items.
        /// </summary>
        public int rowIndex = -1;
        /// <summary>
        /// One InfoItemContainer per indicator that produced info items, in creation order; each
        /// Tag keeps the raw descriptor, which SaveStatus, GetDefaultTechLine and the chart-type
        /// checks read.
        /// </summary>
        public List<InfoItemContainer> techList = new List<InfoItemContainer>();

        /// <summary>
        /// Gives the right scale column a width of 65 until Init applies the main control's width,
        /// and hooks the chart mouse handlers that TC_Clear unhooks.
        /// </summary>
        public TechLineContainer()
        {
            this.InitializeComponent();
            this.grid_R.Width = 65.0;
            this.Charts.MouseMove += new MouseEventHandler(this.TechLineContainer_MouseMove);
            this.Charts.MouseLeave += new MouseEventHandler(this.TechLineContainer_MouseLeave);
            this.Charts.MouseEnter += new MouseEventHandler(this.TechLineContainer_MouseEnter);
            this.Charts.MouseLeftButtonUp += new MouseButtonEventHandler(this.TechLineContainer_MouseLeftButtonUp);
        }

        /// <summary>
        /// Treats the item's Tag as a descriptor and marks the call as a drop, so the custom
        /// settings and immediate info display in CreateTechLine apply; items without a Tag are
        /// ignored.
        /// </summary>
        public void AddTechIndex(ListBoxItem item)
        {
            if ((item != null) && (item.Tag != null))
            {
                this.isDrop = true;
                this.CreateTechLine(item.Tag.ToString(), true, false);
            }
        }

        /// <summary>
        /// Returns the new control, or null when the descriptor is too short, the type is missing
        /// or no BaseControl, the permission check fails, the chart type differs from the first
        /// entry in techList, or an only-one indicator is already present. Needs Init first,
        /// because it reads pMainCtrl, mainControl and techcontrol.
        /// </summary>
        public BaseControl CreateTechLine(string line, bool isInsert = true, bool isHitVisible = false)
        {
            BaseControl baseControl = null;
            // Field counts vary; the branches below find the class name (the field holding a
            // dotted name) and the parameter field, with field 0 always the chart type.
            string[] source = line.Split(new char[] { ':' });
            // Without a second field there is no class name, so the call is logged and null
            // returned.
            if (source.Length < 2)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "CreateTechLine-Param Error!" });
                return baseControl;
            }
            try
            {
                string chartType = source[0];
                string techName = "";
                string className = "";
                string techParams = "";
                techName = source[1];
                // Five fields: name at index 1, title at 2, class at 3, parameters at 4, where the
                // literal "null" means no parameters.
                if (source.Length == 5)
                {
                    className = source[3];
                    if (source[4] != "null")
                    {
                        techParams = source[4];
                    }
                }
                else if (source[1].IndexOf(".") > 0)
                {
                    // Class right after the chart type: Init's
                    // "0:TechLine.Components.Base.Background" gives that full dotted name as
                    // className, and the display name comes from TC_mapTechIndex when it has the
                    // key, otherwise it stays the class name; a third field holds parameters.
                    className = source[1];
                    if (this.pMainCtrl.TC_mapTechIndex.ContainsKey(chartType + ":" + className))
                    {
                        techName = this.pMainCtrl.TC_mapTechIndex[chartType + ":" + className][1];
                    }
                    if (source.Length > 2)
                    {
                        techParams = source[2];
                    }
                }
                else if (source[2].IndexOf(".") > 0)
                {
                    // Name then class, as in "0:Name:Lib.Type:params"; a fourth field holds
                    // parameters.
                    className = source[2];
                    if (source.Length > 3)
                    {
                        techParams = source[3];
                    }
                }
                else
                {
                    // Otherwise the class is read from index 3, no parameters are read, and the
                    // display name may again come from TC_mapTechIndex.
                    className = source[3];
                    if (this.pMainCtrl.TC_mapTechIndex.ContainsKey(chartType + ":" + className))
                    {
                        techName = this.pMainCtrl.TC_mapTechIndex[chartType + ":" + className][1];
                    }
                }
                // JALLERIA components are built only when the "TechApp_JALLERIA" permission reads "1".
                if ((className.Contains("TechLine.Components.JALLERIA") && (MultiMainControl.GetPermission("TechApp_JALLERIA", "EnableTechAppJALLERIA") != "1")))
                {
                    return baseControl;
                }
                // The first dot-separated segment names the assembly unless the class name carries
                // a backslash.
                string[] strArray2 = className.Split(new char[] { '.' });
                Assembly assembly = null;
                string typeName = className;
                // A backslash means an assembly file path: for "Plugins\MyLib.Foo.Bar" the first
                // segment "Plugins\MyLib" gives AppRootPath + "Plugins\MyLib.dll", and index 7
                // trims that segment to "MyLib", so the type name is "MyLib.Foo.Bar". The
                // backslash is expected inside the first segment, since index is taken from the
                // whole class name.
                int index = className.IndexOf(@"\");
                if (index >= 0)
                {
                    // Records, at ERROR level, the file path about to be loaded.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "CreateTechLine-Param :" + Prop.AppRootPath + strArray2[0] + ".dll" });
                    assembly = Assembly.LoadFrom(Prop.AppRootPath + strArray2[0] + ".dll");
                    typeName = strArray2[0].Substring(index + 1);
                    for (int j = 1; j < strArray2.Count<string>(); j++)
                    {
                        typeName = typeName + "." + strArray2[j];
                    }
                }
                else
                {
                    // Otherwise the first segment is loaded by assembly name, e.g. "TechLine" for
                    // the background.
                    assembly = Assembly.Load(strArray2[0]);
                }
                Type type = null;
                // Only drops look up saved user parameters, keyed "chartType:techName:typeName";
                // restored and default lines keep the parameters they carry.
                if (this.isDrop)
                {
                    string key = chartType + ":" + techName + ":" + typeName;
                    if (this.mainControl.TC_MapCustSetting.ContainsKey(key))
                    {
                        techParams = this.mainControl.TC_MapCustSetting[key];
                    }
                }
                type = assembly.GetType(typeName);
                if (type == null)
                {
                    return baseControl;
                }
                // baseControl is assigned together with control, so if a later step throws, the
                // catch logs it and this partly set-up instance is still returned; a type that is
                // not a BaseControl yields null.
                BaseControl control = baseControl = Activator.CreateInstance(type) as BaseControl;
                if (control != null)
                {
                    control.TC_TechName = techName;
                    // int.Parse throws on a non-numeric chart type, which ends in the catch below.
                    control.ChartType = int.Parse(chartType);
                    // With exactly two children in Charts, the new control's chart type and
                    // parameters are pushed to the background and its scale, and the empty-pane
                    // label is hidden.
                    if (this.Charts.Children.Count == 2)
                    {
                        this.lblInfo.Visibility = Visibility.Hidden;
                        this.background.ChartType = control.ChartType;
                        this.background.TC_ScaleInterface.TC_SetComponent(control.ChartType, techParams);
                        // Decimal places of the tick value, for a symbol on any chart type but 1:
                        // a tick of 0.05 formats as "0.05", the dot is at 1, so 4 - 2 = 2
                        // decimals. Chart type 0 always takes the new count, other types only
                        // raise it; a tick with no dot resets it to 0.
                        if ((control.ChartType != 1) && (this.mainControl.TC_Symbol != ""))
                        {
                            string tickText = string.Format("{0}", this.mainControl.TC_GetTickValue);
                            if (tickText.IndexOf(".") != -1)
                            {
                                int decimals = tickText.Length - (tickText.IndexOf(".") + 1);
                                if ((control.ChartType == 0) || (decimals > this.background.DecimalCnt))
                                {
                                    this.background.DecimalCnt = decimals;
                                }
                            }
                            else
                            {
                                this.background.DecimalCnt = 0;
                            }
                        }
                    }
                    // Every indicator in a pane must share the chart type of the first entry in
                    // techList; a mismatch returns null.
                    if (this.techList.Count > 0)
                    {
                        string firstChartType = this.techList[0].Tag.ToString().Split(new char[] { ':' })[0];
                        if (chartType != firstChartType)
                        {
                            return null;
                        }
                        // TC_IsOnlyOne forbids duplicates: each existing tag is reduced to a class
                        // name and compared with className.
                        if (control.TC_IsOnlyOne)
                        {
                            foreach (InfoItemContainer container2 in this.techList)
                            {
                                string[] strArray3 = container2.Tag.ToString().Split(new char[] { ':' });
                                // The class is read from index 2, or 1 for two-field tags; with no
                                // dot it falls back to index 3 for five-field tags or index 1. A
                                // dotted name lacking ".Components" gets it inserted at the first
                                // dot, so "TechLine.MA" compares as "TechLine.Components.MA".
                                string techClass = strArray3[(strArray3.Length > 2) ? 2 : 1];
                                int dotIndex = techClass.IndexOf(".");
                                if (dotIndex < 0)
                                {
                                    if (strArray3.Count<string>() > 4)
                                    {
                                        techClass = strArray3[3];
                                    }
                                    else
                                    {
                                        techClass = strArray3[1];
                                    }
                                }
                                else if ((techClass.IndexOf(".Components") < 0) && (dotIndex > 0))
                                {
                                    techClass = techClass.Insert(dotIndex, ".Components");
                                }
                                if (className == techClass)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    // Copies the pane's grid row to the control; hit testing stays off unless the
                    // caller asks for it, as Init does for the foundation.
                    control.TC_row = Grid.GetRow(this);
                    control.SetMainControl(this.mainControl);
                    control.IsHitTestVisible = isHitVisible;
                    // Container type 1 builds no info items; there only the row-0 pane makes the
                    // control hit-testable. A control whose info-item list is null gets no
                    // container, so it stays out of techList and thus out of SaveStatus and
                    // GetDefaultTechLine.
                    if (this.techcontrol.iContainerType != 1)
                    {
                        List<InfoItem> list = control.TC_GetInfoItemList();
                        if (list != null)
                        {
                            // The container keeps the full descriptor in Tag, which SaveStatus
                            // rewrites with fresh parameters; the close button carries the control
                            // and its width comes from TC_ShiftBottom.
                            InfoItemContainer container = new InfoItemContainer(this, control);
                            container.Tag = line;
                            container.btn_close.Tag = control;
                            container.btn_close.Style = Func.GetResource("InfoSettingButton", null) as Style;
                            container.btn_close.Width = this.mainControl.TC_ShiftBottom - 1.0;
                            container.Height = 18.0;
                            container.btn_close.Height = 16.0;
                            // For a KBar, or a type-2 container outside normal mode, the close
                            // button is disabled and the panel is cleared and refilled with the
                            // items from getDateInfoItem(0) with blank titles, so this container
                            // follows them; techList is not cleared.
                            if ((control is KBar)
                                || ((this.techcontrol.iContainerType == 2) && !this.pMainCtrl.TC_isNormalType)
                            )
                            {
                                container.btn_close.IsHitTestVisible = false;
                                this.stackPanel_infoitem.Children.Clear();
                                List<InfoItem> list2 = control.getDateInfoItem(0);
                                if (list2 != null)
                                {
                                    foreach (InfoItem item in list2)
                                    {
                                        item.text_title.Text = "";
                                        item.Height = 16.0;
                                        this.stackPanel_infoitem.Children.Add(item);
                                    }
                                }
                            }
                            foreach (InfoItem item2 in list)
                            {
                                // Container type 0 or normal mode binds each title to the main
                                // control; other cases use the "SimpleTitle" style.
                                if ((this.techcontrol.iContainerType == 0)
                                    || this.pMainCtrl.TC_isNormalType
                                )
                                {
                                    item2.SetTitleBinding(this.mainControl);
                                }
                                else
                                {
                                    item2.SetTitleStyle("SimpleTitle");
                                }
                                container.item_panel.Children.Add(item2);
                            }
                            this.stackPanel_infoitem.Children.Add(container);
                            this.techList.Add(container);
                        }
                    }
                    else if (this.rowIndex == 0)
                    {
                        control.IsHitTestVisible = true;
                    }
                    // A companion class named typeName + "_Scale", e.g.
                    // "TechLine.Components.Base.Background_Scale", is looked up in the same
                    // assembly, with a plain BaseScale when absent. The scale goes into the column
                    // Init made visible and becomes the control's TC_ScaleInterface.
                    type = assembly.GetType(typeName + "_Scale");
                    {
                        BaseScale scale = null;
                        if (type != null)
                        {
                            scale = Activator.CreateInstance(type) as BaseScale;
                        }
                        else
                        {
                            scale = new BaseScale();
                        }
                        if (scale != null)
                        {
                            scale.TC_row = Grid.GetRow(this);
                            scale.mainCtrl = this.mainControl as MultiMainControl;
                            scale.TC_SetComponent(int.Parse(chartType), techParams);
                            scale.IsHitTestVisible = false;
                            scale.TC_Container = this.techcontrol.iContainerType;
                            if (!this.mainControl.TC_isLeftScalse)
                            {
                                this.Scales_R.Children.Add(scale);
                            }
                            else
                            {
                                this.Scales_L.Children.Add(scale);
                            }
                            control.TC_ScaleInterface = scale;
                        }
                        // Normal mode treats every control as container type 0.
                        if (this.pMainCtrl.TC_isNormalType)
                        {
                            control.TC_Container = 0;
                        }
                        else
                        {
                            control.TC_Container = this.techcontrol.iContainerType;
                        }
                        // With three or more fields, index 2 becomes the title, whatever role that
                        // field played in parsing.
                        if (source.Length > 2)
                        {
                            control.TC_Title = source[2];
                        }
                        control.TC_SetComponent(techParams);
                        // Inserting at Count - 1 keeps the last child, the foundation after Init,
                        // on top of the z-order; Init passes false so the background and
                        // foundation are appended in order.
                        if (isInsert)
                        {
                            this.Charts.Children.Insert(this.Charts.Children.Count - 1, control);
                        }
                        else
                        {
                            this.Charts.Children.Add(control);
                        }
                        // Registers the control with the main control and its message group; a
                        // KBar is also handed to TC_AddMainKBar.
                        this.mainControl.TC_AddComponent(control);
                        Func.RegisterMessage(control, this.mainControl.TC_GroupName, false);
                        if ((control is KBar))
                        {
                            this.mainControl.TC_AddMainKBar(control);
                        }
                        // With data already loaded, feeding and drawing are deferred to
                        // ContextIdle so they run after layout; isDrop is read and cleared inside
                        // that callback, so with no data it stays set until a later call.
                        if (this.mainControl.TC_DataList_All.Count != 0)
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                this.mainControl.TC_SetTechData(control, true);
                                this.mainControl.TC_SetViewLimit(control, true);
                                // A positive TC_changeViews lets the main control redraw its
                                // views; otherwise only this control and the foundation are drawn.
                                if (this.mainControl.TC_changeViews > 0)
                                {
                                    this.mainControl.TC_DrawChangeViews();
                                }
                                else
                                {
                                    control.TC_DrawTech();
                                    this.foundation.TC_DrawTech();
                                }
                                // A dropped indicator shows its values at the current mouse index
                                // straight away, for container type 0 or normal mode.
                                if (this.isDrop && ((this.techcontrol.iContainerType == 0)
                                    || this.pMainCtrl.TC_isNormalType)
                                )
                                {
                                    control.TC_ShowInfo(this.techcontrol.GetMouseIdx);
                                }
                                this.isDrop = false;
                            }));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure here, such as a missing assembly or an index outside the fields, is
                // logged at DEBUG with its stack trace only.
                Func.SystemLogger(
                    Define.LogStatus.DEBUG, this, new string[] { exception.StackTrace }
                );
            }
            return baseControl;
        }

        /// <summary>
        /// Handles only descriptors whose second field is "5", and only when TC_GetMainKBar(0)
        /// returns a bar. The item from TechOrder2.OrderItem is tagged with that bar and this
        /// pane's rowIndex and registered on the group and order channels, then the command
        /// "Order:X:Y::5:&lt;first field&gt;" carries the drop point to the group.
        /// </summary>
        public void CreateOrderTag(string sparam, Point putPoint)
        {
            string[] strArray = sparam.Split(new char[] { ':' });
            // Logs the same text as CreateTechLine when fewer than two fields are given.
            if (strArray.Length < 2)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR, this, new string[] { "CreateTechLine-Param Error!" }
                );
            }
            else
            {
                string str = strArray[0];
                string str2 = strArray[1];
                BaseControl control = this.mainControl.TC_GetMainKBar(0);
                if (control != null)
                {
                    if (str2 == "5")
                    {
                        Type type = Assembly.Load("TechOrder2").GetType("TechOrder2.OrderItem");
                        if (!(type == null))
                        {
                            try
                            {
                                UserControl content = Activator.CreateInstance(type) as UserControl;
                                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                                dictionary.Add("techline", control);
                                dictionary.Add("containerRow", this.rowIndex);
                                content.Tag = dictionary;
                                Func.RegisterMessage(content, this.mainControl.TC_GroupName, false);
                                Func.RegisterMessage(content, this.mainControl.TC_OrderMsg, false);
                                string text = string.Format("Order:{0}:{1}:{2}:{3}:{4}", new object[] { putPoint.X, putPoint.Y, "", str2, str });
                                Func.SendMessage(this, Define.MessageType.Command, text, this.mainControl.TC_GroupName);
                            }
                            catch (Exception exception)
                            {
                                Func.SystemLogger(
                                    Define.LogStatus.DEBUG, this, new string[] { exception.StackTrace }
                                );
                            }
                        }
                    }
                }
            }
        }

        private void grid_DragLeave(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// An indicator drag is accepted only when its chart type matches the entry at techList[1],
        /// unlike CreateTechLine, which checks techList[0]; with fewer than two entries or no tag
        /// there, the effect is left unchanged. A dragged user control is accepted only on the pane
        /// whose rowIndex equals its int Tag, and its top follows 48 units above the pointer.
        /// </summary>
        private void grid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem data = e.Data.GetData("AddToCanvas") as ListBoxItem;
                if ((data.Tag != null) && (this.techList.Count > 1))
                {
                    InfoItemContainer container = this.techList[1];
                    if (container.Tag != null)
                    {
                        string[] separator = container.Tag.ToString().Split(new char[] { ':' });
                        string str2 = data.Tag.ToString().Split(new char[] { ':' })[0];
                        if (separator[0] != str2)
                        {
                            e.Effects = DragDropEffects.None;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            else if (this.mainControl.TC_DragUserCtrl != null)
            {
                if ((int)this.mainControl.TC_DragUserCtrl.Tag != this.rowIndex)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Copy;
                    Canvas.SetTop(this.mainControl.TC_DragUserCtrl, e.GetPosition(this).Y - 48.0);
                }
            }
        }

        /// <summary>
        /// Adds a dropped indicator the same way AddTechIndex does; other drag formats are ignored
        /// here.
        /// </summary>
        private void grid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem data = e.Data.GetData("AddToCanvas") as ListBoxItem;
                if (data.Tag != null)
                {
                    this.isDrop = true;
                    this.CreateTechLine(data.Tag.ToString(), true, false);
                }
            }
        }

        private void grid_line_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Must run before the members that read the controllers; mCtrl has to be a
        /// MultiMainControl or the cast throws.
        /// </summary>
        public void Init(MainControlInterface mCtrl, DrawControlInterface dCtrl, TechLineControlInterface tCtrl)
        {
            this.mainControl = mCtrl;
            this.pMainCtrl = (MultiMainControl)mCtrl;
            this.drawControl = dCtrl;
            this.techcontrol = tCtrl;
            this.customFileName = this.mainControl.TC_customFileName;
            this.defaultTechline = this.mainControl.TC_defaultTechline;
            this.mainControl.TC_SetGlobalBinding(this.TechBorder, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null);
            // Only one scale column is used: the right gets TC_ScalseWidth and the left is zeroed
            // and hidden, or the reverse when the main control asks for left scales.
            if (!this.mainControl.TC_isLeftScalse)
            {
                this.mainControl.TC_SetGlobalBinding(
                    this.ScaleBorder_R, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null
                );
                this.grid_R.Width = this.mainControl.TC_ScalseWidth;
                this.grid_L.Width = 0.0;
                this.grid_L.Visibility = Visibility.Hidden;
            }
            else
            {
                this.m_isLeftScale = true;
                this.mainControl.TC_SetGlobalBinding(
                    this.ScaleBorder_L, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null
                );
                this.grid_R.Width = 0.0;
                this.grid_L.Width = this.mainControl.TC_ScalseWidth;
                this.grid_R.Visibility = Visibility.Collapsed;
            }
            // Background and foundation go through CreateTechLine and are appended, background
            // first; the background's scale becomes a main scale, which TC_Clear removes again.
            // The as casts leave a field null if creation fails.
            this.background = this.CreateTechLine("0:TechLine.Components.Base.Background", false, false) as TechLine.Components.Base.Background;
            this.mainControl.TC_AddMainScale((BaseScale)this.background.TC_ScaleInterface);
            this.foundation = this.CreateTechLine("0:TechLine.Components.Base.Foundation", false, true) as TechLine.Components.Base.Foundation;
            this.mainControl.TC_AddTechContainer(this);
            // Non-zero container types take header and bottom heights from the main control for
            // rows 0 and 2 of all three grids.
            if (this.techcontrol.iContainerType != 0)
            {
                this.grid_M.RowDefinitions[0].Height = new GridLength((double)this.mainControl.TC_ShiftHeader);
                this.grid_R.RowDefinitions[0].Height = new GridLength((double)this.mainControl.TC_ShiftHeader);
                this.grid_L.RowDefinitions[0].Height = new GridLength((double)this.mainControl.TC_ShiftHeader);
                this.grid_M.RowDefinitions[2].Height = new GridLength((double)this.mainControl.TC_ShiftBottom);
                this.grid_R.RowDefinitions[2].Height = new GridLength((double)this.mainControl.TC_ShiftBottom);
                this.grid_L.RowDefinitions[2].Height = new GridLength((double)this.mainControl.TC_ShiftBottom);
            }
            // The foundation receives the current drawing mode; a positive mode shows a pen
            // cursor, -1 an arrow, and any other value leaves the cursor as it is.
            this.foundation.TC_LineCommand(this.drawControl.TC_DrawLineType);
            if (this.drawControl.TC_DrawLineType > 0)
            {
                this.Charts.Cursor = Cursors.Pen;
            }
            else if (this.drawControl.TC_DrawLineType == -1)
            {
                this.Charts.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Joins the tags of containers that still hold a control with '`': tags "0:A.B" and
        /// "0:C.D" give "0:A.B`0:C.D", one group in the defaultTechline format. Empty tags are
        /// skipped, a negative row gives "", and on an error it is logged and the string built so
        /// far is returned.
        /// </summary>
        public string GetDefaultTechLine()
        {
            string str = "";
            if (Grid.GetRow(this) >= 0)
            {
                try
                {
                    foreach (InfoItemContainer container in this.techList)
                    {
                        if (container.m_techline != null)
                        {
                            container.m_techline.TC_GetParameter();
                            string item = container.Tag.ToString();
                            if (item != "")
                            {
                                if (str != "")
                                {
                                    str = str + "`";
                                }
                                str = str + item;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Func.SystemLogger(
                        Define.LogStatus.DEBUG, this, new string[] { exception.StackTrace }
                    );
                }
            }
            return str;
        }

        /// <summary>
        /// Rebuilds this pane's indicators from the saved file or else from defaultTechline, then
        /// shows the empty-pane label if techList is still empty.
        /// </summary>
        public void RestoreStatus(string spath = "")
        {
            int row = -1;
            row = Grid.GetRow(this);
            if (row >= 0)
            {
                if (string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }
                // spath, customFileName, the row and "Tech.txt" are run together: customFileName
                // "A" and row 2 end in "A2Tech.txt", the same name SaveStatus writes.
                string path = string.Format("{0}{1}{2}{3}", new object[] { spath, this.customFileName, row, "Tech.txt" });
                if (path == "")
                {
                    return;
                }
                bool flag = true;
                // Each non-empty line is one descriptor; restored lines are not drops, so they
                // keep their own parameters.
                if (File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        string str2;
                        while ((str2 = reader.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(str2))
                            {
                                this.CreateTechLine(str2, true, false);
                                flag = false;
                            }
                        }
                        reader.Close();
                    }
                }
                else
                {
                    // With no file, row r uses group r/2 for r > 0 and group 0 for row 0: rows 1,
                    // 2, 3 and 4 map to groups 0, 1, 1 and 2, and a row beyond the groups gets
                    // nothing. Every '`' entry, even empty, goes to CreateTechLine, which logs and
                    // skips one with fewer than two fields.
                    string[] strArray2 = this.defaultTechline.Split(new char[] { ';' });
                    int num3 = row;
                    if (num3 > 0)
                    {
                        num3 /= 2;
                    }
                    if (num3 < strArray2.Count<string>())
                    {
                        string[] strArray3 = strArray2[num3].Split(new char[] { '`' });
                        for (int i = 0; i < strArray3.Count<string>(); i++)
                        {
                            this.CreateTechLine(strArray3[i], true, false);
                        }
                        flag = false;
                    }
                }
                // Row 0 falls back to group 0 when nothing was read; since Split always returns at
                // least one element, this runs only when the file existed but held no non-empty
                // line.
                if (row == 0)
                {
                    if (flag)
                    {
                        string[] strArray4 = this.defaultTechline.Split(new char[] { ';' });
                        if (0 < strArray4.Count<string>())
                        {
                            string[] strArray2 = strArray4[0].Split(new char[] { '`' });
                            for (int j = 0; j < strArray2.Count<string>(); j++)
                            {
                                this.CreateTechLine(strArray2[j], true, false);
                            }
                        }
                    }
                }
            }
            // Checks techList, so a pane whose indicators produced no info items also shows the
            // label.
            if (this.techList.Count == 0)
            {
                this.lblInfo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Overwrites the file RestoreStatus reads, one line per container that holds a control,
        /// with each tag's parameter field replaced by the control's current TC_GetParameter value;
        /// errors are logged.
        /// </summary>
        public void SaveStatus(string spath = "")
        {
            int row = -1;
            row = Grid.GetRow(this);
            if (row >= 0)
            {
                if (string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }
                string path = string.Format("{0}{1}{2}{3}", new object[] { spath, this.customFileName, row, "Tech.txt" });
                if (path != "")
                {
                    try
                    {
                        using (StreamWriter writer = new StreamWriter(path))
                        {
                            foreach (InfoItemContainer container in this.techList)
                            {
                                string item = "";
                                if (container.m_techline != null)
                                {
                                    item = container.m_techline.TC_GetParameter();
                                    string str3 = container.Tag.ToString();
                                    if (str3 != "")
                                    {
                                        // Only text before the first comma is kept, and with four
                                        // or more fields the last one is dropped: "0:MA:Lib.MA:5"
                                        // becomes "0:MA:Lib.MA" and "0:Lib.X" stays whole, and
                                        // each then gets ":" plus the new parameters, which
                                        // CreateTechLine reads back as the parameter field.
                                        string[] values = str3.Split(new char[] { ',' }).ElementAt<string>(0).Split(new char[] { ':' });
                                        string str4 = values[0];
                                        int count = values.Length;
                                        if (count > 3)
                                        {
                                            count--;
                                        }
                                        for (int i = 1; i < count; i++)
                                        {
                                            str4 = str4 + ":" + values[i];
                                        }
                                        str4 = str4 + ":" + item;
                                        writer.WriteLine(str4);
                                    }
                                }
                            }
                            writer.Close();
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(
                            Define.LogStatus.DEBUG, this, new string[] { exception.StackTrace }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Hidden keeps the panel's layout space, unlike Collapsed.
        /// </summary>
        public void showInfoItem(bool isVisible)
        {
            if (isVisible)
            {
                this.stackPanel_infoitem.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackPanel_infoitem.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handlers are removed first; new delegates work for that because delegates of the same
        /// method and target compare equal.
        /// </summary>
        public void TC_Clear()
        {
            this.Charts.MouseMove -= new MouseEventHandler(this.TechLineContainer_MouseMove);
            this.Charts.MouseLeave -= new MouseEventHandler(this.TechLineContainer_MouseLeave);
            this.Charts.MouseEnter -= new MouseEventHandler(this.TechLineContainer_MouseEnter);
            this.Charts.MouseLeftButtonUp -= new MouseButtonEventHandler(this.TechLineContainer_MouseLeftButtonUp);
            // Each chart child is unregistered from both message channels, has its scale view
            // cleared, is removed from the main control and closed.
            foreach (BaseControl control in this.Charts.Children)
            {
                Func.UnRegisterMessage(control, this.mainControl.TC_GroupName);
                Func.UnRegisterMessage(control, this.mainControl.TC_OrderMsg);
                control.TC_ScaleInterface.TC_ClearView();
                this.mainControl.TC_RemoveComponent(control);
                control.TC_Close();
            }
            // Undoes the TC_AddMainScale call made in Init.
            this.mainControl.TC_RemoveMainScale((BaseScale)this.background.TC_ScaleInterface);
            this.Scales_R.Children.Clear();
            this.Scales_L.Children.Clear();
            this.Charts.Children.Clear();
            foreach (InfoItemContainer container in this.techList)
            {
                container.TC_Clear();
            }
            this.techList.Clear();
            this.stackPanel_infoitem.Children.Clear();
            // The controller references are nulled last, so members that read them, such as
            // CreateTechLine, need Init to run again.
            this.mainControl = null;
            this.drawControl = null;
            this.pMainCtrl = null;
            this.techcontrol = null;
        }

        /// <summary>
        /// Always forwards to the container; for container type 2 in drawing mode -1 it also
        /// refreshes the main scale's info item for rowIndex and sends 1 to the group
        /// "DAYTRENDMOUSEIN" plus the main control's hash code.
        /// </summary>
        public void TechLineContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            this.techcontrol.canvas_MouseEnter();
            if ((this.techcontrol.iContainerType == 2) && (this.drawControl.TC_DrawLineType == -1))
            {
                BaseScale scale = this.mainControl.TC_GetMainScale(this.rowIndex);
                if (scale != null)
                {
                    scale.addInfoItem();
                }
                Func.SendMessage(this, Define.MessageType.Command, 1, "DAYTRENDMOUSEIN" + this.mainControl.TC_HashCode);
            }
        }

        /// <summary>
        /// Mirrors MouseEnter, but its message goes to "DAYTRENDMOUSEOUT" with no hash-code suffix.
        /// </summary>
        public void TechLineContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            this.techcontrol.canvas_MouseLeave();
            if ((this.techcontrol.iContainerType == 2) && (this.drawControl.TC_DrawLineType == -1))
            {
                BaseScale scale = this.mainControl.TC_GetMainScale(this.rowIndex);
                if (scale != null)
                {
                    scale.addInfoItem();
                }
                Func.SendMessage(this, Define.MessageType.Command, 1, "DAYTRENDMOUSEOUT");
            }
        }

        /// <summary>
        /// With the cursor hidden, assigning TC_ViewsCount its own value runs that property's
        /// setter again.
        /// </summary>
        public void TechLineContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((this.Charts.Cursor == Cursors.None) && (this.mainControl != null))
            {
                this.mainControl.TC_ViewsCount = this.mainControl.TC_ViewsCount;
            }
        }

        /// <summary>
        /// Forwards the move, and for container type 2 in drawing mode -1 tracks the bar under the
        /// pointer and the scale readout.
        /// </summary>
        public void TechLineContainer_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                this.techcontrol.canvas_MouseMove();
                if ((this.techcontrol.iContainerType == 2) && (this.drawControl.TC_DrawLineType == -1))
                {
                    Point position = Mouse.GetPosition(this);
                    BaseScale scale = this.mainControl.TC_GetMainScale(this.rowIndex);
                    if (scale != null)
                    {
                        // Bar index is pointer X over bar width plus the first visible bar: X 123,
                        // width 8 and TC_ViewBarIndex 100 give 15 + 100 = 115.
                        int index = ((int)(position.X / this.pMainCtrl.TC_BarWidth)) + this.pMainCtrl.TC_ViewBarIndex;
                        if (this.pMainCtrl.TC_DataList_All.Count > index)
                        {
                            string techValue = "";
                            // Y is measured from below the header, and the scale gets that bar's
                            // Open and Close divided by 1e10 and may fill techValue. A NaN result
                            // keeps the raw pointer Y; otherwise the header offset is added back,
                            // and ttH.Y follows that value.
                            double y = scale.GetYcoordinate(
                                position.Y - this.mainControl.TC_ShiftHeader, this.pMainCtrl.TC_DataList_All[index].Open / 1e10, 
                                this.pMainCtrl.TC_DataList_All[index].Close / 1e10, 
                                ref techValue
                            );
                            y = double.IsNaN(y) ? position.Y : (y + this.mainControl.TC_ShiftHeader);
                            scale.DrawInfo(y - this.mainControl.TC_ShiftHeader, ref techValue, null, false);
                            this.ttH.Y = y;
                        }
                        else
                        {
                            // Past the last loaded bar only the pointer position is drawn, with no
                            // value.
                            scale.DrawInfo(position.Y - this.mainControl.TC_ShiftHeader, null, false);
                        }
                    }
                    // The pointer X goes to the "DAYTRENDMOUSEMOVE" group whether or not a bar or
                    // scale was found.
                    Func.SendMessage(this, Define.MessageType.Command, position.X, "DAYTRENDMOUSEMOVE");
                }
            }
            catch (Exception exception)
            {
                // Errors are logged with message and stack trace, so a failed move does not leave
                // the handler.
                Func.SystemLogger(
                    Define.LogStatus.DEBUG, this, new string[] { exception.Message + " " + exception.StackTrace }
                );
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Exposes the grid that holds the background, the indicators and the foundation.
        /// </summary>
        public Grid M_Charts
        {
            get
            {
                return this.Charts;
            }
        }

        /// <summary>
        /// Exposes the empty-pane label that CreateTechLine hides and RestoreStatus shows.
        /// </summary>
        public System.Windows.Controls.Label M_Label
        {
            get
            {
                return this.lblInfo;
            }
        }
    }
}
