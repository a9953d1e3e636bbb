/*
 * Holds the Setting control's static state: one shared instance reference, an offset list,
 * order-security item lists keyed by string, alert texts, sounds and timeouts, a sound player, a
 * timer and status flags. ConnectLayoutEvents attaches click handlers to two controls, and a flags
 * enum carries the Win32 SetThreadExecutionState values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using I4Framework;
using System.Runtime.Remoting.Channels;
using WinForms = System.Windows.Forms;
using System.Configuration;
using TCTradeAdvAPILib;
using System.Runtime.Remoting.Contexts;
using System.Resources;
using APPManager.SystemManager;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : System.Windows.Controls.UserControl
    { 
        /// <summary>
        /// Static, so one reference is shared by every Setting instance; it stays null until
        /// something assigns it.
        /// </summary>
        public static Setting self = null;
        public static List<double> systemSetting_offset = new List<double>();
        /// <summary>
        /// Each string key maps to a list of items, and the dictionary is shared process-wide
        /// because it is static.
        /// </summary>
        public static Dictionary<String, List<OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<String, List<OrderSecurityItem>>();
        public static bool flag_abort_db_move = false;
        private static string AlertAllCum = "";
        private static string AlertPartCum = "";
        private static string AlertAllCumSound = "";
        private static string AlertOrderFail = "";
        private static string AlertOrderFailSound = "";
        private static string AlertOrderSuccess = "";
        private static string AlertOrderSuccessSound = "";
        private static string AlertOrderNoResponse = "";
        /// <summary>
        /// Timeouts start at 0 and alert texts at empty strings until they are set.
        /// </summary>
        private static int AlertOrderNoResponseTime = 0;
        private static string AlertMarketNoResponse = "";
        private static int AlertMarketNoResponseTime = 0;
        private static string AlertMessage = "";
        private static int AlertMessageTime = 0;
        private static string AlertMessageSound = "";
        private static string AlertMessageSoundFile = "";
        /// <summary>
        /// Both start null and must be created before use.
        /// </summary>
        private static System.Media.SoundPlayer soundPlayer_quoteAlert = null;
        private static System.Threading.Timer quoteAlertTimer = null;

        public static bool waiting_get_orderSecurity = false;

        public static bool is_COMMAND_MSG_PERMISSION_READY = false;

        /// <summary>
        /// Each call adds another subscription, so call it once per instance; a second call makes
        /// each handler run twice per event.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            text_alertMessage_sound_file.MouseLeftButtonUp += new MouseButtonEventHandler(Text_alertMessage_sound_file_MouseLeftButtonUp);
            checkBox_lockWorkStation.Click += new RoutedEventHandler(checkBox_lockWorkStation_Click);
        }

        /// <summary>
        /// The uint base is required because 0x80000000 exceeds int; with [Flags], members combine
        /// bitwise, e.g. ES_CONTINUOUS | ES_SYSTEM_REQUIRED = 0x80000001.
        /// </summary>
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }
    }
}
