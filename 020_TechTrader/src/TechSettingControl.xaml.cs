/*
 * Provides a WPF settings panel for chart display options: candle and chart colors, bar type, the
 * min/max and last-price checkboxes, and a bar offset. Each change is written through
 * Func.SetAppCommonProperty as a prefixed "n:value" string. loadValue must run first, with a
 * TechControl that yields a main K-bar chart; until then techline stays null and every change
 * handler does nothing. On the first load that finds a chart, each picker, the combo and both
 * checkboxes are bound to the controller's global settings. Two reset buttons ask for
 * confirmation, then load stored defaults back into the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;

namespace TechTrader
{
    public partial class TechSettingControl : UserControl
    {
        /// <summary>
        /// Chart returned by GetMainKBarChart; it is replaced on every loadValue call, and while it
        /// is null the change handlers skip both redrawing and saving.
        /// </summary>
        private BaseControl techline = null;
        /// <summary>
        /// Controller that holds the bar offset and view count and performs redraws; it is also
        /// replaced on every loadValue call.
        /// </summary>
        private MultiMainControl mainCtrl = null;
        /// <summary>
        /// Set once binding setup has run, so later loadValue calls refresh techline and mainCtrl
        /// but do not bind the controls a second time.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// These four brush settings are static, so every instance shares them; each instance's
        /// first successful load overwrites them.
        /// </summary>
        private static BaseProperty<Brush> m_upBrush;
        private static BaseProperty<Brush> m_dnBrush;
        private static BaseProperty<Brush> m_parBrush;
        private static BaseProperty<Brush> m_background;
        public TechSettingControl()
        {
            InitializeComponent();
            // Each picker's handler saves its new color as soon as the selection changes; no
            // redraw is requested from these handlers.
            upColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(upColor_SelectedColorChanged);
            dnColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(dnColor_SelectedColorChanged);
            parColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(parColor_SelectedColorChanged);
            ChartBackground.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartBackground_SelectedColorChanged);
            ChartFontColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartFontColor_SelectedColorChanged);
            ChartBorderColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartBorderColor_SelectedColorChanged);
            GridLineColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(GridLineColor_SelectedColorChanged);
            CrossLineColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(CrossLineColor_SelectedColorChanged);
            ChartTitleColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartTitleColor_SelectedColorChanged);
            this.txt_kbar.ValueChanged += new RoutedPropertyChangedEventHandler<object>(txt_kbar_ValueChanged);

            // The resource text is split on both ':' and ',' and every piece becomes a combo item
            // in order, so SelectedIndex is a position in that list; an empty text still yields
            // one empty item.
            string[] kName = Func.GetResource("TechLine.KBar.k02", "").ToString().Split(new char[] { ':', ',' });
            foreach (string s in kName)
            {
                cbo_kType.Items.Add(s);

            }
            // Attached only after the list is filled.
            cbo_kType.SelectionChanged += new SelectionChangedEventHandler(cbo_kType_SelectionChanged);
            chk_MinMax.Click += new RoutedEventHandler(chk_MinMax_Click);
            chk_LastPrice.Click += new RoutedEventHandler(chk_LastPrice_Click);
        }

        /// <summary>
        /// Saves "4:" followed by the picker's color text; the same prefix is used by all nine
        /// color handlers.
        /// </summary>
        void CrossLineColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, CrossLineColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.CrossLineColor.ToString(), text, false);
            }


        }

        /// <summary>
        /// The first guard ignores an emptied spin box. The second ignores a value equal to the
        /// current offset, which is what happens when loadValue copies the offset into the box. The
        /// recalculation and redraw calls run only after the new offset is stored. The offset is
        /// saved as a plain number without a prefix, for example "5".
        /// </summary>
        void txt_kbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!txt_kbar.Value.HasValue)
            {
                return;
            }
            if (mainCtrl.TC_KbarOffset == txt_kbar.Value.Value)
            {
                return;
            }
            if (techline != null)
            {
                mainCtrl.TC_KbarOffset = this.txt_kbar.Value.Value;
                mainCtrl.GetViewMaxMin();
                mainCtrl.SetTechData(false);
                mainCtrl.DrawTechs(false);

                Func.SetAppCommonProperty("KbarOffset", this.txt_kbar.Value.Value.ToString());
            }
        }

        /// <summary>
        /// Redraws only while the panel is visible, but the setting is saved either way, as "3:1"
        /// when checked and "3:0" when not.
        /// </summary>
        void chk_LastPrice_Click(object sender, RoutedEventArgs e)
        {
            if (techline != null)
            {
                if (IsVisible)
                {
                    mainCtrl.DrawTechs(false);
                }
                string text = string.Format("{0}:{1}", 3, (chk_LastPrice.IsChecked.Value ? 1 : 0));
                Func.SetAppCommonProperty(GlobalSettingKey.LastPrice.ToString(), text, false);

            }
        }

        /// <summary>
        /// Follows the same steps as the last-price handler: redraw if visible, then save "3:1" or
        /// "3:0".
        /// </summary>
        void chk_MinMax_Click(object sender, RoutedEventArgs e)
        {
            if (techline != null)
            {
                if (IsVisible)
                {
                    mainCtrl.DrawTechs(false);
                }
                string text = string.Format("{0}:{1}", 3, (chk_MinMax.IsChecked.Value ? 1 : 0));
                Func.SetAppCommonProperty(GlobalSettingKey.MinMax.ToString(), text, false);

            }
        }

        /// <summary>
        /// Unlike the checkbox handlers, this one passes true to DrawTechs. The saved text is "1:"
        /// plus the index, so the third item gives "1:2", and no selection gives "1:-1".
        /// </summary>
        void cbo_kType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (techline != null)
            {
                if (IsVisible)
                {
                    mainCtrl.DrawTechs(true);
                }
                string text = string.Format("{0}:{1}", 1, cbo_kType.SelectedIndex);
                Func.SetAppCommonProperty(GlobalSettingKey.KType.ToString(), text, false);

            }
        }

        /// <summary>
        /// Saves the title color with the "4:" prefix and does not redraw.
        /// </summary>
        void ChartTitleColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, ChartTitleColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.ChartTitleColor.ToString(), text, false);
            }
        }

        /// <summary>
        /// Saves the grid-line color with the "4:" prefix and does not redraw.
        /// </summary>
        void GridLineColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, GridLineColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.GridLineColor.ToString(), text, false);
            }
        }

        /// <summary>
        /// Saves the border color with the "4:" prefix and does not redraw.
        /// </summary>
        void ChartBorderColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, ChartBorderColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.ChartBorderColor.ToString(), text, false);

            }
        }

        /// <summary>
        /// Saves the font color with the "4:" prefix and does not redraw.
        /// </summary>
        void ChartFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, ChartFontColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.ChartFontColor.ToString(), text, false);
            }
        }

        /// <summary>
        /// Saves the background color with the "4:" prefix and does not redraw.
        /// </summary>
        void ChartBackground_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, ChartBackground.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.ChartBackground.ToString(), text, false);
            }
        }

        /// <summary>
        /// Saves the par color with the "4:" prefix and does not redraw.
        /// </summary>
        void parColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, parColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.ParColor.ToString(), text, false);
            }
        }

        /// <summary>
        /// Saves the down color with the "4:" prefix and does not redraw.
        /// </summary>
        void dnColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, dnColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.DnColor.ToString(), text, false);

            }
        }

        /// <summary>
        /// Saves the up color with the "4:" prefix and does not redraw.
        /// </summary>
        void upColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                string text = string.Format("{0}:{1}", 4, upColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.UpColor.ToString(), text, false);
            }
        }


        /// <summary>
        /// If the first call finds no chart, isInit stays false and a later call retries the setup.
        /// Once techline is set, the bindings created below may change control values. That fires
        /// the change handlers, which then save the bound values back.
        /// </summary>
        public void loadValue(TechControl obj)
        {

            techline = obj.GetMainKBarChart();
            mainCtrl = obj.GetMainCtrl;
            if (!isInit && techline != null)
            {
                isInit = true;
                // The spin box range ends one below the controller's view count; for example, 100
                // views allow offsets from 0 to 99.
                txt_kbar.Value = mainCtrl.TC_KbarOffset;
                txt_kbar.Maximum = mainCtrl.TC_defaultViews - 1;
                // Each global color is looked up with a fallback brush of red, green, white or
                // black.
                m_upBrush = techline.GetGlobalProperty(GlobalSettingType.Color, GlobalSettingKey.UpColor.ToString(), Brushes.Red) as BaseProperty<Brush>;
                m_dnBrush = techline.GetGlobalProperty(GlobalSettingType.Color, GlobalSettingKey.DnColor.ToString(), Brushes.Green) as BaseProperty<Brush>;
                m_parBrush = techline.GetGlobalProperty(GlobalSettingType.Color, GlobalSettingKey.ParColor.ToString(), Brushes.White) as BaseProperty<Brush>;
                m_background = techline.GetGlobalProperty(GlobalSettingType.Color, GlobalSettingKey.ChartBackground.ToString(), Brushes.Black) as BaseProperty<Brush>;
                // Color pickers bind through a brush-to-color converter. The combo index and the
                // checkbox states below bind without a converter.
                mainCtrl.TC_SetGlobalBinding(upColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.UpColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(dnColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.DnColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(parColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ParColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(ChartBackground, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartBackground, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(ChartFontColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartFontColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(ChartTitleColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartTitleColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(ChartBorderColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartBorderColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(GridLineColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.GridLineColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(CrossLineColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.CrossLineColor, new BrushToColorValueConverter());
                mainCtrl.TC_SetGlobalBinding(cbo_kType, Selector.SelectedIndexProperty, GlobalSettingKey.KType, null);
                mainCtrl.TC_SetGlobalBinding(chk_MinMax, ToggleButton.IsCheckedProperty, GlobalSettingKey.MinMax, null);
                mainCtrl.TC_SetGlobalBinding(chk_LastPrice, ToggleButton.IsCheckedProperty, GlobalSettingKey.LastPrice, null);
            }
        
        }

        /// <summary>
        /// Writes only the two checkbox settings, in the same "3:1" or "3:0" form used by their
        /// click handlers; colors, bar type and offset are not written here.
        /// </summary>
        public void saveValue()
        {
            string text = string.Format("{0}:{1}", 3, (chk_MinMax.IsChecked.Value ? 1 : 0));
            Func.SetAppCommonProperty(GlobalSettingKey.MinMax.ToString(), text, false);
            text = string.Format("{0}:{1}", 3, (chk_LastPrice.IsChecked.Value ? 1 : 0));
            Func.SetAppCommonProperty(GlobalSettingKey.LastPrice.ToString(), text, false);
        }

        /// <summary>
        /// Any answer other than Cancel goes ahead. Each default is stored as "prefix:value", and
        /// the text after the first ':' is parsed as a color, so "4:Red" yields Red.
        /// </summary>
        private void btn_default1_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Func.GetResource("TechTrader.k52").ToString(), Func.GetResource("TechTrader.k51").ToString(), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
          
            try
            {
                string[] s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.UpColor.ToString(), "").ToString().Split(new char[] { ':' });
                string val = s[1];
                // Assigning SelectedColor fires that picker's handler, which saves the restored
                // color when a chart is loaded.
                upColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.DnColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                dnColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.ParColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                parColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.ChartBackground.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                ChartBackground.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.ChartFontColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                ChartFontColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.ChartTitleColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                ChartTitleColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.GridLineColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                GridLineColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.ChartBorderColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                ChartBorderColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.CrossLineColor.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                CrossLineColor.SelectedColor = (Color)ColorConverter.ConvertFromString(val);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);

            }
        }

        /// <summary>
        /// Restores the offset, the two checkboxes and the bar type from their stored defaults
        /// after confirmation.
        /// </summary>
        private void btn_default2_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Func.GetResource("TechTrader.k53").ToString(), Func.GetResource("TechTrader.k51").ToString(), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
            try
            {
                // The offset default is a plain number with a fallback of "0"; the spin box change
                // handler then redraws and saves it.
                txt_kbar.Value = int.Parse(Func.GetAppCommonDefaultProperty("KbarOffset", "0").ToString());

                string[] s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.MinMax.ToString(), "").ToString().Split(new char[] { ':' });
                string val = s[1];
                // Only the text "1" checks the box; any other value unchecks it. Setting IsChecked
                // from code does not raise Click, so the checkbox handlers neither redraw nor save
                // here.
                if (val == "1")
                {
                    chk_MinMax.IsChecked = true;
                }
                else
                {
                    chk_MinMax.IsChecked = false;
                }

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.LastPrice.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                if (val == "1")
                {
                    chk_LastPrice.IsChecked = true;
                }
                else
                {
                    chk_LastPrice.IsChecked = false;
                }

                s = Func.GetAppCommonDefaultProperty(GlobalSettingKey.KType.ToString(), "").ToString().Split(new char[] { ':' });
                val = s[1];
                // For a default of "1:2" the third item is selected; the selection handler then
                // redraws and saves.
                cbo_kType.SelectedIndex = int.Parse(val);
            }
            catch (Exception ex)
            {
                // A parse failure stops the remaining steps, and only the stack trace is logged.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

    }
}
