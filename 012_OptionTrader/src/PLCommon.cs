namespace OptionTrader
{
    /// <summary>
    /// The P/L charts' model values: the cost-of-carry rate b of the pricing formulas, the underlying's
    /// historical volatilities over 26 and 52 weeks and their maximum (percent), and the volatility the
    /// charts price with (the target's volatility index).
    /// </summary>
    public static class PLCommon
    {
        public static double b = 0;
        public static double hv_w26 = 0;
        public static double hv_w52 = 0;
        public static double hv_max = 0;
        public static double m_sigma = 0;
    }
}
