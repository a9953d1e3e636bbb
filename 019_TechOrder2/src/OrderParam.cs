using Newtonsoft.Json.Linq;

namespace TechOrder2
{
    /// <summary>
    /// 下單所需物件
    /// </summary>
    public class OrderParam
    {
        /// <summary>
        /// Price in the broker's integer units; 0 selects market behaviour in most placing methods.
        /// </summary>
        public long price;//委託價
        public int OrderQty;//委託量
        public int Side;//買賣1買2賣

        public string Symbol;//商品代碼
        public string BrokerID;//分公司代碼
        public string Account;//帳號
        public string Strategy;//策略

        public JObject UserKey3;//主要物件 用途說明

        /// <summary>
        /// Stop trigger for stop orders and the stop leg of OCO pairs; must be above 0 to serve as
        /// AlertPrice.
        /// </summary>
        public long StopPrice;//觸發價
        public long ProfitPrice;//停利
        public long ocoTradePrice;//觸發 成交價
        /// <summary>
        /// 0 sends the second OCO leg as IOC at StopPrice instead of a resting limit.
        /// </summary>
        public long ocoPrice2;//OCO 第二口 委託價(市價單可以為0)
        public JObject ocoUserKey3;//OCO 第二口 用途說明

        /// 以下為自訂參數
        /// <summary>
        /// 委託類型 0:預設
        /// </summary>
        public int OrderType = 0; //預設0
        /// <summary>
        /// 觸發買入或賣出 0:預設 1: 買入 2:賣出 
        /// </summary>
        public int ocoSide2 = -1;
        /// <summary>
        /// sOrderTimeInForce 委託條件 1:當週有效單 2:立刻成交否則取消 3:全部成交否則取消 
        /// </summary>
        public int TimeInForce = (int)OrderTimeInForce.ROD; //預設1
        /// <summary>
        /// 倉別 預設自動
        /// </summary>
        public int PositionEffect = (int)PositionEffectType.AutoOpenClose;
        /// <summary>
        /// 附加指令
        /// </summary>
        public string ExtCommands = "";
    }
}
