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
    }
}
