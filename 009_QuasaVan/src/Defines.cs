/*
 * Holds the numeric and string codes that the rest of the program passes to, or compares against,
 * the trading core, quote, trade and app-manager calls, grouped into regions by the call or
 * message they belong to. Every member is a compile-time const or a nested enum, so the class
 * carries no state and needs no call order. C# copies const values into each caller at compile
 * time, so an already built assembly that uses a value keeps the old number until it is
 * recompiled. Several regions reuse the same small integers, so a value only has meaning together
 * with the call or message it is passed with.
 */
using System;

namespace QuasaVan
{
    /// <summary>
    /// Sealed and holding only constants and nested enums, so it cannot be derived from and has no
    /// instance data; members are reached as Defines.NAME.
    /// </summary>
    public sealed class Defines
    {
        #region Window Position
        /// <summary>
        /// The explicit values keep the underlying integers fixed if members are reordered; None is
        /// 0, which is also what an unset field of this enum reads as.
        /// </summary>
        public enum ProcessWindowPosition
        {
            None = 0,
            Left = 1,
            Right = 2
        };

        /// <summary>
        /// Has only None (0) and Height (1); as with the position enum, a field that was never
        /// assigned reads as None.
        /// </summary>
        public enum ProcessWindowHeight
        {
            None = 0,
            Height = 1
        };

        #endregion

        #region for TCoreServce connected status
        /// <summary>
        /// Connected is 1 and disconnected is 0, but the core-ready state is the negative -1, so a
        /// check such as status &gt; 0 is true only for connected.
        /// </summary>
        public const int CONNECT_STATUS_DISCONNECTED = 0;
        public const int CONNECT_STATUS_CONNECTED = 1;
        public const int CONNECT_STATUS_TCORE_READY = -1;
        #endregion

        #region for User Connect return

        /// <summary>
        /// Positive results mean connected (2) or still connecting (1), 0 is a plain failure, and
        /// each negative value names a failure stage from -1 down to -6, with -9 for any other
        /// error. Trade.Connect and Connect2 return CONNECT_RETURN_FAIL for a null API object or an
        /// exception, and otherwise pass back whatever the API returned.
        /// </summary>
        public const int CONNECT_RETURN_CONNECTED = 2;
        public const int CONNECT_RETURN_CONNECTING = 1;
        public const int CONNECT_RETURN_FAIL = 0;
        public const int CONNECT_RETURN_FAIL_LAUNCH_TCORE = -1;
        public const int CONNECT_RETURN_FAIL_WAIT_TCORE_TIMEOUT = -2;
        public const int CONNECT_RETURN_FAIL_TCORE_UNAVAILABLE = -3;
        public const int CONNECT_RETURN_FAIL_CONNECT_TIMEOUT = -4;
        public const int CONNECT_RETURN_FAIL_REGISTER_TIMEOUT = -5;
        public const int CONNECT_RETURN_FAIL_REGISTER_FAIL = -6;
        public const int CONNECT_RETURN_FAIL_UNDEFIND_ERROR = -9;
        #endregion

        #region TCoreOnCommand MSG
        /// <summary>
        /// Command message codes are matched by integer value; the numbers jump from 7 to 20 and
        /// then to 90, so they do not form a dense range that could index an array.
        /// </summary>
        public const int COMMAND_MSG_TYPE_ERROR = 1;
        public const int COMMAND_MSG_SYSTEM_STATUS = 2;
        public const int COMMAND_MSG_SECURITY_LOOKUP = 3;
        public const int COMMAND_MSG_BROKER_READY = 3;
        public const int COMMAND_MSG_PERMISSION_READY =4;
        public const int COMMAND_MSG_PRIVATE_STORAGE_UPDATE = 5;
        public const int COMMAND_MSG_GLOBAL_STORAGE_UPDATE = 6;
        public const int COMMAND_MSG_GENERAL_QUERY_RESULT = 7;
        public const int COMMAND_MSG_MEMBER_LOGIN_PROFILE = 20;
        public const int COMMAND_MSG_STOP_TCORE = 90;
        #endregion

        #region for register 4 ERROR CODE
        /// <summary>
        /// These error codes are a positive series from 1 to 4, kept apart from the negative
        /// CONNECT_RETURN_FAIL_* values above.
        /// </summary>
        public const int ERROR_CODE_CONNECT_FAIL = 1;
        public const int ERROR_CODE_REGISTER_FAIL = 2;
        public const int ERROR_OPERATE_BEFORE_CONNECTED = 3;
        public const int ERROR_BAD_DATA_PARAMETERS = 4;
        #endregion

