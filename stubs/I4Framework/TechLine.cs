// Stand-in for the host framework's shared definitions, the part the chart library (018_TechLine) names, not
// the framework itself.
namespace I4Framework
{
    public static partial class Define
    {
        /// <summary>Bar cycles of the chart; a fixed-minute chart is its type 4 (minute bars).</summary>
        public enum CandleCycle { FIXEDTIME_1K = 4 }
    }
}
