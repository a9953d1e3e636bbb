using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using I4Framework;
using QuasaVan;
using TechLine.Components.Base;
using TechLine.Controller;
using static I4Framework.Define;

namespace TechOrder2
{
    /// <summary>
    /// An order tag put on a chart's price row (TechLineContainer.CreateOrderTag): its Tag holds the row's price
    /// bars ("techline"). The row's message "Order:x:y::kind:type" sends a limit order at the price at y through
    /// the chart's order panel (a buy below the last price, a sell above), once.
    /// </summary>
    public class OrderItem : UserControl
    {
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            Dictionary<string, object> tag = Tag as Dictionary<string, object>;
            string[] order = (MsgData as string ?? "").Split(':');
            BaseControl techline = tag != null && tag.ContainsKey("techline") ? tag["techline"] as BaseControl : null;
            MultiMainControl main = techline == null ? null : techline.TC_mainCtrl;
            double y;
            if (order.Length < 6 || order[0] != "Order" || main == null || main.TC_OrderCtrl == null || techline.UnitHeight <= 0
                || main.TC_DataList_All.Count == 0 || !double.TryParse(order[2], NumberStyles.Float, CultureInfo.CurrentCulture, out y))
                return;
            Func.UnRegisterMessage(this, main.TC_GroupName);
            Func.UnRegisterMessage(this, main.TC_OrderMsg);
            double value = techline.TC_scaleMax - y / techline.UnitHeight;
            string price = main.TC_TickValue(value.ToString(CultureInfo.InvariantCulture));
            int side = Util.ConvertToTrade(main.TC_Symbol, price) < main.TC_DataList_All.Last().Close ? 1 : 2;
            main.TC_OrderCtrl.TC_NewPlaceOrder((int)OrderTimeInForce.ROD, side, price, main.TC_Symbol);
        }
    }
}
