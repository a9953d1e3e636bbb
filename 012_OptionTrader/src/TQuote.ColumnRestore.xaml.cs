/*
 * Restores the saved column layout of the call and put quote grids and reacts to quote-feed
 * connection messages. RestoreColumnSetting reads comma-separated settings for visibility, display
 * order and excluded columns, plus a font size. It applies visibility first, then display order,
 * then font size, which reaches the three grids and the row objects in the shared Common
 * collections. QuoteAPI_OnCommandMsg subscribes to a greeks topic and requests the greeks list
 * once a connected status arrives. Both methods log exceptions instead of throwing them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using Order;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Net.Sockets;
using System.Linq;

namespace OptionTrader
{
    public partial class TQuote : System.Windows.Controls.UserControl
    {
       
        #region ==  Event Method  ==
        /// <summary>
        /// The put grid is treated as a mirror of the call grid: excluded indices are counted from
        /// its right end, and padding goes at its front rather than its end. Any parse failure
        /// stops the restore at that point, so the remaining steps are not applied.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // Header captions depend on the exchange mode. Each one is looked up by resource
                // key, with the given text used as the fallback.
                if (Common.IsSSE)
                {
                    text_Call.Text = Func.GetResource("OptionTrader.k0260", "认购期权 (Call)").ToString();
                    text_Put.Text = Func.GetResource("OptionTrader.k0261", "认沽期权 (Put)").ToString();
                }
                else
                {
                    text_Call.Text = Func.GetResource("OptionTrader.k0220", "净仓").ToString();
                    text_Put.Text = Func.GetResource("OptionTrader.k0221", "净仓").ToString();
                }

                // An empty string means nothing was saved, and the step that uses that setting is
                // skipped.
                string ColumnVisibleCall = Func.GetAppCommonProperty("ColumnVisibleCall", "").ToString();
                string ColumnVisiblePut = Func.GetAppCommonProperty("ColumnVisiblePut", "").ToString();
                string ColumnOrderCall = Func.GetAppCommonProperty("ColumnOrderCall", "").ToString();
                string ColumnOrderPut = Func.GetAppCommonProperty("ColumnOrderPut", "").ToString();
                string ColumnFontSize = Func.GetAppCommonProperty("ColumnFontSize", "").ToString();
                string ExcludeColumn = Func.GetAppCommonProperty("ExcludeColumn", "").ToString();
                List<int> tolistExcludeColumn = new List<int>();
                // Excluded columns apply only outside SSE mode; in SSE mode the list stays empty.
                // A non-numeric entry makes int.Parse throw, which ends the whole restore in the
                // catch.
                if (!Common.IsSSE && ExcludeColumn != "")//上证不驳多這個功能
                {
                    string[] boo = ExcludeColumn.Split(',');
                    for (int j = 0; j < boo.Length; j++)
                    {
                        tolistExcludeColumn.Add(int.Parse(boo[j]));
                    }
                }
                if (ColumnVisibleCall != "")
                {
                    string[] bo = ColumnVisibleCall.Split(',');
                    List<string> tolist = new List<string>(bo);

                    // When the grid has more columns than were saved, the missing columns are
                    // hidden and appended to the order. For example, the saved string "1,0,1" with
                    // 5 columns becomes 1,0,1,0,0, and ",3,4" is added to the call order.
                    if (tolist.Count < dataGrid_Call.Columns.Count)
                    {
                        for (int i = 1; i <= dataGrid_Call.Columns.Count - bo.Length; i++)
                        {
                            tolist.Add("0");
                            ColumnOrderCall = ColumnOrderCall + "," + (bo.Length - 1 + i);
                        }
                    }
                    foreach (DataGridTextColumn temp in dataGrid_Call.Columns)
                    {
                        int index = dataGrid_Call.Columns.IndexOf(temp);
                        // An excluded index always hides its column, whatever the saved flag says.
                        // Columns past the end of the saved list keep their current visibility.
                        if (tolistExcludeColumn.Contains(index))
                        {
                            temp.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (tolist.Count > index)
                            {
                                temp.Visibility = tolist[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    foreach (DataGridTextColumn temp in dataGrid_Call.Columns)
                    {
                        if (tolistExcludeColumn.Contains(dataGrid_Call.Columns.IndexOf(temp)))
                        {
                            temp.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                if (ColumnVisiblePut != "")
                {
                    string[] bo = ColumnVisiblePut.Split(',');
                    List<string> tolist = new List<string>(bo);

                    if (tolist.Count < dataGrid_Put.Columns.Count)
                    {
                        // Padding on the put side is prepended. With 3 saved flags and 5 columns,
                        // "0" is inserted twice at the front, and the order gains "3," and then
                        // "4,", so it begins "4,3,".
                        for (int i = 1; i <= dataGrid_Put.Columns.Count - bo.Length; i++)
                        {
                            tolist.Insert(0, "0");
                            ColumnOrderPut = (bo.Length - 1 + i) + "," + ColumnOrderPut;
                        }
                    }
                    foreach (DataGridTextColumn temp in dataGrid_Put.Columns)
                    {
                        int index = dataGrid_Put.Columns.IndexOf(temp);
                        // The exclusion index is mirrored here. With 5 columns, excluded index 0
                        // hides the put column at position 4.
                        if (tolistExcludeColumn.Contains(dataGrid_Put.Columns.Count - 1 - index))
                        {
                            temp.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (tolist.Count > index)
                            {
                                temp.Visibility = tolist[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    foreach (DataGridTextColumn temp in dataGrid_Put.Columns)
                    {
                        if (tolistExcludeColumn.Contains(dataGrid_Put.Columns.Count - 1 - dataGrid_Put.Columns.IndexOf(temp)))
                        {
                            temp.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                if (ColumnOrderCall != "")
                {
                    // Entry i of the order string gives the display position of column i. This
                    // loop inverts that into a map from position to column. For example, "2,0,1"
                    // sets column 1 to position 0, column 2 to position 1 and column 0 to position
                    // 2. The values must be a permutation of 0..n-1; a value that is too large
                    // throws.
                    string[] bo = ColumnOrderCall.Split(',');
                    int[] toint = new int[bo.Length];
                    for (int i = 0; i < bo.Length; i++)
                    {
                        toint[int.Parse(bo[i])] = i;
                    }
                    for (int i = 0; i < toint.Length; i++)
                    {
                        dataGrid_Call.Columns[toint[i]].DisplayIndex = i;
                    }
                }
                if (ColumnOrderPut != "")
                {
                    string[] bo = ColumnOrderPut.Split(',');
                    int[] toint = new int[bo.Length];
                    for (int i = 0; i < bo.Length; i++)
                    {
                        toint[int.Parse(bo[i])] = i;
                    }
                    for (int i = 0; i < toint.Length; i++)
                    {
                        dataGrid_Put.Columns[toint[i]].DisplayIndex = i;
                    }
                }
                if (ColumnFontSize != "")
                {
                    // Sizes below 11 are raised to 11, so a saved value of 9 is applied as 11. The
                    // same value also sets the button heights in the shared row collections.
                    fontsize = int.Parse(ColumnFontSize);
                    if (fontsize < 11) fontsize = 11;
                    dataGrid_Price.FontSize = fontsize;
                    dataGrid_Call.FontSize = fontsize;
                    dataGrid_Put.FontSize = fontsize;
                    foreach (PriceData temp in Common.priceDatas)
                    {
                        temp.TechButtonHeight = fontsize;
                    }
                    foreach (OptionData temp in Common.optionDatasCall)
                    {
                        temp.BidAskButtonMaxHeight = fontsize;
                    }
                    foreach (OptionData temp in Common.optionDatasPut)
                    {
                        temp.BidAskButtonMaxHeight = fontsize;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Message type 2 carries the connection status, and code 1 is treated as
                // connected. Every connected message repeats the subscription and the request.
                if (MsgType == 2 && MsgCode != 0)//連線狀態
                {
                    if (MsgCode == 1/*.CONNECT_STATUS_CONNECTED*/)
                    {
                        Func.SystemLogger(Define.LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] CONNECT_STATUS_CONNECTED");
                        QuoteAPI.TopicSub("App_GreeksList");
                        object publishData = null;
                        // The request is published with a null reference object, and whatever the
                        // call leaves in it is not used.
                        QuoteAPI.TopicPublish("App_GetGreeksList", 0, "", ref publishData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a single bad message does not stop later messages
                // from being handled.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
