using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using I4Framework;
using PopupKeyboard;
using APPManager.Element.I4RTPQuoteTicker;
using System.Runtime.Remoting.Channels;
using APPManager.Advanced;
using APPManager.Hotkey;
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
        /// This is a static reference, so only one Setting can be reached through it at a time. A
        /// later instance that assigns it replaces the earlier one for every static caller.
        /// </summary>
        public static Setting self = null;
        /// <summary>
        /// This list is static, so its contents persist across panel instances. Entries are added
        /// in order, so any code that reads them by index depends on that order.
        /// </summary>
        public static List<double> systemSetting_offset = new List<double>();
        /// <summary>
        /// The dictionary is keyed by string, and each key maps to a list. Adding a key that
        /// already exists with Add throws, so replacing a list needs the indexer instead. A
        /// Dictionary is not safe for concurrent writes, so fill it from only one thread.
        /// </summary>
        public static Dictionary<String, List<OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<String, List<OrderSecurityItem>>();
        /// <summary>
        /// This is set from outside the move to ask it to stop. It must be reset to false before a
        /// new move starts, or that move will stop immediately.
        /// </summary>
        public static bool flag_abort_db_move = false;
        /// <summary>
        /// The alert settings from here down are static. They are shared by every Setting instance
        /// and outlive the panel. The strings start empty and the durations start at 0, so code
        /// that reads them before the stored settings are loaded sees those defaults.
        /// </summary>
        private static string AlertAllCum = "";
        private static string AlertPartCum = "";
        private static string AlertAllCumSound = "";
        private static string AlertOrderFail = "";
        private static string AlertOrderFailSound = "";
        private static string AlertOrderSuccess = "";
        private static string AlertOrderSuccessSound = "";
        private static string AlertOrderNoResponse = "";
        /// <summary>
        /// A value of 0 is the state before any stored setting is applied. Code that uses this as
        /// an interval or timeout should treat 0 separately.
        /// </summary>
        private static int AlertOrderNoResponseTime = 0;
        private static string AlertMarketNoResponse = "";
        private static int AlertMarketNoResponseTime = 0;
        private static string AlertMessage = "";
        private static int AlertMessageTime = 0;
        private static string AlertMessageSound = "";
        private static string AlertMessageSoundFile = "";
        /// <summary>
        /// This stays null until a sound file is chosen and loaded, so check for null before
        /// playing or stopping it. Only one quote-alert player exists, shared by all instances.
        /// </summary>
        private static System.Media.SoundPlayer soundPlayer_quoteAlert = null;
        /// <summary>
        /// A System.Threading.Timer runs its callback on a thread-pool thread, not the WPF
        /// dispatcher thread. Any control update from that callback must be marshalled through the
        /// Dispatcher. The field stays null until a timer is created, so check for null before
        /// changing or disposing it.
        /// </summary>
        private static System.Threading.Timer quoteAlertTimer = null;

        /// <summary>
        /// This is a plain static bool with no locking or volatile. A reader on a different thread
        /// from the writer is not guaranteed to see the latest value.
        /// </summary>
        public static bool waiting_get_orderSecurity = false;

        /// <summary>
        /// This starts false. Anything that depends on the permission message having arrived must
        /// wait until it is set to true.
        /// </summary>
        public static bool is_COMMAND_MSG_PERMISSION_READY = false;

        internal GroupBox groupBox;
        internal ScrollViewer scrollViewer;
        internal CheckBox checkBox1;
        internal TextBlock title_lock;
        internal Border border_lock;
        internal StackPanel stackPanel4;
        internal CheckBox checkBox_lock;
        internal Line line_min;
        internal Border border_min;
        internal Grid grid_min;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_min;
        internal Line line_pwd;
        internal Border border_pwd;
        internal Grid grid_pwd;
        internal TextBlock text_password;
        internal Button btn_setPassword;
        internal StackPanel stackPanel3;
        internal Border border_highlight7;
        internal CheckBox checkBox4;
        internal Border border_highlight8;
        internal CheckBox checkBox5;
        internal Border border_highlight9;
        internal CheckBox checkBox6;
        internal TextBlock text_notify;
        internal StackPanel stackPanel1;
        internal Grid grid_appUpdateNotify;
        internal Border border_highlight12;
        internal CheckBox checkBox11;
        internal Grid grid_systemUpdateNotify;
        internal Border border_highlight13;
        internal CheckBox checkBox21;
        internal Grid grid_systemMsgNotify;
        internal Border border_highlight15;
        internal ComboBox comboBox_systemMsgNotify;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_messageDuration;
        internal TextBlock text_hotkey;
        internal Border border_hotkey;
        internal StackPanel stackPanel5;
        internal CheckBox checkbox_enablehotkey;
        internal Line line_hotkey;
        internal Border border_hotkey2;
        internal Grid grid_hotkey;
        internal StackPanel stackpanel_hotkey;
        internal CheckBox checkbox_ctrl;
        internal CheckBox checkbox_alt;
        internal CheckBox checkbox_shift;
        internal CheckBox checkbox_windows;
        internal ComboBox combobox_hotkey;
        internal TextBlock text_loginSetting;
        internal Border border_loginSetting;
        internal Border border_autoLogin;
        internal Grid grid_autoLogin;
        internal Border border_highlight10;
        internal CheckBox checkBox_autologin;
        internal Line line_autoLogin;
        internal Border border_rememberID;
        internal Grid grid_rememberID;
        internal Border border_highlight_rememberID;
        internal CheckBox checkBox_saveid;
        internal Line line_rememberID;
        internal Grid grid_rememberPwd;
        internal Border border_highlight11;
        internal CheckBox checkBox_savepwd;
        internal Line line_tradePwd;
        internal Border border_tradePwd;
        internal Grid grid_tradePwd;
        internal Border border_highlight_tradePwd;
        internal TextBlock title_password;
        internal Border border_password;
        internal Grid grid_changePassword;
        internal Border border_highlight4;
        internal TextBlock textBlock_changePassword;
        internal TextBlock text_report;
        internal Border border_report;
        internal StackPanel stackPanel_report;
        internal Grid grid_allCum;
        internal Border border_highlight_allCum;
        internal CheckBox checkBox_allCum_sound;
        internal CheckBox checkBox_allCum;
        internal Grid grid_partCum;
        internal Border border_highlight_partCum;
        internal CheckBox checkBox_partCum;
        internal Grid grid_orderSuccess;
        internal Border border_highlight_orderSuccess;
        internal CheckBox checkBox_orderSuccess_sound;
        internal CheckBox checkBox_orderSuccess;
        internal Grid grid_orderFail;
        internal Border border_highlight_orderFail;
        internal CheckBox checkBox_orderFail_sound;
        internal CheckBox checkBox_orderFail;
        internal Grid grid_orderNoRespose;
        internal Border border_highlight_orderNoRespose;
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_orderNoRespose;
        internal CheckBox checkBox_orderNoResponse;
        internal Grid grid_marketNoRespose;
        internal Border border_highlight_marketNoRespose;
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_marketNoRespose;
        internal CheckBox checkBox_marketNoResponse;
        internal TextBlock text_alert;
        internal Border border_alert;
        internal StackPanel stackPanel_alert;
        internal Grid grid_alertTime;
        internal Border border_highlight_alertTime;
        internal Xceed.Wpf.Toolkit.IntegerUpDown int_alertMessage_time;
        internal CheckBox checkBox_alertMessage;
        internal Grid grid_alertSound;
        internal Border border_highlight_alertSound;
        internal CheckBox checkBox_alertMessage_sound;
        internal TextBlock text_alertMessage_select_file;
        internal TextBlock text_alertMessage_sound_file;
        internal TextBlock text_closeOption;
        internal Border border_closeOption;
        internal StackPanel stackPanel_closeOption;
        internal Grid grid_closeOption_hide;
        internal Border border_highlight_closeOption_hide;
        internal CheckBox checkBox_closeOption_hide;
        internal Grid grid_closeOption_close;
        internal Border border_highlight_closeOption_close;
        internal CheckBox checkBox_closeOption_close;
        internal Grid grid_closeOption_ask;
        internal Border border_highlight_closeOption_ask;
        internal CheckBox checkBox_closeOption_ask;
        internal TextBlock text_colorTheme;
        internal Border border_colorTheme;
        internal StackPanel stackPanel_colorTheme;
        internal Grid grid_white;
        internal Border border_highlight_white;
        internal CheckBox checkBox_white;
        internal Grid grid_black;
        internal Border border_highlight_black;
        internal CheckBox checkBox_black;
        internal TextBlock text_language;
        internal Border border_language;
        internal StackPanel stackPanel_language;
        internal Grid grid_chs;
        internal Border border_highlight_chs;
        internal TextBlock textBlock_chs;
        internal CheckBox checkBox_chs;
        internal Line line_cht;
        internal Grid grid_cht;
        internal Border border_highlight_cht;
        internal TextBlock textBlock_cht;
        internal CheckBox checkBox_cht;
        internal Line line_us;
        internal Grid grid_us;
        internal Border border_highlight_us;
        internal TextBlock textBlock_us;
        internal CheckBox checkBox_us;
        internal TextBlock text_fontSize;
        internal Border border_fontSize;
        internal StackPanel stackPanel_fontSize;
        internal Grid grid_fontSmall;
        internal Border border_highlight_fontSmall;
        internal CheckBox checkBox_fontSmall;
        internal Grid grid_fontMedium;
        internal Border border_highlight_fontMedium;
        internal CheckBox checkBox_fontMedium;
        internal Grid grid_fontBig;
        internal Border border_highlight_fontBig;
        internal CheckBox checkBox_fontBig;
        internal TextBlock text_other;
        internal Border border_other;
        internal StackPanel stackPanel2;
        internal Grid grid_autoUpdateApp;
        internal Border border_highlight19;
        internal CheckBox checkBox_autoUpdateApp;
        internal Line line_autoUpdateApp;
        internal Border border_beta_check;
        internal Grid grid_updateBeta;
        internal Border border_highlight16;
        internal Grid beta_check;
        internal CheckBox checkBox2;
        internal Line beta_line;
        internal Grid grid_cachePath;
        internal Border border_cachePath;
        internal TextBlock textBlock_cachePath;
        internal Line line_cachePath;
        internal Grid grid_clearData;
        internal Border border_highlight5;
        internal Button btn_clearData;
        internal Grid grid_clearUserData;
        internal Border border_highlight6;
        internal Button btn_clearUserData;
        internal Grid grid_clearMC;
        internal Border border_highlight20;
        internal Button btn_clearMC;
        internal Line line_clearMC;
        internal Grid grid_noSuspend;
        internal Border border_highlight17;
        internal CheckBox checkBox_noSuspend;
        internal Line line_noSuspend;
        internal Grid grid_noScreenSaver;
        internal Border border_highlight18;
        internal CheckBox checkBox_noScreenSaver;
        internal Line line_lockWorkStation;
        internal Grid grid_lockWorkStation;
        internal Border border_lockWorkStation;
        internal Xceed.Wpf.Toolkit.IntegerUpDown intUpDown_idleMin;
        internal CheckBox checkBox_lockWorkStation;
        internal Line line_autoTimeRevise;
        internal Grid grid_autoTimeRevise;
        internal Border border_highlight_autoTimeRevise;
        internal CheckBox checkBox_autoTimeRevise;
        internal Line line_tradeReconnect;
        internal Grid grid_tradeReconnect;
        internal Border border_highlight_tradeReconnect;
        internal CheckBox checkBox_tradeReconnect;

        /// <summary>
        /// Each call adds these handlers again, so calling this more than once makes every click or
        /// mouse-up run its handler more than once. Call it exactly once per instance.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // Clicking the sound-file text opens the sound selection, so this wiring must happen
            // after the layout fields are assigned. If it runs earlier, the field is null and this
            // line throws.
            text_alertMessage_sound_file.MouseLeftButtonUp += new MouseButtonEventHandler(Text_alertMessage_sound_file_MouseLeftButtonUp);
            checkBox_lockWorkStation.Click += new RoutedEventHandler(checkBox_lockWorkStation_Click);
        }

        /// <summary>
        /// Flags lets these values be OR-ed into one argument for the Win32 SetThreadExecutionState
        /// call. For example, ES_CONTINUOUS | ES_SYSTEM_REQUIRED gives 0x80000001, and adding
        /// ES_DISPLAY_REQUIRED gives 0x80000003.
        /// </summary>
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            /// <summary>
            /// This value only takes effect when combined with ES_SYSTEM_REQUIRED and
            /// ES_CONTINUOUS. On its own, it does not keep the system awake.
            /// </summary>
            ES_AWAYMODE_REQUIRED = 0x00000040,
            /// <summary>
            /// 0x80000000 does not fit in a signed int, which is why the enum is based on uint.
            /// With this bit set, the requested state lasts until the next call that includes
            /// ES_CONTINUOUS. Without it, the request only resets the idle timer once.
            /// </summary>
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }
    }
}
