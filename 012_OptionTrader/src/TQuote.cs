/*
 * Nested helper of the TQuote control that holds a symbol list and an owner, and subscribes each
 * listed symbol.
 */
using I4Framework;
using Newtonsoft.Json;
using OptionTrader.Converter;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using TCQuoteWrapperAPILib;

namespace OptionTrader
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {
		private sealed class SymbolSubscriber
		{
			public List<string> list_symbol;
			public TQuote owner;
			/// <summary>
			/// list_symbol must be set first. Each symbol gets a SubSymbol call with argument 1, a
			/// log entry under owner, then SubGreeks, in list order and repeated for duplicates.
			/// </summary>
			internal void SubscribeAll()
			{
				foreach (string text in this.list_symbol)
				{
					QuasaVan.Quote.SubSymbol(QuoteAPI, 1, text);
					Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this.owner, "-------SubSymbol " + text);
					QuasaVan.Quote.SubGreeks(QuoteAPI, text, "");
				}
			}
		}
	}
}
