using System.Collections.Generic;
using QuasaVan;

namespace Q7_Trade
{
    /// <summary>
    /// Symbol lookup over the part's quote connection.
    /// </summary>
    public static class SymbolManager
    {
        /// <summary>
        /// The instruments matching the text, as "id,name" rows; none while the quote API is not
        /// created yet.
        /// </summary>
        public static List<string> getLookUp(string contract)
        {
            return Quote.SymbolLookup(AccountManager.QuoteAPI, 0, contract);
        }
    }
}
