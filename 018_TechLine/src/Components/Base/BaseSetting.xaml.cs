/*
 * Builds a settings panel from a list of ParamControl descriptors, one grid row each, with a title
 * label and an editor bound through the descriptor's Binding. Editing a combo box, check box or
 * number box queues a recalculation and redraw of m_techline on the dispatcher, while a colour
 * change calls TC_ColorChanged directly. So m_techline must be set before the user edits anything.
 * In message-box mode the OK button, or Return handled by text_KeyDown, sets isOK and closes
 * Owner.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Describes one setting row. type picks the editor: 2 colour picker, 3 combo box, 4 check box,
    /// 5 number box with minimum 1, 6 number box with minimum bindValMin; any other value gets only
    /// the title label.
    /// </summary>
    public class ParamControl : FrameworkElement
    {
        public int type { get; set; }
        public String Title { get; set; }
        /// <summary>
        /// Split on both ':' and ',', so "A:B,C" yields the three items A, B and C, and the
        /// selection binds as an index.
        /// </summary>
        public String comboList { get; set; }
        public Binding bindObj { get; set; }
        public int bindValMax { get; set; }
        public int bindValMin { get; set; }

        public ParamControl()
        {
            type = 0;
        }
    }

    /// <summary>
    /// BaseSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BaseSetting : UserControl
    {
        /// <summary>
        /// When false, the OK button is collapsed on load. The cancel button is collapsed in the
        /// constructor in either case.
        /// </summary>
        public bool isMsgBox;
        public bool isOK;
        public Window Owner;
        public BaseControl m_techline;

        List<ParamControl> controlList = new List<ParamControl>();

        public BaseSetting()
        {
            InitializeComponent();
            this.btn_cancel.Visibility = Visibility.Collapsed;
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReDraw();
        }

        private void BaseSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isMsgBox)
            {
                this.btn_ok.Visibility = Visibility.Collapsed;
            }
        }

        private void chkbox_Click(object sender, RoutedEventArgs e) { ReDraw(); }

        private void iud_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ReDraw();
        }

        private void crPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            m_techline.TC_ColorChanged();
        }

        /// <summary>
        /// Queues the recalculation on the dispatcher instead of running it inside the editor's
        /// change event. Failures are only logged with their stack trace.
        /// </summary>
        private void ReDraw()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    // Tech data is always recomputed, but the chart is redrawn only when
                    // IsReDrawChart allows it.
                    m_techline.TC_SetTechData(true);
                    if (m_techline.IsReDrawChart())
                    {
                        m_techline.TC_DrawTech();
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Exception, this, e.StackTrace);
                }
            }));
        }

        #region " Implementation "
        /// <summary>
        /// Rebuilds the descriptor rows. Grid children added by earlier calls are not removed here.
        /// </summary>
        public void CreateItems(List<ParamControl> paramList)
        {
            controlList.Clear();
            // Keeps the first row definition and drops the rest before the new rows are inserted.
            if (Main_Grid.RowDefinitions.Count > 1) Main_Grid.RowDefinitions.RemoveRange(1, Main_Grid.RowDefinitions.Count - 1);
            for (int i = 0; i < paramList.Count; i++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                // Inserting at i pushes the kept row down, so after n descriptors it sits at index
                // n.
                Main_Grid.RowDefinitions.Insert(i, row);
                TextBlock nLabel = new TextBlock();
                nLabel.Text = paramList[i].Title;
                nLabel.VerticalAlignment = VerticalAlignment.Center;
                nLabel.Margin = new Thickness(0, 3, 10, 3);
                Grid.SetRow(nLabel, i);
                Grid.SetColumn(nLabel, 0);
                Main_Grid.Children.Add(nLabel);

                Thickness th = new Thickness(0, 3, 0, 3);
                if (paramList[i].type == 2)
                {
                    Xceed.Wpf.Toolkit.ColorPicker crPicker = new Xceed.Wpf.Toolkit.ColorPicker();
                    crPicker.Margin = th;
                    crPicker.DisplayColorAndName = true;
                    crPicker.Height = 25;
                    crPicker.AvailableColors = TempColors.GetAvailableColorList();
                    crPicker.StandardColors = TempColors.GetStandardColorList();
                    crPicker.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, paramList[i].bindObj);
                    crPicker.SelectedColorChanged += crPicker_SelectedColorChanged;
                    Grid.SetRow(crPicker, i);
                    Grid.SetColumn(crPicker, 1);
                    Main_Grid.Children.Add(crPicker);
                }
                else if (paramList[i].type == 3)
                {
                    ComboBox cbo = new ComboBox();
                    cbo.Margin = th;
                    String[] tempArr = paramList[i].comboList.Split(new char[] { ':', ',' });
                    foreach (String str in tempArr)
                    {
                        cbo.Items.Add(str);
                    }
                    cbo.SetBinding(Selector.SelectedIndexProperty, paramList[i].bindObj);
                    cbo.SelectionChanged += cbo_SelectionChanged;
                    Grid.SetRow(cbo, i);
                    Grid.SetColumn(cbo, 1);
                    Main_Grid.Children.Add(cbo);
                }
                else if (paramList[i].type == 4)
                {
                    CheckBox chk = new CheckBox();
                    chk.Margin = th;
                    chk.VerticalAlignment = VerticalAlignment.Center;
                    chk.SetBinding(ToggleButton.IsCheckedProperty, paramList[i].bindObj);
                    // The descriptor is kept in Tag so the editor can be traced back to its
                    // setting.
                    chk.Tag = paramList[i];
                    chk.Click += new RoutedEventHandler(chkbox_Click);
                    Grid.SetRow(chk, i);
                    Grid.SetColumn(chk, 1);
                    Main_Grid.Children.Add(chk);
                }
                else if (paramList[i].type == 5)
                {

                    Xceed.Wpf.Toolkit.IntegerUpDown iud = new Xceed.Wpf.Toolkit.IntegerUpDown();
                    iud.Margin = th;
                    // Type 5 fixes the minimum at 1 and ignores bindValMin.
                    iud.Minimum = 1;
                    iud.Maximum = paramList[i].bindValMax;
                    iud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[i].bindObj);
                    iud.Tag = paramList[i];
                    iud.ValueChanged += iud_ValueChanged;
                    Grid.SetRow(iud, i);
                    Grid.SetColumn(iud, 1);
                    Main_Grid.Children.Add(iud);
                }
                else if (paramList[i].type == 6)
                {

                    Xceed.Wpf.Toolkit.IntegerUpDown iud = new Xceed.Wpf.Toolkit.IntegerUpDown();
                    iud.Margin = th;
                    iud.Minimum = paramList[i].bindValMin;
                    iud.Maximum = paramList[i].bindValMax;
                    iud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[i].bindObj);
                    iud.Tag = paramList[i];
                    iud.ValueChanged += iud_ValueChanged;
                    Grid.SetRow(iud, i);
                    Grid.SetColumn(iud, 1);
                    Main_Grid.Children.Add(iud);
                }

                controlList.Add(paramList[i]);
            }
            
            // Row n+1 is one past the last row index n. Grid places out-of-range rows in its last
            // row, the kept one.
            Grid.SetRow(group_result, paramList.Count + 1);
        }
        #endregion

        /// <summary>
        /// Return acts like the OK button.
        /// </summary>
        private void text_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btn_ok_Click(null, null);
            }
        }
        #region " Event Handler "
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marks the dialog as accepted and closes the hosting window if one was set.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.isOK = true;
            if (this.Owner != null)
            {
                this.Owner.Close();
            }
        }
        #endregion
    }
}
