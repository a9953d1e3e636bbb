// Colour codes of the ladder rows (QuoteData.Color_*), the part's own definitions.
// DGFQuoteDataColorType and QuoteColor are the core definitions FOrderBox.Book imports as TCoreAPI.Define
// (QuasaVan.Define) and FOrderBox.Scrolling names as Define.QuoteColor; only this part uses them: 1/3 plain ask/bid,
// 11/12 best ask/bid, 42/43 order background away from / at the last trade.
namespace QuasaVan.Define
{
    public enum DGFQuoteDataColorType
    {
        NONE = 0,
        NONE_BUTTON = 1,
        NONE_BUTTON2 = 3,
        GREEN_BUTTON = 11,
        RED_BUTTON = 12,
        BACKGRUOND = 42,
        BACKGRUOND_Actual = 43,
        BACKGRUOND_BLANK_GREEN = 44,
        BACKGRUOND_BLANK_GREEN2 = 45,
        BACKGRUOND_BLANK_RED = 46,
        BACKGRUOND_BLANK_RED2 = 47
    }

    /// <summary>Marks of the price column: the centre line and the stop rows pinned at the edges.</summary>
    public enum QuoteColor { None = 0, CenterLineCurrentPrice = 1, StopPrice = 2 }
}

namespace FastOrderBox
{
    /// <summary>Reset values of the row colours: no centre line / OCO mark, no order background.</summary>
    public enum CLR { Default = 0 }
    public enum ClrN { NA = -1 }
}