        #region for quote : Data Type
        /// <summary>
        /// Quote data kinds run from 1 to 7 with no gaps; the last two drop the TYPE_ part of the
        /// prefix but continue the same series.
        /// </summary>
        public const int DATA_TYPE_REALTIME = 1;
        public const int DATA_TYPE_MATCH_LIST = 2;
        public const int DATA_TYPE_PRICE_LIST = 3;
        public const int DATA_TYPE_1MK = 4;
        public const int DATA_TYPE_1DK = 5;
        public const int DATA_OPTION_GREEKS = 6;
        public const int DATA_USEDEF_QUOTE = 7;
        #endregion

        #region for symbol lookup : Security Type
        /// <summary>
        /// 0 selects every security type, 1 to 4 and 7 each name a single kind, and 5 and 6 are not
        /// defined here.
        /// </summary>
        public const int SECURITY_TYPE_ALL = 0;
        public const int SECURITY_TYPE_STOCK = 1;
        public const int SECURITY_TYPE_FUTURE = 2;
        public const int SECURITY_TYPE_OPTION = 3;
        public const int SECURITY_TYPE_GROUP = 4;
        public const int SECURITY_TYPE_USEDEF = 7;

        //20180316
        public const int SECURITY_TYPE_SYMBOL_STOCK = 8; //股票名稱
        /// <summary>
        /// Name-lookup codes start at 8, just above the security types; SECURITY_TYPE_SYMBOL and
        /// SECURITY_TYPE_SYMBOL_FUTOPT also hold 9, so passing either sends the same value as
        /// SECURITY_TYPE_SYMBOL_FUTURE.
        /// </summary>
        public const int SECURITY_TYPE_SYMBOL_FUTURE = 9; //期貨名稱
        public const int SECURITY_TYPE_SYMBOL = 9;
        public const int SECURITY_TYPE_SYMBOL_OPTION = 10; //選擇權名稱
        public const int SECURITY_TYPE_SYMBOL_FUTOPT = 9; //選擇權名稱
        #endregion

        #region For Trade GetAccoutData
        /// <summary>
        /// Declaration order does not follow the numbers (10 sits between 6 and 7), and
        /// ACCOUNT_DATA_TYPE_ACCOUNT_STATE holds 2, the same value as ACCOUNT_DATA_TYPE_GROUP, so
        /// either name makes the same request.
        /// </summary>
        public const int ACCOUNT_DATA_TYPE_ACCOUNT = 1; //帳戶資訊
        public const int ACCOUNT_DATA_TYPE_GROUP = 2; //群組內帳戶資訊
        public const int ACCOUNT_DATA_TYPE_MARGIN = 5; //保證金
        public const int ACCOUNT_DATA_TYPE_POSITION = 6;
        public const int ACCOUNT_DATA_TYPE_SUMPOSITION_ONLY = 10;               
        public const int ACCOUNT_DATA_TYPE_REALTIME_POSITION = 7; //部位資訊
        public const int ACCOUNT_DATA_TYPE_DETAIL_POSITION = 8; //總覽部位
        public const int ACCOUNT_DATA_TYPE_FUTURE_CLOSED = 12; //期貨商確認可停損淨額
        public const int ACCOUNT_DATA_TYPE_POSITION_ZERO = 14;                 
        public const int ACCOUNT_DATA_TYPE_EXERCISE_STATUS = 21;
        public const int ACCOUNT_DATA_TYPE_GROUP_ACCOUNT = 31;
        public const int ACCOUNT_DATA_TYPE_ACCOUNT_STATE = 2;
        #endregion
        
        #region For Trade
        /// <summary>
        /// Execution types run from 0 to 11; Trade.GetExecTypeText turns one into display text
        /// through the resource key "TCoreAPI.k" plus the number, so TRADE_EXEC_TYPE_5 looks up
        /// "TCoreAPI.k5".
        /// </summary>
        public const int TRADE_EXEC_TYPE_0 = 0; //委託成功
        public const int TRADE_EXEC_TYPE_1 = 1; //完全成交
        public const int TRADE_EXEC_TYPE_2 = 2; //部分成交
        public const int TRADE_EXEC_TYPE_3 = 3; //委託失敗
        public const int TRADE_EXEC_TYPE_4 = 4; //完全刪單
        public const int TRADE_EXEC_TYPE_5 = 5; //部分刪單
        public const int TRADE_EXEC_TYPE_6 = 6; //改量成功
        public const int TRADE_EXEC_TYPE_7 = 7; //改價成功
        public const int TRADE_EXEC_TYPE_8 = 8; //刪單失敗
        public const int TRADE_EXEC_TYPE_9 = 9; //改量失敗
        public const int TRADE_EXEC_TYPE_10 = 10; //改價失敗
        public const int TRADE_EXEC_TYPE_11 = 11; //強制刪單
        #endregion

