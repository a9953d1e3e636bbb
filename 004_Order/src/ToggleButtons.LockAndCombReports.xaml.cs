/*
 * Rebuilds two account reports for the control's current BrokerId-Account pair from TradeAPI:
 * exercise-lock records and combination-order records. Each query asks for a record count, fetches
 * every index into a wrapper object, and reads named string fields. It turns numeric HHMMSS times
 * into clock text, treats the times as UTC and converts them to local time, then collects the rows
 * in a list. The list is queued to the UI dispatcher, which removes the account's old rows from
 * the shared Common collections and pushes each new row through SendMessageToLockReport or
 * SendMessageToCombReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using FastOrderBox;
using TCTradeWrapperAPILib;
using Order;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        #region ADIExerciseStatus
        /// <summary>
        /// Refreshes the lock report for the current account and returns nothing; the visible rows
        /// change later, on the UI thread, once the queued dispatcher work runs.
        /// </summary>
        private void QueryLockReport()
        {
            if (TradeAPI == null)
                return;

            // The same data type selects both the count and each indexed fetch below, so both
            // calls address the lock records of one account.
            int dataType = (int)TCTradeWrapperAPILib.ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_LOCK;
            // Key in "BrokerId-Account" form, used for the TradeAPI calls and again inside the
            // dispatcher lambda to find stale rows.
            string AccMask = BrokerId + "-" + Account;
            // The count is read before the outer try, so an exception thrown here reaches the
            // caller instead of being logged.
            int count = TradeAPI.GetAccountDataCount(dataType, AccMask);

            try
            {
                Func.SystemLogger(LogStatus.INFO, this, ".............ACCOUNT_DATA_TYPE_LOCK " + count + " " + AccMask);

                if (AccMask == "")
                    return;

                var list_data = new List<LockReportData>();

                // Runs for indices 0 to count-1. With a count of zero the list stays empty, but
                // the dispatcher step still clears this account's existing rows, so the report
                // ends up empty.
                for (var i = 0; i < count; i++)
                {

                    // Each record has its own try, so one failing record is logged and skipped
                    // while later indices are still read.
                    try
                    {
                        ADIExerciseStatus exercise = new ADIExerciseStatus();
                        if (exercise == null)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "new ADIExerciseStatus failed, exercise is null");
                            continue;
                        }

                        // GetAccountData fills the supplied object in place; any return value
                        // other than 1 means the record is logged and skipped.
                        var ret = TradeAPI.GetAccountData(dataType, i, AccMask, exercise);
                        if (ret != 1)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                            continue;
                        }

                        if (exercise == null)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "GetAccountData ADIExerciseStatus failed, exercise is null AccMask=" + AccMask);
                            continue;
                        }

                        var LoginID = exercise.GetItemData("LoginID");
                        var UserName = exercise.GetItemData("UserName");
                        var BrokerID = exercise.GetItemData("BrokerID");
                        var BrokerName = exercise.GetItemData("BrokerName");
                        var Account = exercise.GetItemData("Account");
                        var AccountName = exercise.GetItemData("AccountName");
                        var Symbol = exercise.GetItemData("Symbol");
                        var Volume = exercise.GetItemData("Volume");
                        var OrderID = exercise.GetItemData("OrderID");
                        var ActionType = exercise.GetItemData("ActionType");
                        var ExchangeID = exercise.GetItemData("ExchangeID");
                        var ExchangeInstID = exercise.GetItemData("ExchangeInstID");
                        var insert_date = exercise.GetItemData("InsertDate");
                        var insert_time = exercise.GetItemData("InsertTime");
                        var update_time = exercise.GetItemData("UpdateTime");
                        var ExecResult = exercise.GetItemData("ExecResult");
                        var StatusMsg = exercise.GetItemData("StatusMsg");
                        var LockStatus = exercise.GetItemData("LockStatus");

                        Func.SystemLogger(LogStatus.INFO, this,
                            $@"LoginID={LoginID} UserName={UserName} BrokerID={BrokerID} BrokerName={BrokerName} Account={Account} AccountName={AccountName} Symbol={Symbol} "
                           + $"Volume={Volume} OrderID={OrderID} ActionType={ActionType} ExchangeID={ExchangeID} ExchangeInstID={ExchangeInstID} "
                           + $"insert_date={insert_date} insert_time={insert_time} update_time={update_time} ExecResult={ExecResult} "
                           + $"StatusMsg={StatusMsg} LockStatus={LockStatus}");


                        // InsertDate and insertTime hold the display values; the raw insert_date
                        // and insert_time strings are only inputs.
                        var InsertDate = "";
                        var insertTime = "";
                        // A short digit-only time is read as HHMMSS: "93005" parses to 93005, and
                        // 9, 30 and 5 give "09:30:05". If TryParse fails, insertTime stays empty.
                        // Text that already contains a colon, or is longer than six characters, is
                        // copied unchanged.
                        if (insert_time != "" && (insert_time.Length <= 6) && insert_time.IndexOf(':') < 0)
                        {
                            int InserTime = 0;
                            if (Int32.TryParse(insert_time, out InserTime))
                            {
                                insertTime = string.Format("{0:00}:{1:00}:{2:00}",
                                                    (InserTime / 10000) % 100,
                                                    (InserTime / 100) % 100,
                                                    (InserTime) % 100);
                            }
                        }
                        else
                        {
                            insertTime = insert_time;
                        }

                        // An eight-or-more character date is read as yyyyMMdd and becomes
                        // "yyyy/MM/dd". An empty date becomes "-", and any other short text passes
                        // through.
                        if (insert_date.Length >= 8)
                        {
                            InsertDate = insert_date.Substring(0, 4) + "/" + insert_date.Substring(4, 2) + "/" + insert_date.Substring(6, 2);
                        }
                        else if (insert_date == "")
                        {
                            InsertDate = "-";
                        }
                        else
                        {
                            InsertDate = insert_date;
                        }

                        // Only a real date is combined with the time; "-" and empty dates take the
                        // time-only branch.
                        if (InsertDate != "" && InsertDate != "-")
                        {
                            try
                            {
                                // Only the 10-character yyyy/MM/dd form is converted. Date and
                                // time are both rebuilt from the local value, so a shift across
                                // midnight also moves the date; at UTC+8, 20:00:00 UTC becomes
                                // 04:00:00 on the next day.
                                if (InsertDate.Length == 10)
                                {
                                    var dt = DateTime.SpecifyKind(DateTime.Parse(InsertDate + " " + insertTime), DateTimeKind.Utc);
                                    var newdt = dt.ToLocalTime();
                                    InsertDate = newdt.ToString("yyyy/MM/dd");
                                    insertTime = newdt.ToString("HH:mm:ss");
                                }
                            }
                            catch (Exception ex)
                            {
                                // On a parse failure only the time is cleared; the formatted date
                                // from above is kept.
                                insertTime = "";
                            }
                        }
                        else
                        {
                            // Without a date, DateTime.Parse fills in today's date, so the UTC
                            // offset applied is the current day's. An empty time makes Parse
                            // throw, which leaves insertTime empty.
                            try
                            {
                                InsertDate = "-";
                                insertTime = DateTime.SpecifyKind(DateTime.Parse(insertTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                insertTime = "";
                            }
                        }

                        // Update times get the same HHMMSS normalisation as insert times, written
                        // back into update_time itself, before the UTC-to-local conversion below.
                        if (update_time != "" && (update_time.Length <= 6) && update_time.IndexOf(':') < 0)
                        {
                            int UpdateTime = 0;
                            if (Int32.TryParse(update_time, out UpdateTime))
                            {
                                update_time = string.Format("{0:00}:{1:00}:{2:00}",
                                                    (UpdateTime / 10000) % 100,
                                                    (UpdateTime / 100) % 100,
                                                    (UpdateTime) % 100);
                            }
                        }

                        // Stays empty when the source is empty or cannot be parsed as a time.
                        var update_Time = "";
                        if (update_time != "")
                        {
                            try
                            {
                                update_Time = DateTime.SpecifyKind(DateTime.Parse(update_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                update_Time = "";
                            }
                        }



                        // Only the date and the two times are converted; every other field is
                        // passed on exactly as TradeAPI returned it.
                        var data = new LockReportData(LoginID, UserName, BrokerID, BrokerName, Account, AccountName, Symbol, Volume, OrderID, ActionType, ExchangeID, ExchangeInstID, InsertDate, insertTime, update_Time, ExecResult, StatusMsg, LockStatus);
                        list_data.Add(data);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }

                // BeginInvoke queues the work at ContextIdle and does not wait for it. list_data
                // is captured by the closure, and this method returns before the report is
                // updated.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        try
                        {
                            // Iterates a ToList snapshot so that removing from
                            // Common.lockReportDatas does not change the sequence being
                            // enumerated. A row is removed when its own BrokerID and Account
                            // rebuild the same key as AccMask.
                            var ldatas = Common.lockReportDatas.Cast<LockReportData>().ToList();
                            foreach (var item in ldatas)
                            {
                                if ((item.BrokerID + "-" + item.Account) == AccMask)
                                {
                                    Common.lockReportDatas.Remove(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        // The new rows are added after the old ones are removed. A failure during
                        // removal is logged but does not stop the add step, which can leave
                        // duplicate rows.
                        foreach (var item in list_data)
                        {
                            SendMessageToLockReport(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region adiCombinationOrderItem
        /// <summary>
        /// Same fetch, convert and replace cycle for combination orders. Differences from the lock
        /// report: there is no date, the numeric-time check has no length limit, GroupCode is a
        /// fallback field, and records without a Symbol are dropped.
        /// </summary>
        private void QueryCombReport()
        {
            if (TradeAPI == null)
                return;

            // The combination-order data type is used for both the count and each fetch, the same
            // way the lock query uses its data type.
            int dataType = (int)TCTradeWrapperAPILib.ADIAccountStatusDataType.ACCOUNT_DATA_TYPE_COMBINATION_ORDER;
            string AccMask = BrokerId + "-" + Account;
            // As in the lock query, this call sits outside the try, so its exceptions go to the
            // caller.
            int count = TradeAPI.GetAccountDataCount(dataType, AccMask);

            try
            {
                Func.SystemLogger(LogStatus.INFO, this, ".............ACCOUNT_DATA_TYPE_COMBINATION_ORDER " + count + " " + AccMask);

                if (AccMask == "")
                    return;

                var list_data = new List<CombReportData>();

                // A zero count still reaches the dispatcher step, which clears this account's
                // combination rows.
                for (var i = 0; i < count; i++)
                {

                    try
                    {
                        adiCombinationOrderItem combOrder = new adiCombinationOrderItem();
                        if (combOrder == null)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "new adiCombinationOrderItem failed, combOrder is null");
                            continue;
                        }

                        // Only a return value of 1 counts as a filled record; any other result is
                        // logged with its index.
                        var ret = TradeAPI.GetAccountData(dataType, i, AccMask, combOrder);
                        if (ret != 1)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                            continue;
                        }

                        if (combOrder == null)
                        {
                            Func.SystemLogger(LogStatus.INFO, this, "GetAccountData adiCombinationOrderItem failed, combOrder is null AccMask=" + AccMask);
                            continue;
                        }

                        var BrokerID = combOrder.GetItemData("BrokerID");
                        var Account = combOrder.GetItemData("Account");
                        var CombSide = combOrder.GetItemData("CombSide");
                        var StatusMsg = combOrder.GetItemData("StatusMsg");
                        var ExecType = combOrder.GetItemData("ExecType");
                        var InsertTime = combOrder.GetItemData("InsertTime");
                        var FilledTime = combOrder.GetItemData("FilledTime");
                        // OptCombCode is preferred; GroupCode is read only when OptCombCode is
                        // empty. The chosen value is logged under the OptCombCode label.
                        var GroupCode = combOrder.GetItemData("OptCombCode");
                        if (GroupCode == "")
                            GroupCode = combOrder.GetItemData("GroupCode");
                        var OrderID = combOrder.GetItemData("OrderID");
                        var FilledID = combOrder.GetItemData("FilledID");
                        var Quantity = combOrder.GetItemData("Quantity");
                        var FilledQuantity = combOrder.GetItemData("FilledQuantity");
                        var Symbol = combOrder.GetItemData("Symbol");
                        var SpreadType = combOrder.GetItemData("SpreadType");

                        Func.SystemLogger(LogStatus.INFO, this,
                            $@"BrokerID={BrokerID} Account={Account} CombSide={CombSide} StatusMsg={StatusMsg} ExecType={ExecType} InsertTime={InsertTime} "
                           + $"FilledTime={FilledTime} OptCombCode={GroupCode} OrderID={OrderID} FilledID={FilledID} Quantity={Quantity} FilledQuantity={FilledQuantity} "
                           + $"Symbol={Symbol} SpreadType={SpreadType}");
                        var insert_time = InsertTime;
                        var insertTime = "";
                        // Any digit-only value is split as HHMMSS using % 100, so "143000" becomes
                        // "14:30:00". Digits beyond six are dropped by the final % 100 on the hour
                        // part.
                        if (insert_time != "" && insert_time.IndexOf(':') < 0)
                        {
                            int InserTime = 0;
                            if (Int32.TryParse(insert_time, out InserTime))
                            {
                                insert_time = string.Format("{0:00}:{1:00}:{2:00}",
                                                    (InserTime / 10000) % 100,
                                                    (InserTime / 100) % 100,
                                                    (InserTime) % 100);
                            }
                        }

                        // Parsing runs even when insert_time is empty or still unparsed; the
                        // exception then leaves insertTime empty.
                        try
                        {
                            insertTime = DateTime.SpecifyKind(DateTime.Parse(insert_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                        }
                        catch (Exception ex)
                        {
                            insertTime = "";
                        }

                        // FilledTime becomes the row's update time, using the same normalisation
                        // and UTC-to-local conversion as the insert time.
                        var update_time = FilledTime;
                        if (update_time != "" && update_time.IndexOf(':') < 0)
                        {
                            int UpdateTime = 0;
                            if (Int32.TryParse(update_time, out UpdateTime))
                            {
                                update_time = string.Format("{0:00}:{1:00}:{2:00}",
                                                    (UpdateTime / 10000) % 100,
                                                    (UpdateTime / 100) % 100,
                                                    (UpdateTime) % 100);
                            }
                        }

                        var update_Time = "";
                        if (update_time != "")
                        {
                            try
                            {
                                update_Time = DateTime.SpecifyKind(DateTime.Parse(update_time), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                            }
                            catch (Exception ex)
                            {
                                update_Time = "";
                            }
                        }

                        // A record with an empty Symbol is skipped after being logged, so it never
                        // reaches the list or the report.
                        if (Symbol == "")
                            continue;

                        // GroupCode carries whichever of the two code fields was found; the times
                        // are the converted local strings.
                        var data = new CombReportData(BrokerID, Account, CombSide, StatusMsg, ExecType, insertTime, update_Time, GroupCode, OrderID, FilledID, Quantity, FilledQuantity, Symbol, SpreadType);
                        list_data.Add(data);
                    }
                    catch (Exception ex)
                    {
                        // Logs and moves on to the next index; the rows already built are kept.
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }

                // Queued to the UI thread at ContextIdle like the lock report; the captured list
                // is applied after this method has returned.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        try
                        {
                            // A snapshot again allows removal from Common.combReportDatas while
                            // looping; a row matches when its BrokerID and Account rebuild
                            // AccMask.
                            var ldatas = Common.combReportDatas.Cast<CombReportData>().ToList();
                            foreach (var item in ldatas)
                            {
                                if ((item.BrokerID + "-" + item.Account) == AccMask)
                                {
                                    Common.combReportDatas.Remove(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        // Each new row goes through SendMessageToCombReport, even if the removal
                        // step above failed and was logged.
                        foreach (var item in list_data)
                        {
                            SendMessageToCombReport(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Catches failures in the fetch loop setup and in queuing the dispatcher work;
                // exceptions from the queued lambda are logged inside it instead.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
