using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using QuasaVan;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;

namespace OptionTrader
{
    /// <summary>
    /// The strategy legs' shared state: the panel on the page (self), its totals (sodata), the scenario picked
    /// (scenarioSelect), the analysis window, and the panel's quote connections with the symbols subscribed
    /// (quotes and greeks; the custom greeks' own list).
    /// </summary>
    public partial class StrategyOrder : UserControl
    {
        public static StrategyOrder self = null;
        public static SOData sodata = new SOData();
        public static string scenarioSelect = "";
        Window analysisWindow = null;
        TCQuoteAPIEx QuoteAPI = null;
        QuoteAdvAPI QuoteAdvAPI = null;
        List<string> list_sub_symbols = new List<string>();
        List<string> list_sub_symbols_custom_greeks = new List<string>();

        /// <summary>A subscribed symbol gives way to another (its quote and greeks; its custom greeks if it had them).</summary>
        void ChangeSubSymbol(string oldSymbol, string newSymbol)
        {
            try
            {
                if (!list_sub_symbols.Contains(oldSymbol))
                    return;
                list_sub_symbols.Remove(oldSymbol);
                Quote.UnSubSymbol(QuoteAPI, 1, oldSymbol);
                Quote.UnSubGreeks(QuoteAPI, oldSymbol);
                if (list_sub_symbols_custom_greeks.Contains(oldSymbol))
                {
                    UnSubCustomGreeks(oldSymbol);
                    SubCustomGreeks(newSymbol);
                }
                if (!list_sub_symbols.Contains(newSymbol))
                    list_sub_symbols.Add(newSymbol);
                Quote.SubSymbol(QuoteAPI, 1, newSymbol);
                Quote.SubGreeks(QuoteAPI, newSymbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
