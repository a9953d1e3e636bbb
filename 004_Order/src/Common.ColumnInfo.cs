/*
 * Saves a DataGrid's column layout as a comma-separated list of each column's DisplayIndex in the
 * app-wide property named by param. It then sends an AppCommonPropertyChanged message naming that
 * key; any exception is logged as two error entries, the message and then the stack trace.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Order
{
    public static partial class Common
    {
        /// <summary>The margin queries' last summary line per account, under its lock.</summary>
        public static readonly object dict_log_string_lock_queryMargin = new object();
        public static System.Collections.Concurrent.ConcurrentDictionary<string, string> dict_queryMargin_log_string = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        public static void RestoreDataGridColumnInfo(DataGrid dg, String param, Object obj)
        {
        }

        public static void SaveDataGridColumnInfo(DataGrid dg, String param, Object obj)
        {
            try
            {
                List<int> indexList = new List<int>();
                foreach (DataGridColumn dgc in dg.Columns)
                {
                    // Indexes are collected in Columns order, not display order, so entry i is the
                    // display slot of column i. For columns A, B and C with C dragged to the
                    // front, the saved text is "1,2,0".
                    indexList.Add(dgc.DisplayIndex);
                }
                Func.SetAppCommonProperty(param, string.Join(",", indexList.ToArray()));
                Func.SendMessage(obj, Define.MessageType.AppCommonPropertyChanged, null, param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, obj, ex.Message);
                Func.SystemLogger(Define.LogStatus.Error, obj, ex.StackTrace);
            }
        }
    }
}
