/*
 * Drawing toolbar: draw-type buttons, a line-width combo and a color picker push each choice into
 * the DrawControlInterface given to setMainControl. Extra buttons come from the container's line
 * list, where each entry maps a type number to an image, a line class name and a tooltip resource.
 * Clicking a button sets the draw type, broadcasts it on the container's draw-type channel so
 * other listeners there uncheck their buttons, and creates the line class by reflection the first
 * time that type is used. setMainControl must run before the handlers, which all use drawControl;
 * TC_Clear unregisters and drops the references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection; 

using Xceed.Wpf.Toolkit;

using TechLine;
using TechLine.Controller;
using TechLine.DrawLine;

using I4Framework;

using System.Data;

namespace TechApp
{
    /// <summary>
    /// DrawControl.xaml 的互動邏輯
    /// </summary>
    public partial class DrawControl : UserControl
    {
        public MainControlInterface mainControl = null;
        public DrawControlInterface drawControl = null;
        /// <summary>
        /// Order is the XAML button first, then loaded buttons in list order; the count also gives
        /// each new button's insert position in drawPanel.
        /// </summary>
        private List<ToggleButton> drawBtnList = new List<ToggleButton>();
        private List<String> LineList = new List<String>();
        /// <summary>
        /// Maps a draw type to the full class name used for lazy creation in btn_drawLine_Click.
        /// </summary>
        private Dictionary<int, String> mapLine = new Dictionary<int, string>(); 
        private DataTable tbline = null;
        public int m_type = 0; 
        public DrawControl()
        {
            InitializeComponent();
            // Added first so that loaded buttons are inserted after it.
            drawBtnList.Add(btn_drawLine1);
            foreach (ToggleButton btn in drawBtnList)
            {
                btn.Click += btn_drawLine_Click;
            }
            colorPicker.SelectedColorChanged +=colorPicker_SelectedColorChanged;
            colorPicker.AvailableColors   = TechLine.TempColors.GetAvailableColorList();
            colorPicker.StandardColors = TechLine.TempColors.GetStandardColorList();
            btn_drawLineReverse.Click +=btn_drawLineReverse_Click;
            btn_drawLineClear.Click +=btn_drawLineClear_Click;
        }

        /// <summary>
        /// 設定主控制台
        /// </summary>
        /// <param name="mainCtrl"></param>
        public void setMainControl(Object mainCtrl)
        {
            try
            {
                // Both casts use the same object. If it is not a DrawControlInterface, the next
                // line throws and the catch logs it, skipping the rest of setup.
                mainControl = mainCtrl as MainControlInterface;
                drawControl = mainCtrl as DrawControlInterface;
                drawControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);
                Func.RegisterMessage(this, drawControl.TC_DrawType);

                // Each entry reads "type;image;class;tooltip key"; entries without exactly four
                // parts are skipped.
                LineList = drawControl.TC_LoadLineList();
                for (int i = 0; i < LineList.Count; i++)
                {
                    var part = LineList[i].Split(';');
                    if (part.Length == 4)
                        AddDrawButton(part);
                }
                //****************** 指定劃先寬度大小 ******************
                tbline = new DataTable("DRAWSET");
                tbline.Columns.Add("WIDTH", typeof(int));
                tbline.DefaultView.AllowDelete = false;
                tbline.DefaultView.AllowEdit = false;
                tbline.DefaultView.AllowNew = false;
                tbline.DefaultView.ApplyDefaultSort = false;
                for (int i = 0; i < 5; i++)
                {
                    // The initial value i is overwritten with i + 1, so the rows hold widths 1 to
                    // 5.
                    tbline.Rows.Add(i);
                    tbline.Rows[i]["WIDTH"] = i + 1;
                }
                //**************************************
                cboLine.DataContext = tbline;
                // A Binding with no path binds ItemsSource to the DataContext itself, so the combo
                // lists the table; index 0 means width 1.
                Binding b = new Binding();
                cboLine.SetBinding(ComboBox.ItemsSourceProperty, b);
                cboLine.SelectedIndex = 0;
                cboLine.Style   = Func.GetResource("TechApp.LineComboBox") as Style;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        public void TC_Clear()
        {
            // Must unregister before drawControl is nulled, because the channel name comes from
            // it.
            Func.UnRegisterMessage(this, drawControl.TC_DrawType);
            mainControl = null;
            drawControl = null;
            drawBtnList.Clear();
        }

        // callback function
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            // Any draw-type change announced by another sender clears this toolbar's selection.
            if (Group as String == drawControl.TC_DrawType && sender != this)
            {
                foreach (ToggleButton btn in drawBtnList)
                {
                    btn.IsChecked = false;
                }
            }
        }

        private void AddDrawButton(String[] content)
        {
            ToggleButton toggleButton = new ToggleButton();  
            toggleButton.Width  = 24;
            toggleButton.Height    = 24; 
            // Inserting at the current button count keeps the new button right after the earlier
            // buttons.
            drawPanel.Children.Insert(drawBtnList.Count, toggleButton);
            drawBtnList.Add(toggleButton);
            // int.Parse throws on a non-numeric type, and the catch in setMainControl then skips
            // the remaining entries.
            int type = int.Parse(content[0]);
            // A type of 0 or less leaves a bare button with no tag, content or click handler.
            if (type > 0)
            {
                toggleButton.Tag = type;
                Image img = new Image();
                // Uses the image only when the file exists and loads; otherwise the image name is
                // shown as text.
                if (File.Exists(Prop.AppDictionariesAPath + "Images\\" + content[1]))
                    img.Source = Func.GetBitmapImage(this, content[1]);
                if (img.Source != null)
                    toggleButton.Content = img;
                else
                    toggleButton.Content = content[1];
                toggleButton.ToolTip = Func.GetResource(content[3]).ToString();
                toggleButton.Click += btn_drawLine_Click;
                // A repeated type makes Dictionary.Add throw.
                mapLine.Add(type, content[2]);
            }
        }

        public ToggleButton TC_getDrawButton(int isel)
        {
            // An index at or beyond the count returns null.
            if (drawBtnList.Count > isel)
                return drawBtnList[isel];
            return null;
        }

        #region 按鈕、選項處理事件
        private void btn_drawLineClear_Click(object sender, RoutedEventArgs e)
        {
            if (drawControl.TC_DrawLineControl != null)
            {
                drawControl.TC_drawLineClear();
            }
        }

        private void btn_drawLineReverse_Click(object sender, RoutedEventArgs e)
        {
            if (drawControl.TC_DrawLineControl != null)
            {
                drawControl.TC_drawLineReverse();
            }
        }

        private void cboLine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Row i of the width table holds i + 1, so the index maps straight to the width.
            drawControl.TC_DrawLineWidth = cboLine.SelectedIndex + 1;
        }

        void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            drawControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);
        }

        private void btn_drawLine_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            // Every draw button needs an integer Tag.
            int isel = int.Parse(btn.Tag.ToString());
            foreach (ToggleButton drawBtn in drawBtnList)
            {
                drawBtn.IsChecked = false;
            }
            drawControl.TC_DrawLineType = isel;
            btn.IsChecked = true;
            // Broadcasting on the draw-type channel also reaches this control, whose handler
            // ignores messages it sent itself.
            Func.SendMessage(this, Define.MessageType.Command, isel, drawControl.TC_DrawType);
            // Each line class is created once per type, then kept by the container.
            if (drawControl.TC_DrawLineClass(isel) == null)
            {
                if (mapLine.ContainsKey(isel))
                {
                    // The first segment names the assembly, and the rejoined segments give the
                    // full type name; for "A.B.C", assembly "A" is searched for type "A.B.C".
                    var temps = mapLine[isel].Split('.');
                    Assembly asm  = Assembly.Load(temps[0]);
                    Type type = null;
                    var spath = temps[0];
                    for (int i = 1; i < temps.Length; i++)
                    {
                        spath = spath + "." + temps[i];
                    }
                    type = asm.GetType(spath);
                    // If the type is not found, nothing is registered, so the next click tries
                    // again.
                    if (type == null) { return; }

                    var lineClass = Activator.CreateInstance(type) as BaseDrawLine;
                    // An instance that is not a BaseDrawLine is not registered.
                    if (lineClass != null)
                        drawControl.TC_AddLineClass(isel, lineClass);
                }
            }
        }
        #endregion
    }
}
