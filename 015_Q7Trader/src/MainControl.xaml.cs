/*
 * Listens to a global keyboard hook and turns plain, unmodified key releases into hotkey messages
 * for the framework. The hook listener is static and created once. Each constructed control
 * attaches its own KeyUp handler to it. Released keys are matched against the values of the shared
 * mapTabHotkeys table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using I4Framework;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Media.Animation;
using QuasaVan;
using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;
using System.Diagnostics;

namespace Q7Trader
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl
    {
        public static TabItemHotkey m_TabSelected = null;

        /// <summary>
        /// Shared by all instances so only one hook is created. Each construction sets it enabled
        /// again.
        /// </summary>
        public static KeyboardHookListener m_keyboardListener = null;
        private List<Frame> listPages = new List<Frame>();
        private KeyConverter keyConverter = new KeyConverter();

        /// <summary>
        /// Only the values are compared with released keys; the keys of this map are not read here.
        /// </summary>
        public static Dictionary<String, String> mapTabHotkeys = new Dictionary<String, String>();
        private String selectedPage = "";

        public MainControl()
        {
            InitializeComponent();
            try
            {
                if (m_keyboardListener == null)
                    m_keyboardListener = new KeyboardHookListener(new AppHooker());
                m_keyboardListener.Enabled = true;
                m_keyboardListener.KeyUp += new System.Windows.Forms.KeyEventHandler(KeyboardListener_KeyUp);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
      
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        
        private void KeyboardListener_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                System.Windows.Input.Key theKey = KeyInterop.KeyFromVirtualKey((int)e.KeyCode);
                // The key name comes from the WPF KeyConverter, so entries in mapTabHotkeys must
                // use its spelling of the key.
                String hotKeyString = keyConverter.ConvertToString(theKey);
                
                // Any combination with Alt, Ctrl or Shift is ignored.
                if (e.Alt || e.Control || e.Shift) return;

                if (!mapTabHotkeys.Values.Contains(hotKeyString)) return;
                
                // Handled is set only for keys that are configured hotkeys.
                e.Handled = true;
                // The payload is the page and the key joined by a colon; for example, selectedPage
                // "Page1" and F5 give "Page1:F5".
                String data = String.Format("{0}:{1}", selectedPage, hotKeyString);
                if (hotKeyString != "")
                {
                    Func.SendMessage(this, I4Framework.Define.MessageType.DoAction, data, "KeyTrader_SystemKeyPressed");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        private void BtnPage1_Click(object sender, RoutedEventArgs e)
        {     
        }
        private void BtnPage2_Click(object sender, RoutedEventArgs e)
        {
           
        }
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
           
        }
      
    }
}
