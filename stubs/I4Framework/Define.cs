// Stand-in for the host framework's shared definitions (I4Framework.Define), not the framework itself:
// the enums and constants the parts name, nested in one static class.
namespace I4Framework
{
    public static partial class Define
    {
        /// <summary>Log levels the parts pass to Func.SystemLogger; Func maps each name to a log type.</summary>
        public enum LogStatus
        {
            API, COUNTER, Critical, DEBUG, Debug, Detail, ERR, ERROR, EXCEPTION, EXECEPTION, Error, Error_, Exception,
            FAIL, FATAL, FunctionBegin, HINT, INFO, INFORM, INTERNAL_OPERATION, Info, Information, Information_, LOG,
            LOG_ERROR, LOG_INFO, LV0, LV15, Log, MESSAGE, MSG, Message, Msg, NORMAL, Normal, Notice, RUN, SUCC, SUCCESS,
            SYS, SYSTEM, SYSTEM_LOG, SYS_DEBUG, SYS_MAJOR_ERROR, Status, Success, System, SystemCriticalError, TRACE,
            TRADE_LOG, TRC, Trace, Trade, Verbose, WARNING, Warn, Warning, Warnning, XML, debug, error, importantmessage,
            info, status, 固定, 錯誤
        }

        /// <summary>Kinds of message on the message bus; the receiver gets it as its second argument.</summary>
        public enum MessageType
        {
            Action, AppCommand, AppCommonPropertyChanged, BUTTON, CHANG_SYMBOL, Command, Condition, Control, Custom,
            DataMessage, DoAction, DoCommand, Error, Exit, FocusChange, Framework, Function, Global, Host, InterMessage,
            LOCAL_INSIDE, Link_SetAction, Local, MESSAGE_TYPE_INTERNAL_USE, MSGTYPE_UPDATE_PERFORMANCE, MessageSlot,
            NOTIFY_UPDATE, Normal, NotifyAppToDo, NotifyClient, NotifyMessage, Odinary, OptionData, OrderAddNewOrder, PO,
            POSITION, Private, Quote, Real, RefreshTQuote, Request, S2C, SendObject, SendSignal, ShareMemory, TO_MAIN,
            TO_SUB, Task_Process, ToClient, TradeConnection, UI, Update, WPF_MESSAGE, WindowEnvent, WndMessage,
            WorkSpaceMessage
        }

        /// <summary>The start stages the host raises through the launcher's I4EventInitialize.</summary>
        public enum Status { ComponentsReady, MainWindowReady, MainWindowActived }

        public enum DialogType { WarnBeforeClose, WarnBeforeCloseAlive, WARNING }

        /// <summary>ShowWindow commands.</summary>
        public enum SW_SHOW_STATUS { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_SHOWMINIMIZED = 2, SW_SHOWMAXIMIZED = 3, SW_SHOWNOACTIVATE = 4, SW_SHOW = 5, SW_MINIMIZE = 6, SW_RESTORE = 9 }

        /// <summary>Log-in kinds, compared with the launcher's int Common.loginType (0: id and password).</summary>
        public static class LoginType
        {
            public const int UserPwdLogin = 0;
        }
    }
}
