// Stand-in for the host framework's shared definitions, the part 012_OptionTrader names, not the framework
// itself.
namespace I4Framework
{
    public static partial class Define
    {
        /// <summary>
        /// How the option board's legs are chosen: 1 from the scenario (strategy) picker on the left, whose
        /// legs lock the board's buy/sell boxes; 2 custom, legs picked freely (the value Common.scenarioType
        /// takes when a target is added by hand).
        /// </summary>
        public enum ScenarioType { LEFT_SIDE = 1, CUSTOM = 2 }

        /// <summary>A leg's side (OrderData.Side): 1 buy, 2 sell.</summary>
        public enum OrderSide { Buy = 1, Sell = 2 }
        public enum enumSide { Buy = 1, Sell = 2 }

        /// <summary>A leg's order type (OrderData.OrderType), numbered as the core's: 1 market.</summary>
        public enum OrderType { Market = 1 }

        /// <summary>The kind of trade a leg's order type (OrderData.OrderType) is: an entry is a limit order (2, the legs' own).</summary>
        public enum OrderTradeType { Entry = 2 }

        /// <summary>A leg's price type (OrderData.OrderType2), numbered as the order ticket's list: 0 limit.</summary>
        public enum enumOrderType2 { Limit = 0 }
    }
}
