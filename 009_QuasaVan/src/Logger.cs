/*
 * Thin static wrappers over the framework's system logger: Debug logs a message at DEBUG level,
 * and Exception logs an exception's message and stack trace at ERR level.
 */
using System;
using I4Framework;

namespace QuasaVan
{
    public static class Logger
    {
        public static void Debug(object sender, string msg)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, sender, msg);
        }

        public static void Exception(object sender, Exception ex)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.ERR, sender, ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
