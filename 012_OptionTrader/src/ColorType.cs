namespace OptionTrader
{
    /// <summary>How a value moved against its previous one, as the colour codes give it (0 par, 1 up, 2 down).</summary>
    public enum ColorType { Keep = 0, Rise = 1, Fall = 2 }
}
