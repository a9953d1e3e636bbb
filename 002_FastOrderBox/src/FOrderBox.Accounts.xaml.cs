/*
 * Handles account-data callbacks from the trading API for the order box, and loads the order-type
 * matrix for the chosen account and symbol. TradeAPI_OnAccountUpdate branches on the data type. It
 * rebuilds accountMap and the account list, keeps one symbol-keyed PositionShow dictionary per
 * account in positionbyAccount, and keeps one MarginData per account in dic__marginData. When the
 * update concerns SelectedAccount, it copies the strSymbol position and the excess equity onto
 * SelectedAccount. GetOrderTypeMatrix fills dict_orderTypeMatrix and then filters the
 * time-in-force combo boxes by its LIMIT entry. Every UI change is queued through
 * Dispatcher.BeginInvoke rather than made directly.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using QuasaVan;
using TCTradeWrapperAPILib;
using System.Timers;
using System.Threading;
using System.Collections.ObjectModel;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;

namespace FastOrderBox
{
    public partial class FOrderBox : UserControl
    {
        /// <summary>
        /// dataType 1 rebuilds the account list. dataType 7 and 6 refresh positions for the account
        /// key accMask, and dataType 9 refreshes its margin. 14 and any other value do nothing.
        /// itemCount is the number of rows to fetch, by index 0 to itemCount-1, through
        /// TradeAPI.GetAccountData. An exception anywhere is caught by the outer catch and logged,
        /// and the rest of that branch is abandoned.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    case 1:
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AcctMask=" + accMask);
                            // The whole map is emptied before the refill, so an account missing
                            // from this update no longer has an entry. The lock covers only the
                            // Clear call.
                            if (this.accountMap != null)
                            {
                                lock (accountMap) { accountMap.Clear(); }
                            }

                            // Collects the accepted accounts in API index order. The list goes to
                            // SetAccountList once the loop ends, even when it is empty.
                            List<AccountData> list_accountInfo = new List<AccountData>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount newAccount = new TCTradeWrapperAPILib.ADIAccount();
                                // A row is kept only when the fetch returns 1 and its Status
                                // equals 2. Any other row is skipped, so it is absent from both
                                // accountMap and the list handed to the UI.
                                if (TradeAPI.GetAccountData(dataType, i, "", newAccount) == 1 && newAccount.Status == 2)
                                {
                                    AccountData newAcctData = new AccountData(newAccount.Account, newAccount.AccountName, newAccount.BrokerID, newAccount.BrokerName, newAccount.AccountType, newAccount.OrderExchange);

                                    // The key is BrokerID, a dash, then Account; broker "B1" with
                                    // account "A9" gives "B1-A9". The position branches compare
                                    // this same form against accMask and against SelectedAccount.
                                    accountMap[newAccount.BrokerID + "-" + newAccount.Account] = newAcctData;
                                    list_accountInfo.Add(newAcctData);

                                    // Quantity-map keys start with Account, a comma, then
                                    // BrokerID, which is the reverse order of the accountMap key.
                                    // Each key set is copied with ToList so that entries can be
                                    // removed while looping. Every matching entry is removed, so
                                    // the tracked quantities for an accepted account start again
                                    // from empty.
                                    foreach (var key in mapBuyQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(newAccount.Account + "," + newAccount.BrokerID))
                                        {
                                            mapBuyQty.Remove(key);
                                        }
                                    }

                                    // Same prefix removal as above, applied to the sell
                                    // quantities.
                                    foreach (var key in mapSellQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(newAccount.Account + "," + newAccount.BrokerID))
                                        {
                                            mapSellQty.Remove(key);
                                        }
                                    }

                                    // Same prefix removal, applied to the buy match quantities.
                                    foreach (var key in mapBuyMatchQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(newAccount.Account + "," + newAccount.BrokerID))
                                        {
                                            mapBuyMatchQty.Remove(key);
                                        }
                                    }

                                    // Same prefix removal, applied to the sell match quantities.
                                    foreach (var key in mapSellMatchQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(newAccount.Account + "," + newAccount.BrokerID))
                                        {
                                            mapSellMatchQty.Remove(key);
                                        }
                                    }
                                }
                            }
                            // SetAccountList runs on the control's dispatcher thread at
                            // ContextIdle priority. It runs after this callback has returned, and
                            // it receives the list built in this call.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                            {
                                SetAccountList(list_accountInfo);
                            }));

                        }
                        break;


                    // Position rows for accMask. Every non-flat row is stored whatever its symbol,
                    // but the pruning below only touches symbols that contain neither "F2" nor
                    // "O2".
                    case 7:
                        {

                            ObservableCollection<string> symbol_list = new ObservableCollection<string>();
                            Dictionary<string, PositionShow> positionData = null;
                            // The per-account dictionary is created on the first update and reused
                            // afterwards. Case 6 shares this same dictionary, so PositionShow
                            // objects persist across both kinds of update.
                            if (!this.positionbyAccount.ContainsKey(accMask))
                            {
                                positionData = new Dictionary<string, PositionShow>();
                                this.positionbyAccount[accMask] = positionData;
                            }
                            else
                            {
                                positionData = this.positionbyAccount[accMask];
                            }
                            for (int i = 0; i < itemCount; i++)
                            {
                                // With an empty accMask no row is fetched. The dictionary under
                                // the "" key is still created above, and the pruning and
                                // SelectedAccount steps below still run.
                                if (accMask != "")//ACCOUNT!=""
                                {
                                    //Use tcore interface get account static data
                                    TCTradeWrapperAPILib.ADIPosition newPosition = new TCTradeWrapperAPILib.ADIPosition();
                                    // A row whose fetch does not return 1 is skipped and not added
                                    // to symbol_list. An entry already stored for that symbol can
                                    // therefore be pruned below.
                                    if (TradeAPI.GetAccountData(dataType, i, accMask, newPosition) == 1)
                                    {
                                        // A flat row, where quantity, long sum and short sum are
                                        // all zero, is neither stored nor listed. A symbol that
                                        // goes flat is therefore removed by the pruning step.
                                        if (newPosition.Quantity != 0 || newPosition.SumLongQty != 0 || newPosition.SumShortQty != 0)
                                        {
                                            decimal floatProfitByTrade;
                                            decimal longFloatProfitByTrade;
                                            decimal shortFloatProfitByTrade;
                                            decimal floatProfitByDate;
                                            decimal longFloatProfitByDate;
                                            decimal shortFloatProfitByDate;
                                            decimal todayProfit;

                                            floatProfitByTrade = Int64.MinValue;
                                            longFloatProfitByTrade = Int64.MinValue;
                                            shortFloatProfitByTrade = Int64.MinValue;
                                            floatProfitByDate = Int64.MinValue;
                                            longFloatProfitByDate = Int64.MinValue;
                                            shortFloatProfitByDate = Int64.MinValue;
                                            todayProfit = Int64.MinValue;

                                            // Each profit figure is read as text by its field name
                                            // and parsed with the current culture. The success
                                            // flags are kept so that the assignments below can
                                            // skip values that failed to parse.
                                            bool bl_ftbt = decimal.TryParse(newPosition.GetItemData("FloatProfitByTrade"), out floatProfitByTrade);
                                            bool bl_lftbt = decimal.TryParse(newPosition.GetItemData("LongFloatProfitByTrade"), out longFloatProfitByTrade);
                                            bool bl_sftbt = decimal.TryParse(newPosition.GetItemData("ShortFloatProfitByTrade"), out shortFloatProfitByTrade);
                                            bool bl_fpbd = decimal.TryParse(newPosition.GetItemData("FloatProfitByDate"), out floatProfitByDate);
                                            bool bl_lfpbd = decimal.TryParse(newPosition.GetItemData("LongFloatProfitByDate"), out longFloatProfitByDate);
                                            bool bl_sfpbd = decimal.TryParse(newPosition.GetItemData("ShortFloatProfitByDate"), out shortFloatProfitByDate);
                                            bool bl_tp = decimal.TryParse(newPosition.GetItemData("TodayProfit"), out todayProfit);

                                            // decimal.TryParse always assigns its out value, and a
                                            // failed parse leaves 0 rather than the sentinel. So
                                            // CloseProfitByDate is read when the TodayProfit text
                                            // did not parse or parsed to exactly Int64.MinValue.
                                            if (!bl_tp || todayProfit == Int64.MinValue)
                                            {
                                                bl_tp = decimal.TryParse(newPosition.GetItemData("CloseProfitByDate"), out todayProfit);
                                            }

                                            PositionShow position = null;
                                            // An existing PositionShow is updated in place. Profit
                                            // fields not assigned in this pass keep their values
                                            // from an earlier update, or the defaults of a new
                                            // object.
                                            if (positionData.ContainsKey(newPosition.Symbol))
                                            {
                                                position = positionData[newPosition.Symbol];
                                            }
                                            else
                                            {
                                                position = new PositionShow();
                                                positionData[newPosition.Symbol] = position;
                                            }

                                            position.Account = newPosition.Account;
                                            position.Symbol = newPosition.Symbol;
                                            position.Side = newPosition.Side;
                                            position.Qty = newPosition.Quantity;
                                            // Raw integer prices are divided by 10,000,000,000;
                                            // for example, 1234500000000 becomes 123.45. AvgPrice,
                                            // BuyAvgPrice and SellAvgPrice are scaled without a
                                            // sentinel check.
                                            position.AvgPrice = ((decimal)newPosition.AvgPrice / 10000000000M);
                                            position.BuyAvgPrice = ((decimal)newPosition.LongAvgPrice / 10000000000M);
                                            position.SellAvgPrice = ((decimal)newPosition.ShortAvgPrice / 10000000000M);
                                            // These two fields keep the raw, unscaled integer.
                                            // Only Int64.MinValue is replaced by 0, so other
                                            // values, including negatives, pass through unchanged.
                                            position.BuyAvgPrice_Long = (newPosition.LongAvgPrice != Int64.MinValue ? newPosition.LongAvgPrice : 0);
                                            position.SellAvgPrice_Long = (newPosition.ShortAvgPrice != Int64.MinValue ? newPosition.ShortAvgPrice : 0);
                                            // Short quantity is negated, so a raw SumShortQty of 3
                                            // becomes -3. The Int64.MinValue sentinel is kept as
                                            // it is rather than negated, and LongQty is copied
                                            // unchanged.
                                            position.ShortQty = (((decimal)newPosition.SumShortQty) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.SumShortQty) * -1);
                                            position.LongQty = (((decimal)newPosition.SumLongQty) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.SumLongQty));
                                            // Long and short average prices keep Int64.MinValue
                                            // unscaled, so readers can still test for the
                                            // sentinel. Any other value is scaled by 10^10.
                                            position.ShortAvgPrice = ((decimal)newPosition.ShortAvgPrice) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.ShortAvgPrice / 10000000000M);
                                            position.LongAvgPrice = ((decimal)newPosition.LongAvgPrice) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.LongAvgPrice / 10000000000M);
                                            // Each profit field is assigned only when its text
                                            // parsed and is not Int64.MinValue. For example, the
                                            // text "25000000000" gives 2.5. Otherwise the field
                                            // keeps its previous value on the reused PositionShow.
                                            if (floatProfitByTrade != Int64.MinValue && bl_ftbt)
                                            {
                                                position.FloatProfitByTrade = floatProfitByTrade == Int64.MinValue ? Int64.MinValue : (floatProfitByTrade / 10000000000M);
                                            }

                                            if (longFloatProfitByTrade != Int64.MinValue && bl_lftbt)
                                            {
                                                position.LongFloatProfitByTrade = longFloatProfitByTrade == Int64.MinValue ? Int64.MinValue : (longFloatProfitByTrade / 10000000000M);
                                            }

                                            if (shortFloatProfitByTrade != Int64.MinValue && bl_sftbt)
                                            {
                                                position.ShortFloatProfitByTrade = shortFloatProfitByTrade == Int64.MinValue ? Int64.MinValue : (shortFloatProfitByTrade / 10000000000M);
                                            }

                                            if (floatProfitByDate != Int64.MinValue && bl_fpbd)
                                            {
                                                position.FloatProfitByDate = floatProfitByDate == Int64.MinValue ? Int64.MinValue : (floatProfitByDate / 10000000000M);
                                            }

                                            if (longFloatProfitByDate != Int64.MinValue && bl_lfpbd)
                                            {
                                                position.LongFloatProfitByDate = longFloatProfitByDate == Int64.MinValue ? Int64.MinValue : (longFloatProfitByDate / 10000000000M);
                                            }

                                            if (shortFloatProfitByDate != Int64.MinValue && bl_sfpbd)
                                            {
                                                position.ShortFloatProfitByDate = shortFloatProfitByDate == Int64.MinValue ? Int64.MinValue : (shortFloatProfitByDate / 10000000000M);
                                            }

                                            // todayProfit may hold the CloseProfitByDate value
                                            // here. The fallback above replaced it when
                                            // TodayProfit was unusable.
                                            if (todayProfit != Int64.MinValue && bl_tp)
                                            {
                                                position.TodayProfit = todayProfit == Int64.MinValue ? Int64.MinValue : (todayProfit / 10000000000M);
                                            }

                                            this.positionbyAccount[accMask] = positionData;

                                            // symbol_list records the symbols stored in this pass.
                                            // It is read only by the pruning loop below.
                                            symbol_list.Add(newPosition.Symbol);
                                        }
                                    }
                                }
                            }

                            // Removes entries that are absent from this update and whose symbol
                            // contains neither "F2" nor "O2". Entries with "F2" or "O2" are pruned
                            // only by the case 6 branch. The values are copied with ToList so that
                            // removal does not break the loop.
                            foreach (PositionShow position in positionData.Values.ToList())
                            {
                                if (!position.Symbol.Contains("F2") && !position.Symbol.Contains("O2"))
                                {
                                    if (!symbol_list.Contains(position.Symbol))
                                    {
                                        lock (positionbyAccount) { this.positionbyAccount[accMask].Remove(position.Symbol); }
                                    }
                                }
                            }

                            // SelectedAccount is touched only when accMask equals its
                            // "BrokerID-Account" key. For any other account the branch ends here,
                            // with only the dictionary updated.
                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account != accMask)
                            {
                                break;
                            }

                            // strSymbol is the control's current symbol, matched exactly as a key.
                            // The entry may have been written by either case 7 or case 6, because
                            // both write to one dictionary.
                            if (this.positionbyAccount[accMask].ContainsKey(strSymbol))
                            {
                                SelectedAccount.ShortAvgPrice = positionData[strSymbol].ShortAvgPrice;
                                SelectedAccount.LongAvgPrice = positionData[strSymbol].LongAvgPrice;
                                SelectedAccount.ShortQty = positionData[strSymbol].ShortQty;
                                SelectedAccount.LongQty = positionData[strSymbol].LongQty;
                                SelectedAccount.LongFloatProfitByTrade = positionData[strSymbol].LongFloatProfitByTrade;
                                SelectedAccount.ShortFloatProfitByTrade = positionData[strSymbol].ShortFloatProfitByTrade;
                                SelectedAccount.FloatProfitByTrade = positionData[strSymbol].FloatProfitByTrade;
                                SelectedAccount.LongFloatProfitByDate = positionData[strSymbol].LongFloatProfitByDate;
                                SelectedAccount.ShortFloatProfitByDate = positionData[strSymbol].ShortFloatProfitByDate;
                                SelectedAccount.FloatProfitByDate = positionData[strSymbol].FloatProfitByDate;
                                SelectedAccount.TodayProfit = positionData[strSymbol].TodayProfit;

                                // Derives the combined figures from the long and short sides. Both
                                // zero gives SumQty 0 and the sentinel price. LongQty 0 with
                                // ShortQty -3 gives SumQty -3 and the short average price. When
                                // both sides are nonzero, including a sentinel side, SumQty and
                                // SumAvgPrice keep their earlier values.
                                if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = 0;
                                    SelectedAccount.SumAvgPrice = Int64.MinValue;
                                }
                                else if (SelectedAccount.LongQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                }
                                else if (SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.LongQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                }

                                // checkVisible(true) is queued after all the SelectedAccount
                                // fields are set. It has its own try/catch because it runs later
                                // on the dispatcher, outside this method's try.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        this.checkVisible(true);
                                    }
                                    catch (Exception err)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                    }
                                }));

                            }
                            else
                            {
                                // No stored position matches the current symbol. Quantities are
                                // set to 0, prices and profits to the Int64.MinValue sentinel, and
                                // then checkVisible(false) is queued.
                                SelectedAccount.LongQty = 0;
                                SelectedAccount.ShortQty = 0;
                                SelectedAccount.LongAvgPrice = Int64.MinValue;
                                SelectedAccount.ShortAvgPrice = Int64.MinValue;
                                SelectedAccount.SumQty = 0;
                                SelectedAccount.SumAvgPrice = Int64.MinValue;
                                SelectedAccount.LongFloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.ShortFloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.FloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.LongFloatProfitByDate = Int64.MinValue;
                                SelectedAccount.ShortFloatProfitByDate = Int64.MinValue;
                                SelectedAccount.FloatProfitByDate = Int64.MinValue;
                                SelectedAccount.TodayProfit = Int64.MinValue;

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        this.checkVisible(false);
                                    }
                                    catch (Exception err)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                    }
                                }));
                            }
                        }
                        break;

                    // Mirror of case 7, except that only rows whose symbol contains "F2" or "O2"
                    // are stored. Other rows are ignored here: they are neither added nor pruned.
                    case 6:
                        {
                            ObservableCollection<string> symbol_list = new ObservableCollection<string>();
                            Dictionary<string, PositionShow> positionData = null;
                            if (!this.positionbyAccount.ContainsKey(accMask))
                            {
                                positionData = new Dictionary<string, PositionShow>();
                                this.positionbyAccount[accMask] = positionData;
                            }
                            else
                            {
                                positionData = this.positionbyAccount[accMask];
                            }
                            for (int i = 0; i < itemCount; i++)
                            {
                                if (accMask != "")//ACCOUNT!=""
                                {
                                    //Use tcore interface get account static data
                                    TCTradeWrapperAPILib.ADIPosition newPosition = new TCTradeWrapperAPILib.ADIPosition();
                                    if (TradeAPI.GetAccountData(dataType, i, accMask, newPosition) == 1)
                                    {
                                        if (newPosition.Quantity != 0 || newPosition.SumLongQty != 0 || newPosition.SumShortQty != 0)
                                        {
                                            // This symbol test decides which rows case 6 handles;
                                            // case 7 prunes the opposite set.
                                            if (newPosition.Symbol.Contains("F2") || newPosition.Symbol.Contains("O2"))
                                            {
                                                decimal floatProfitByTrade;
                                                decimal longFloatProfitByTrade;
                                                decimal shortFloatProfitByTrade;
                                                decimal floatProfitByDate;
                                                decimal longFloatProfitByDate;
                                                decimal shortFloatProfitByDate;
                                                decimal todayProfit;

                                                floatProfitByTrade = Int64.MinValue;
                                                longFloatProfitByTrade = Int64.MinValue;
                                                shortFloatProfitByTrade = Int64.MinValue;
                                                floatProfitByDate = Int64.MinValue;
                                                longFloatProfitByDate = Int64.MinValue;
                                                shortFloatProfitByDate = Int64.MinValue;
                                                todayProfit = Int64.MinValue;

                                                bool bl_ftbt = decimal.TryParse(newPosition.GetItemData("FloatProfitByTrade"), out floatProfitByTrade);
                                                bool bl_lftbt = decimal.TryParse(newPosition.GetItemData("LongFloatProfitByTrade"), out longFloatProfitByTrade);
                                                bool bl_sftbt = decimal.TryParse(newPosition.GetItemData("ShortFloatProfitByTrade"), out shortFloatProfitByTrade);
                                                bool bl_fpbd = decimal.TryParse(newPosition.GetItemData("FloatProfitByDate"), out floatProfitByDate);
                                                bool bl_lfpbd = decimal.TryParse(newPosition.GetItemData("LongFloatProfitByDate"), out longFloatProfitByDate);
                                                bool bl_sfpbd = decimal.TryParse(newPosition.GetItemData("ShortFloatProfitByDate"), out shortFloatProfitByDate);
                                                bool bl_tp = decimal.TryParse(newPosition.GetItemData("TodayProfit"), out todayProfit);

                                                // As in case 7, CloseProfitByDate is read when the
                                                // TodayProfit text did not parse or parsed to exactly
                                                // Int64.MinValue, and the guard below decides on it.
                                                if (!bl_tp || todayProfit == Int64.MinValue)
                                                {
                                                    bl_tp = decimal.TryParse(newPosition.GetItemData("CloseProfitByDate"), out todayProfit);
                                                }

                                                PositionShow position = null;
                                                if (positionData.ContainsKey(newPosition.Symbol))
                                                {
                                                    position = positionData[newPosition.Symbol];
                                                }
                                                else
                                                {
                                                    position = new PositionShow();
                                                    positionData[newPosition.Symbol] = position;
                                                }

                                                position.Account = newPosition.Account;
                                                position.Symbol = newPosition.Symbol;
                                                position.Side = newPosition.Side;
                                                position.Qty = newPosition.Quantity;
                                                position.AvgPrice = ((decimal)newPosition.AvgPrice / 10000000000M);
                                                position.BuyAvgPrice = ((decimal)newPosition.LongAvgPrice / 10000000000M);
                                                position.SellAvgPrice = ((decimal)newPosition.ShortAvgPrice / 10000000000M);
                                                // Unlike case 7, the raw price is kept only when it
                                                // is positive. Zero, negative values and
                                                // Int64.MinValue all become 0.
                                                position.BuyAvgPrice_Long = (newPosition.LongAvgPrice > 0 ? newPosition.LongAvgPrice : 0);
                                                position.SellAvgPrice_Long = (newPosition.ShortAvgPrice > 0 ? newPosition.ShortAvgPrice : 0);
                                                position.ShortQty = (((decimal)newPosition.SumShortQty) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.SumShortQty) * -1);
                                                position.LongQty = (((decimal)newPosition.SumLongQty) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.SumLongQty));
                                                position.ShortAvgPrice = ((decimal)newPosition.ShortAvgPrice) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.ShortAvgPrice / 10000000000M);
                                                position.LongAvgPrice = ((decimal)newPosition.LongAvgPrice) == Int64.MinValue ? Int64.MinValue : ((decimal)newPosition.LongAvgPrice / 10000000000M);
                                                if (floatProfitByTrade != Int64.MinValue && bl_ftbt)
                                                {
                                                    position.FloatProfitByTrade = floatProfitByTrade == Int64.MinValue ? Int64.MinValue : (floatProfitByTrade / 10000000000M);
                                                }

                                                if (longFloatProfitByTrade != Int64.MinValue && bl_lftbt)
                                                {
                                                    position.LongFloatProfitByTrade = longFloatProfitByTrade == Int64.MinValue ? Int64.MinValue : (longFloatProfitByTrade / 10000000000M);
                                                }

                                                if (shortFloatProfitByTrade != Int64.MinValue && bl_sftbt)
                                                {
                                                    position.ShortFloatProfitByTrade = shortFloatProfitByTrade == Int64.MinValue ? Int64.MinValue : (shortFloatProfitByTrade / 10000000000M);
                                                }

                                                if (floatProfitByDate != Int64.MinValue && bl_fpbd)
                                                {
                                                    position.FloatProfitByDate = floatProfitByDate == Int64.MinValue ? Int64.MinValue : (floatProfitByDate / 10000000000M);
                                                }

                                                if (longFloatProfitByDate != Int64.MinValue && bl_lfpbd)
                                                {
                                                    position.LongFloatProfitByDate = longFloatProfitByDate == Int64.MinValue ? Int64.MinValue : (longFloatProfitByDate / 10000000000M);
                                                }

                                                if (shortFloatProfitByDate != Int64.MinValue && bl_sfpbd)
                                                {
                                                    position.ShortFloatProfitByDate = shortFloatProfitByDate == Int64.MinValue ? Int64.MinValue : (shortFloatProfitByDate / 10000000000M);
                                                }

                                                if (todayProfit != Int64.MinValue && bl_tp)
                                                {
                                                    position.TodayProfit = todayProfit == Int64.MinValue ? Int64.MinValue : (todayProfit / 10000000000M);
                                                }

                                                this.positionbyAccount[accMask] = positionData;

                                                symbol_list.Add(newPosition.Symbol);
                                            }
                                        }
                                    }
                                }
                            }

                            // Pruning is limited to "F2" and "O2" symbols that are missing from
                            // this update. Entries stored by case 7 stay untouched.
                            foreach (PositionShow position in positionData.Values.ToList())
                            {
                                if (position.Symbol.Contains("F2") || position.Symbol.Contains("O2"))
                                {
                                    if (!symbol_list.Contains(position.Symbol))
                                    {
                                        lock (positionbyAccount) { this.positionbyAccount[accMask].Remove(position.Symbol); }
                                    }
                                }
                            }


                            // Same selected-account check as in case 7. For any other account the
                            // branch ends with only the dictionary changed.
                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account != accMask)
                            {
                                break;
                            }

                            // Because case 6 shares the per-account dictionary with case 7,
                            // strSymbol can be found here even when it contains neither "F2" nor
                            // "O2".
                            if (this.positionbyAccount[accMask].ContainsKey(strSymbol))
                            {
                                SelectedAccount.ShortAvgPrice = positionData[strSymbol].ShortAvgPrice;
                                SelectedAccount.LongAvgPrice = positionData[strSymbol].LongAvgPrice;
                                SelectedAccount.ShortQty = positionData[strSymbol].ShortQty;
                                SelectedAccount.LongQty = positionData[strSymbol].LongQty;
                                SelectedAccount.LongFloatProfitByTrade = positionData[strSymbol].LongFloatProfitByTrade;
                                SelectedAccount.ShortFloatProfitByTrade = positionData[strSymbol].ShortFloatProfitByTrade;
                                SelectedAccount.FloatProfitByTrade = positionData[strSymbol].FloatProfitByTrade;
                                SelectedAccount.LongFloatProfitByDate = positionData[strSymbol].LongFloatProfitByDate;
                                SelectedAccount.ShortFloatProfitByDate = positionData[strSymbol].ShortFloatProfitByDate;
                                SelectedAccount.FloatProfitByDate = positionData[strSymbol].FloatProfitByDate;
                                SelectedAccount.TodayProfit = positionData[strSymbol].TodayProfit;

                                // Same long/short combination rule as in case 7. When both sides
                                // are nonzero, the earlier SumQty and SumAvgPrice remain.
                                if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = 0;
                                    SelectedAccount.SumAvgPrice = Int64.MinValue;
                                }
                                else if (SelectedAccount.LongQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                }
                                else if (SelectedAccount.ShortQty == 0)
                                {
                                    SelectedAccount.SumQty = SelectedAccount.LongQty;
                                    SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                }

                                // Queued to the dispatcher after SelectedAccount is updated. Its
                                // exceptions are logged there.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        this.checkVisible(true);
                                    }
                                    catch (Exception err)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                    }
                                }));

                            }
                            else
                            {
                                // Reset to zero quantities and sentinel prices and profits when
                                // the current symbol has no entry.
                                SelectedAccount.LongQty = 0;
                                SelectedAccount.ShortQty = 0;
                                SelectedAccount.LongAvgPrice = Int64.MinValue;
                                SelectedAccount.ShortAvgPrice = Int64.MinValue;
                                SelectedAccount.SumQty = 0;
                                SelectedAccount.SumAvgPrice = Int64.MinValue;
                                SelectedAccount.LongFloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.ShortFloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.FloatProfitByTrade = Int64.MinValue;
                                SelectedAccount.LongFloatProfitByDate = Int64.MinValue;
                                SelectedAccount.ShortFloatProfitByDate = Int64.MinValue;
                                SelectedAccount.FloatProfitByDate = Int64.MinValue;
                                SelectedAccount.TodayProfit = Int64.MinValue;

                                // checkVisible(false) runs on the dispatcher once the reset values
                                // are in place.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    try
                                    {
                                        this.checkVisible(false);
                                    }
                                    catch (Exception err)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                    }
                                }));
                            }
                        }
                        break;

                    // Margin rows for accMask. They update dic__marginData and, when accMask is
                    // the selected account, SelectedAccount.TryExcessEquity.
                    case 9:
                        {
                            // With an empty accMask nothing is fetched or stored.
                            if (accMask == "")
                            {
                                break;
                            }
                            List<ADIMargin> object_list = new List<ADIMargin>();
                            // Set when any fetched row reports CurrencyToClient "BaseCurrency".
                            // This changes which rows the second loop processes.
                            Boolean bl_exisit_basecuu = false;
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIMargin margin = new ADIMargin();
                                // The return value is not checked here. Whether a row is kept
                                // depends only on its Account field being non-empty.
                                TradeAPI.GetAccountData(dataType, i, accMask, margin);

                                if (margin.CurrencyToClient == "BaseCurrency")
                                {
                                    bl_exisit_basecuu = true;
                                }

                                if (margin.Account != "")
                                {
                                    object_list.Add(margin);
                                }
                            }

                            // Rows are processed in fetch order. Each one writes to the same
                            // accMask key, so the last processed row decides the stored values.
                            foreach (ADIMargin margin in object_list)
                            {
                                string CurrencyToClient = margin.CurrencyToClient;
                                string CurrencyToSystem = margin.CurrencyToSystem;

                                // When a BaseCurrency row exists, only BaseCurrency rows are
                                // processed. For example, rows USD and BaseCurrency process only
                                // BaseCurrency, while rows USD and EUR process both, and EUR
                                // writes last.
                                if (bl_exisit_basecuu && CurrencyToClient != "BaseCurrency")
                                {
                                    continue;
                                }

                                decimal TryExcessEquity;
                                TryExcessEquity = 0;
                                // A failed parse leaves TryExcessEquity at 0 with bl_ep false, so
                                // the guard below skips the assignment.
                                bool bl_ep = decimal.TryParse(margin.GetItemData("TryExcessEquity"), out TryExcessEquity);

                                MarginData marginData;
                                // The MarginData for accMask is reused when present. A field not
                                // assigned in this pass keeps its earlier value.
                                if (dic__marginData.ContainsKey(accMask))
                                {
                                    marginData = dic__marginData[accMask];
                                }
                                else
                                {
                                    marginData = new MarginData();
                                }

                                marginData.Account = margin.Account;
                                marginData.BrokerID = margin.BrokerID;

                                // The raw value is divided by 1,000,000, so "2500000000" gives
                                // 2500. Unparsed text or the sentinel leaves the stored
                                // TryExcessEquity unchanged.
                                if (TryExcessEquity != Int64.MinValue && bl_ep)
                                {
                                    marginData.TryExcessEquity = TryExcessEquity == Int64.MinValue ? Int64.MinValue : (TryExcessEquity / 1000000);
                                }

                                dic__marginData[accMask] = marginData;

                                // Matches on the margin row's own BrokerID and Account rather than
                                // on accMask. SelectedAccount is updated only for its own account.
                                if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == margin.BrokerID + "-" + margin.Account)
                                {
                                    SelectedAccount.TryExcessEquity = marginData.TryExcessEquity;
                                }
                            }
                        }
                        break;

                    // This data type is received but deliberately produces no update.
                    case 14:
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Queries the matrix for this broker and account on the current strSymbol, rebuilds
        /// dict_orderTypeMatrix, and then queues the filtering of both time-in-force combo boxes.
        /// The API call takes brokerid first and account second.
        /// </summary>
        public void GetOrderTypeMatrix(string account, string brokerid)
        {
            try
            {
                // Without an API object the method returns before clearing, so
                // dict_orderTypeMatrix keeps its previous contents.
                if (this.TradeAPI == null)
                {
                    return;
                }

                // Cleared before the query. A parse failure below therefore leaves only the
                // entries read before it.
                this.dict_orderTypeMatrix.Clear();

                // The result is upper-cased and expected as entries split by ';', each an order
                // type, a ':' and a comma list. "limit:day,ioc;market:ioc" gives LIMIT with [DAY,
                // IOC] and MARKET with [IOC].
                string result = this.TradeAPI.GetOrderTypeMatrix(brokerid, account, strSymbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.DEBUG, this, "[GetOrderTypeMatrix] brokerid=" + brokerid + " account=" + account + " symbol=" + this.strSymbol + " result=" + result);

                foreach (string r in result.Split(';'))
                {
                    // Empty segments, such as one after a trailing ';', are skipped.
                    if (r != "")
                    {
                        // A segment without ':' throws on r2[1]. The outer catch logs it, parsing
                        // stops, and the UI step is never queued. Text after a second ':' is
                        // ignored, and a repeated order type overwrites the earlier one.
                        string[] r2 = r.Split(':');
                        List<string> r3 = r2[1].Split(',').ToList();
                        this.dict_orderTypeMatrix[r2[0]] = r3;
                    }
                }

                // Runs later on the dispatcher at ContextIdle priority. It reads
                // dict_orderTypeMatrix as it stands at that time.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                {
                    try
                    {
                        // The current selections are read first, because the SelectedIndex reset
                        // below would replace them.
                        string buy_timeinforce = "";
                        string sell_timeinforce = "";

                        // The pattern match leaves the tag empty when nothing is selected or the
                        // item is not a ComboBoxItem. A null Tag throws, and the inner catch logs
                        // it.
                        if (this.combobox_TimeInForceBuy.SelectedItem is ComboBoxItem combo_buy)
                        {
                            buy_timeinforce = combo_buy.Tag.ToString();
                        }

                        if (this.combobox_TimeInForceSell.SelectedItem is ComboBoxItem combo_sell)
                        {
                            sell_timeinforce = combo_sell.Tag.ToString();
                        }

                        // Only the LIMIT entry drives the filtering. Without it, item visibility
                        // and selection are left unchanged.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> timeInforce_list = dict_orderTypeMatrix["LIMIT"];

                            foreach (ComboBoxItem combo in combobox_TimeInForceBuy.Items)
                            {
                                // An exact, case-sensitive match against the upper-cased list, so
                                // an item's Tag must be upper-case to stay visible.
                                if (timeInforce_list.Contains(combo.Tag.ToString()))
                                {
                                    combo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    combo.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Same filtering as for the buy box, using the same LIMIT list.
                            foreach (ComboBoxItem combo in combobox_TimeInForceSell.Items)
                            {
                                if (timeInforce_list.Contains(combo.Tag.ToString()))
                                {
                                    combo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    combo.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Both boxes are first set to their first item. The loops below then
                            // restore the earlier choice when possible.
                            combobox_TimeInForceBuy.SelectedIndex = 0;
                            combobox_TimeInForceSell.SelectedIndex = 0;

                            // Restores the earlier buy choice when its item is still visible,
                            // otherwise keeps index 0. For example, an earlier "IOC" with a LIMIT
                            // list of only "DAY" leaves IOC collapsed and selects index 0.
                            if (buy_timeinforce != "")
                            {
                                foreach (ComboBoxItem combo in combobox_TimeInForceBuy.Items)
                                {
                                    if (buy_timeinforce == combo.Tag.ToString())
                                    {
                                        if (combo.Visibility == Visibility.Visible)
                                        {
                                            combobox_TimeInForceBuy.SelectedItem = combo;
                                        }
                                        else
                                        {
                                            combobox_TimeInForceBuy.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }

                            // Same restore rule for the sell box, using the tag captured before
                            // the reset.
                            if (sell_timeinforce != "")
                            {
                                foreach (ComboBoxItem combo in combobox_TimeInForceSell.Items)
                                {
                                    if (sell_timeinforce == combo.Tag.ToString())
                                    {
                                        if (combo.Visibility == Visibility.Visible)
                                        {
                                            combobox_TimeInForceSell.SelectedItem = combo;
                                        }
                                        else
                                        {
                                            combobox_TimeInForceSell.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception err)
                    {
                        // Logs errors from the queued UI work, which runs outside the outer try.
                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
                    }
                }));
            }
            catch (Exception err)
            {
                // Logs errors from the API call and the parsing, including a malformed segment.
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }
        }
    }
}