        #region For GetReportData
        /// <summary>
        /// Report filters run from 0 to 3, with 3 as the choice that covers all reports.
        /// </summary>
        public const int GET_REPORT_DATA_TYPE_ID = 0;
        public const int GET_REPORT_DATA_TYPE_ACTIVE = 1;
        public const int GET_REPORT_DATA_TYPE_FILL = 2;
        public const int GET_REPORT_DATA_TYPE_ALL = 3;
        #endregion

        #region For SymbolLookupType
        public const int SYMBOL_LOOKUP_TYPE_SYNC = 1; //同步回傳
        public const int SYMBOL_LOOKUP_TYPE_ASYNC = 2; //非同步回傳
        #endregion

        #region GeneralQuery DataSetType
        /// <summary>
        /// General-query data sets start at 101, above every account data type in this class (the
        /// highest is 31), so the two series never overlap.
        /// </summary>
        public const int DSFT_QUERY_MARGIN = 101; //查詢保證金
        public const int DSFT_QUERY_POSITION = 102; //查詢庫存部位
        public const int DSFT_QUERY_YPOSITION = 103; //查詢庫昨日部位
        #endregion

        #region SymbolLookup
        //SearchParamEx
        //SymbolLookup_PartialMatch
        public const int SymbolLookup_PartialMatch_All = 0; //All
        public const int SymbolLookup_PartialMatch_STK = 1; //STK
        public const int SymbolLookup_PartialMatch_FUT = 2; //FUT
        public const int SymbolLookup_PartialMatch_OPT = 3; //OPT
        /// <summary>
        /// The full-match and search sets repeat 0 to 3 for All, STK, FUT and OPT, so the value
        /// alone does not say which lookup mode it belongs to.
        /// </summary>
        public const int SymbolLookup_FullMatch_All = 0; //FullMatch_All
        public const int SymbolLookup_FullMatch_STK = 1; //FullMatch_STK
        public const int SymbolLookup_FullMatch_FUT = 2; //FullMatch_FUT
        public const int SymbolLookup_FullMatch_OPT = 3; //FullMatch_OPT
        //SymbolLookup_Search
        public const int SymbolLookup_Search_All = 0; //Search_All
        public const int SymbolLookup_Search_STK = 1; //Search_STK
        public const int SymbolLookup_Search_FUT = 2; //Search_FUT
        public const int SymbolLookup_Search_OPT = 3; //Search_OPT

        #endregion

        #region TCore ConnectionStatus
        //0~99為連線中
        public const int CONNECTION_STATUS_RECONNECT_FAIL = -5;
        /// <summary>
        /// Values run from -5 to 4; every failure or lost state is negative, so status &lt; 0
        /// separates those from the connecting and connected states.
        /// </summary>
        public const int CONNECTION_STATUS_DISCONNECTED = -4;
        public const int CONNECTION_STATUS_CONNECT_LOST = -3;
        public const int CONNECTION_STATUS_LOGIN_FAIL = -2;
        public const int CONNECTION_STATUS_CONNECT_FAIL = -1;
        public const int CONNECTION_STATUS_CONNECTING = 0;
        public const int CONNECTION_STATUS_CONNECT_OK = 1;
        public const int CONNECTION_STATUS_INFO = 2;
        public const int CONNECTION_STATUS_RECONNECTING = 3;
        public const int CONNECTION_STATUS_EXCHANGE_CLEAR = 4;
        #endregion

        #region Number Datatype
        /// <summary>
        /// Equals long.MinValue (-9,223,372,036,854,775,808), the smallest 64-bit value, so no real
        /// reading can fall below it and an equality test detects it exactly.
        /// </summary>
        public const long NUM_NO_VALUE = long.MinValue;
        /// <summary>
        /// Both factors are powers of ten (10^10 and 10^6), so dividing by one moves the decimal
        /// point that many places; for example, 123,450,000,000 / PRICE_FACTOR gives 12.345.
        /// </summary>
        public const long PRICE_FACTOR = 10000000000;
        public const long MARGIN_FACTOR = 1000000;
        #endregion

