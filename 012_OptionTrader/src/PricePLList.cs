using System.Linq;
using I4Framework;

namespace OptionTrader
{
    /// <summary>
    /// The P/L figures' settings (settingData: price range sigma, days passed, volatility shock) and their
    /// recalculation: CalcPL draws the legs' P/L charts again (the legs are resent) when the legs or the
    /// settings differ from the last drawing (oldparam; emptied to force it), CalcGreeks works the Greeks
    /// summary out again.
    /// </summary>
    public static class PricePLList
    {
        public static ChartSettingData settingData = new ChartSettingData();
        public static string oldparam = string.Empty;

        public static void CalcPL()
        {
            string param = settingData.Sigma + "|" + settingData.PassDay + "|" + settingData.VolShock + "|"
                + string.Join(";", Common.orderDatas.ToList().Select(od => od.Symbol + "," + od.Side + "," + od.Qty + "," + od.Position + "," + od.IsAnalysis));
            if (param == oldparam)
                return;
            oldparam = param;
            Func.SendMessage(null, Define.MessageType.WPF_MESSAGE, null, "OptionTrader_ReSendOrderDataList");
        }

        public static void CalcGreeks()
        {
            Func.SendMessage(null, Define.MessageType.WPF_MESSAGE, null, "OptionTrader_CalcGreeksData");
        }
    }
}
