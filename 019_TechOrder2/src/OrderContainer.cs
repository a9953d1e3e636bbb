using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using QuasaVan;
using TCTradeWrapperAPILib;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.Controller;
using static I4Framework.Define;

namespace TechOrder2
{
    /// <summary>A position's bought and sold quantities, as the order panel binds them.</summary>
    public class PositionInfo : INotifyPropertyChanged
    {
        private string buy = "0", sell = "0";

        public event PropertyChangedEventHandler PropertyChanged;

        public string buyPosition
        {
            get { return buy; }
            set { buy = value; Notify("buyPosition"); }
        }

        public string sellPosition
        {
            get { return sell; }
            set { sell = value; Notify("sellPosition"); }
        }

        private void Notify(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The order part of one chart: the chosen account's position in the chart's symbol, the symbol's open and
    /// best prices (written to the chart's live table as ASK and BID, told as "BidAsk"), and the account's
    /// working orders drawn on the price row as level lines at their prices. In order mode a click on the
    /// price row sends an order at the price there: a buy below the last price, a sell above it.
    /// </summary>
    public class OrderContainer : UserControl
    {
        private readonly OrderControl orderCtrl;
        private MultiMainControl mainControl;
        private string symbol = "";
        private BaseControl kbar;
        private readonly List<Tuple<long, Line, TextBlock>> items = new List<Tuple<long, Line, TextBlock>>();

        public PositionInfo m_position = new PositionInfo();
        public long l_open = long.MinValue, l_ask = long.MinValue, l_bid = long.MinValue;

        public OrderContainer(OrderControl orderControl)
        {
            orderCtrl = orderControl;
        }

        internal string Symbol { get { return symbol; } }

        /// <summary>Takes the chart; the symbol it loads comes as its status "Command:&lt;symbol&gt;".</summary>
        public void setMainControl(MultiMainControl mainCtrl)
        {
            mainControl = mainCtrl;
            Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string status = MsgData as string;
            if (mainControl == null || Group as string != mainControl.TC_StatusChange || status == null || !status.StartsWith("Command:"))
                return;
            symbol = status.Substring("Command:".Length);
            l_open = l_ask = l_bid = long.MinValue;
            orderCtrl.SubSymbol(symbol);
            SetPosition();
            PutOrderItems();
        }

        /// <summary>Reads the chosen account's position in the symbol.</summary>
        public void SetPosition()
        {
            int buy = 0, sell = 0;
            CTCTradeAPIEx api = orderCtrl.API;
            string mask = orderCtrl.AccountMask;
            int count = api.GetAccountDataCount((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION, mask);
            for (int i = 0; i < count; i++)
            {
                ADIPosition position = new ADIPosition();
                if (api.GetAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_REALTIME_POSITION, i, mask, position) != 1 || position.Symbol != symbol)
                    continue;
                if (position.Side == 1)
                    buy += position.Quantity;
                else
                    sell += position.Quantity;
            }
            m_position.buyPosition = buy.ToString();
            m_position.sellPosition = sell.ToString();
        }

        /// <summary>The symbol's new open and best prices.</summary>
        internal void SetQuote(long open, long ask, long bid)
        {
            l_open = open;
            l_ask = ask;
            l_bid = bid;
            mainControl.TC_RealTimeDB.Rows[0]["ASK"] = ask == long.MinValue ? (object)DBNull.Value : ask;
            mainControl.TC_RealTimeDB.Rows[0]["BID"] = bid == long.MinValue ? (object)DBNull.Value : bid;
            Func.SendMessage(this, MessageType.Custom, "BidAsk", mainControl.TC_OrderMsg);
            TC_MoveStrikeItem(0);
        }

        public void DeleteAllOrder()
        {
            orderCtrl.CancelAll(symbol);
        }

        /// <summary>Draws the account's working orders of the symbol on the price row again.</summary>
        public void PutOrderItems()
        {
            foreach (Tuple<long, Line, TextBlock> item in items)
            {
                Panel canvas = item.Item2.Parent as Panel;
                if (canvas != null)
                {
                    canvas.Children.Remove(item.Item2);
                    canvas.Children.Remove(item.Item3);
                }
            }
            items.Clear();
            BaseControl bar = MainKBar();
            if (bar == null)
                return;
            foreach (RPTExecutionReport report in orderCtrl.WorkingOrders(symbol))
            {
                long price = report.Price != long.MinValue ? report.Price : report.StopPrice;
                if (price == long.MinValue)
                    continue;
                Brush brush = report.Side == 1 ? Brushes.Red : Brushes.Lime;
                Line line = new Line { Stroke = brush, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 2 }, IsHitTestVisible = false };
                TextBlock text = new TextBlock
                {
                    Text = string.Format("{0} {1} @ {2}", report.Side == 1 ? "B" : "S", report.LeavesQty, Util.ConvertToDisplay(symbol, price)),
                    Foreground = brush, FontSize = 11, IsHitTestVisible = false
                };
                bar.Tech_Canvas.Children.Add(line);
                bar.Tech_Canvas.Children.Add(text);
                items.Add(Tuple.Create(price, line, text));
            }
            TC_MoveStrikeItem(0);
        }

        /// <summary>Puts the order lines at their prices on the row's present scale (they are level: the bars' shift does not move them).</summary>
        public void TC_MoveStrikeItem(int shift)
        {
            BaseControl bar = kbar;
            if (bar == null)
                return;
            double unit = bar.UnitHeight;
            foreach (Tuple<long, Line, TextBlock> item in items)
            {
                double y = bar.GetTechLineY(item.Item1, unit);
                bool shown = unit > 0 && y >= 0 && y <= bar.ActualHeight;
                item.Item2.X2 = bar.ActualWidth;
                item.Item2.Y1 = item.Item2.Y2 = y;
                Canvas.SetTop(item.Item3, y - 14);
                item.Item2.Visibility = item.Item3.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>The chart's price row (its main K bars); order-mode clicks are heard on that row.</summary>
        private BaseControl MainKBar()
        {
            BaseControl bar = mainControl == null ? null : mainControl.TC_GetMainKBar(0);
            TechLineContainer row = bar == null || bar == kbar ? null : mainControl.TC_GetTechContainer(bar.TC_row);
            if (row != null)
            {
                row.M_Charts.MouseLeftButtonUp -= Row_MouseLeftButtonUp;
                row.M_Charts.MouseLeftButtonUp += Row_MouseLeftButtonUp;
            }
            kbar = bar;
            return kbar;
        }

        private void Row_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BaseControl bar = kbar;
            if (!orderCtrl.TC_isOrderOn || bar == null || bar.UnitHeight <= 0 || symbol == "" || mainControl.TC_DataList_All.Count == 0)
                return;
            double value = bar.TC_scaleMax - e.GetPosition(bar).Y / bar.UnitHeight;
            string price = mainControl.TC_TickValue(value.ToString(CultureInfo.InvariantCulture));
            int side = Util.ConvertToTrade(symbol, price) < mainControl.TC_DataList_All.Last().Close ? 1 : 2;
            orderCtrl.TC_NewPlaceOrder(orderCtrl.m_OrderType, side, price, symbol);
        }
    }
}