        #region TcoreBase.Message.msgSystemStatus result:
        /// <summary>
        /// System status codes run from 0 to 11, with READY at 0, which is also the value of any
        /// int that was never assigned.
        /// </summary>
        public const int SYSTEM_STATUS_READY = 0;
        public const int SYSTEM_STATUS_INIT = 1;
        public const int SYSTEM_STATUS_START = 2;
        public const int SYSTEM_STATUS_UPDATE = 3;
        public const int SYSTEM_STATUS_ENSTOP = 4;
        public const int SYSTEM_STATUS_STOP = 5;
        public const int SYSTEM_STATUS_UNLOAD = 6;
        public const int SYSTEM_STATUS_LOCKSCREEN = 7;
        public const int SYSTEM_STATUS_UNLOCKSCREEN = 8;
        public const int SYSTEM_STATUS_LOGINOK = 9;
        public const int SYSTEM_STATUS_LOGINFAIL = 10;
        public const int SYSTEM_STATUS_MESSAGE = 11;
        #endregion

        #region Encode_Type
        /// <summary>
        /// No encoding type uses 2, so the values jump from MD5 (1) to 3.
        /// </summary>
        public const int ENCODE_TYPE_NONE = 0;
        public const int ENCODE_TYPE_MD5 = 1;
        public const int ENCODE_TYPE_MEENCODE = 3;
        public const int ENCODE_TYPE_MIENCODE = 4;
        #endregion

        #region for AppManager Message Topic
        /// <summary>
        /// Topic codes run from 1 to 7, and each of the string message names that follow holds the
        /// same text as its constant's name, so it can be logged or compared as it is.
        /// </summary>
        public const int APPMANAGER_TOPIC_TYPE_APP_UPDATE = 1;
        public const int APPMANAGER_TOPIC_TYPE_APP_UPDATE_FORCE = 2;
        public const int APPMANAGER_TOPIC_TYPE_CHANGE_CULTURE=3;
        public const int APPMANAGER_TOPIC_TYPE_SHOW_TOP = 4;
        public const int APPMANAGER_TOPIC_TYPE_HIDE_APP = 5;
        public const int APPMANAGER_TOPIC_TYPE_SYSTEM_UPDATE = 6;
        public const int APPMANAGER_TOPIC_TYPE_MAINWINDOW_FOCUS = 7;
        public const string I4_ChangeSymbol = "I4_ChangeSymbol";
        public const string I4_UpdateApp = "I4_UpdateApp";
        public const string I4_CheckAppUpdate = "I4_CheckAppUpdate";
        public const string I4_AddSymbol = "I4_AddSymbol";
        public const string I4_DeleteSymbol = "I4_DeleteSymbol";
        public const string I4_ShowSettlement = "I4_ShowSettlement";
        public const string I4_ShowMainWindow = "I4_ShowMainWindow";
        public const string I4_ShowAppStore = "I4_ShowAppStore";
        public const string I4_ExecApp = "I4_ExecApp";
        public const string I4_ExecMCApp = "I4_ExecMCApp";
        public const string I4_AppManagerConsole = "I4_AppManagerConsole";
        public const string I4_ExternalExe = "I4_ExternalExe";
        public const string I4_MCFunction = "I4_MCFunction";
        /// <summary>
        /// Settings pages are numbered 1 to 9, and AppManager_Page_NonDefine uses -100, well
        /// outside that range.
        /// </summary>
        public const int AppManager_Page_AppList = 1;//帳戶
        public const int AppManager_Page_NotifySetting = 2;//通知設定
        public const int AppManager_Page_TradeSetting = 3;//交易設定
        public const int AppManager_Page_QuoteSetting = 4;//報價設定
        public const int AppManager_Page_SystemSetting = 5;//一般顯示
        public const int AppManager_Page_Help = 6;//幫助
        public const int AppManager_Page_Language = 7;//語系設定
        public const int AppManager_Page_AdvanceSetting = 8;//進階設定
        public const int AppManager_Page_AppLayout = 9;//應用程式配置
        public const int AppManager_Page_NonDefine = -100;       
        #endregion
    }
}
