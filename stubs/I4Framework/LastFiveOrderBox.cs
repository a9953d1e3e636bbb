// Stand-in for the host framework's shared definitions, the part 005_LastFiveOrderBox names, not the
// framework itself.
namespace I4Framework
{
    public static partial class Define
    {
        /// <summary>Kinds of order object NewOrder2 takes, numbered as its order sockets (8 NOPStock, 9 NOPFutOpt).</summary>
        public enum ProductKind { Stock = 8, Future_Options = 9 }

        /// <summary>Position effects of an order (as QuasaVan.PositionEffectDefineEX: A 4, O 0, C 1).</summary>
        public enum PositionEffect { Open = 0, Close = 1, Auto = 4 }
    }
}
