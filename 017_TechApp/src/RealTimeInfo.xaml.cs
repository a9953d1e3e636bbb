/*
 * Displays the latest quote (symbol, date, time, open, high, low, close, volume, change, quantity)
 * in text blocks whose text is data-bound to the first row of the main control's real-time table,
 * so values refresh through WPF binding rather than through code. Foreground colours come from
 * global settings: setMainControl binds them once, and each incoming KData tick rebinds the price
 * and change colours on the UI thread. A tick colours a price as up, down or neutral against the
 * main control's reference price.
 */
using System;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TechLine.Controller;
using Microsoft.Win32;

using TechLine.Components;
using System.Windows.Data;

namespace TechApp
{
    /// <summary>
    /// RealTimeInfo.xaml 的互動邏輯
    /// </summary>
    public partial class RealTimeInfo : UserControl, RealTimeInterface
    {
        static Char[] updownsymbol = new Char[3]{' ','▲','▼' };
        /// <summary>
        /// Supplies both the real-time table the text is bound to and the settings table the
        /// colours are bound to; it is null before setMainControl and after TC_Close.
        /// </summary>
        MultiMainControl mainControl = null;

        public RealTimeInfo()
        {
            InitializeComponent();
        }

        public void setMainControl(MultiMainControl mainCtrl)
        {
            // True when a main control was already assigned, meaning this is a re-attachment
            // rather than the first setup.
            bool bRef = false;
            if (mainControl != null)
            {
                bRef = true;
            }
            mainControl = mainCtrl;

            // These are the initial colours; TC_RealTimeData later replaces the foreground binding
            // of open, high, low, close and change with an up, down or neutral colour per tick.
            mainControl.TC_SetGlobalBinding(this.txtSymbol, TextBlock.ForegroundProperty, GlobalSettingKey.TEXT_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtDate, TextBlock.ForegroundProperty, GlobalSettingKey.TEXT_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtTime, TextBlock.ForegroundProperty, GlobalSettingKey.TEXT_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtOpen, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtHigh, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtLow, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtClose, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);
            mainControl.TC_SetGlobalBinding(this.txtVolume, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);

            mainControl.TC_SetGlobalBinding(this.txtTitle, TextBlock.ForegroundProperty, GlobalSettingKey.INDICATOR_TITLE_FORECOLOR, null);

            mainControl.TC_SetGlobalBinding(this.txtChange, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);

            mainControl.TC_SetGlobalBinding(this.txtQTY, TextBlock.ForegroundProperty, GlobalSettingKey.VOLUME_FORECOLOR, null);

            // Text bindings are created only on the first call, so re-attaching refreshes colours
            // without rebuilding the text bindings.
            if (!bRef)
            {
                TextBinding(this.txtOpen, "OPEN", new TechLine.Components.Base.ValueToPriceConverter());
                TextBinding(this.txtHigh, "HIGH", new TechLine.Components.Base.ValueToPriceConverter());
                TextBinding(this.txtLow, "LOW", new TechLine.Components.Base.ValueToPriceConverter());
                TextBinding(this.txtClose, "CLOSE", new TechLine.Components.Base.ValueToPriceConverter());
                TextBinding(this.txtVolume, "VOLUME", new TechLine.Components.Base.ValueToStringConverter());
                TextBinding(this.txtChange, "UPDOWN", new TechLine.Components.Base.ValueToUPDOWNConverter());
                TextBinding(this.txtQTY, "QTY", new TechLine.Components.Base.ValueToStringConverter());

                TextBinding(this.txtDate, "DATE");
                TextBinding(this.txtTime, "TIME");
                TextBinding(this.txtSymbol, "SYMBOL");
            }
        }

        public void TC_Close()
        {
            mainControl = null;
        }

        /// <summary>
        /// Binds the block's Text to column strName of the real-time table through DataContext, so
        /// the binding resolves against the table's rows.
        /// </summary>
        private void TextBinding(TextBlock tb, string strName, IValueConverter conver = null)
        {
            tb.DataContext = mainControl.TC_RealTimeDB;
            Binding bind = new Binding(strName);
            if (conver != null)
            {
                bind.Converter = conver;
                // The converters receive the main control as their parameter, so formatting can
                // depend on its state.
                bind.ConverterParameter = mainControl;
            }
            tb.SetBinding(TextBlock.TextProperty, bind);
        }

        /// <summary>
        /// Binds Foreground to the settings entry named strName in the global settings table;
        /// calling it again replaces the block's previous foreground binding.
        /// </summary>
        private void TextColorBinding(TextBlock tb, string strName, IValueConverter conver = null)
        {
            Binding bind = new Binding(strName);
            bind.Source = mainControl.TC_GlobalSetDB;
            if (conver != null)
            {
                bind.Converter = conver;
            }
            tb.SetBinding(TextBlock.ForegroundProperty, bind);
        }

        public void TC_RealTimeData(KData kd)
        {
            // Ticks can arrive off the UI thread, so the colour update is queued on the
            // dispatcher; any exception inside, including one raised after TC_Close has cleared
            // mainControl, is swallowed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new System.Threading.ThreadStart(delegate()
                {
                    try
                    {
                        SetItemColor(txtOpen, mainControl.TC_RefPrice, kd.Open);
                        SetItemColor(txtHigh, mainControl.TC_RefPrice, kd.High);
                        SetItemColor(txtLow, mainControl.TC_RefPrice, kd.Low);
                        SetItemColor(txtClose, mainControl.TC_RefPrice, kd.Close);
                        // The change value is already a difference, so it is compared with zero
                        // instead of with the reference price.
                        SetItemColor(txtChange, 0, Convert.ToInt64(mainControl.TC_RealTimeDB.Rows[0]["UPDOWN"]));
                    }
                    catch (Exception)
                    {
                    }
                }));
        }

        /// <summary>
        /// Example: with refprice 100, price 105 selects UP_FORECOLOR, 95 selects DOWN_FORECOLOR
        /// and 100 selects VOLUME_FORECOLOR; the enum name, such as "UP_FORECOLOR", is the binding
        /// path.
        /// </summary>
        private void SetItemColor(TextBlock tb, Int64 refprice, Int64 price)
        {
            if (price > refprice)
            {
                TextColorBinding(tb, GlobalSettingKey.UP_FORECOLOR.ToString());
            }
            else if (price < refprice)
            {
                TextColorBinding(tb, GlobalSettingKey.DOWN_FORECOLOR.ToString());
            }
            else
            {
                TextColorBinding(tb, GlobalSettingKey.VOLUME_FORECOLOR.ToString());
            }
        }
    }
}
