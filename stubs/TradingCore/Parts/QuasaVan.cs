// Stand-in for the trading core's quote client library (COM namespace TCQuoteWrapperAPILib), not the library
// itself: what 009_QuasaVan needs beyond the shared part. When the core's data is reloaded, every connected
// quote client hears that classifications and instrument attributes changed.
using System;
using TradingCore;

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx
    {
        static TCQuoteAPIEx()
        {
            Core.Loaded += () =>
            {
                TCQuoteAPIEx[] targets;
                lock (all)
                    targets = all.ToArray();
                foreach (TCQuoteAPIEx api in targets)
                    Raise(() =>
                    {
                        if (api.OnSymbolClassificationsUpdate != null)
                            api.OnSymbolClassificationsUpdate();
                        if (api.OnInstrumentInfoUpdate != null)
                            api.OnInstrumentInfoUpdate();
                    });
            };
        }
    }
}
