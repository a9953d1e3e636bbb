/*
 * Nested helpers of OrderBox each hold an owner reference plus the data they act on, and one
 * method that updates that owner. One toggles price-adjustment panels for a symbol, one
 * unsubscribes a quote's symbol and Greeks feeds, and two fill owner.symbolList from lookup lines
 * and open the contract drop-down. Each method dereferences owner, so owner must be set before the
 * call.
 */
using System.Linq;

namespace NewOrderBox
{
	public partial class OrderBox : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		private sealed partial class PriceAdjustInfoShower
		{
			public OrderBox owner;

			public string symbol;

			internal void ShowPriceAdjustInfo()
			{
				// text_weight gets PointValue in both branches; only the two panels' visibility
				// depends on whether SetPRIADJ is non-empty.
				if (QuasaVan.Util.GetInstrumentInfo(symbol).SetPRIADJ != "")
				{
					owner.text_weight.Text = QuasaVan.Util.GetInstrumentInfo(symbol).PointValue;
					owner.grid_msg2.Visibility = System.Windows.Visibility.Visible;
					owner.stackPanel_msg3.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					owner.text_weight.Text = QuasaVan.Util.GetInstrumentInfo(symbol).PointValue;
					owner.grid_msg2.Visibility = System.Windows.Visibility.Collapsed;
					owner.stackPanel_msg3.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
		}

		private sealed class QuoteUnsubscriber
		{
			public TCQuoteWrapperAPILib.QuoteDataOption quote;

			public OrderBox owner;

			public QuoteUnsubscriber()
			{
			}

			internal void Unsubscribe()
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, owner, new System.String[]
				{
					"UnSubSymbol: " + quote.Symbol
				});
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, owner, new System.String[]
				{
					"UnSubGreeks: " + quote.Symbol
				});
				// Both log lines are written before either unsubscribe call, so they appear even
				// if an unsubscribe throws.
				QuasaVan.Quote.UnSubSymbol(owner.QuoteAPI, 1, quote.Symbol);
				QuasaVan.Quote.UnSubGreeks(owner.QuoteAPI, quote.Symbol, "");
			}
		}

		private sealed class SymbolLookupLoader
		{
			public System.Collections.Generic.List<string> strList;

			public OrderBox owner;

			public SymbolLookupLoader()
			{
			}

			internal void Load()
			{
				try
				{
					owner.symbolList.Clear();
					for (int i = 1; i < strList.Count; i++)
					{
						if (i > owner.listResultCount)
						{
							break;
						}
						System.String[] array = strList[i].Split(new char[]
						{
							','
						});
						// Lines without a comma are skipped; only the first two fields feed
						// SymbolLookupData and extra fields are ignored.
						if (array.Length > 1)
						{
							SymbolLookupData item = new SymbolLookupData(array[0], array[1]);
							owner.symbolList.Add(item);
						}
					}
				}
				catch (System.Exception ex)
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, owner, new System.String[]
					{
						ex.Message + System.Environment.NewLine + ex.StackTrace
					});
				}
				// This check sits outside the try, so the drop-down opens even when filling failed
				// and symbolList is empty or partial.
				if (!owner.textBox_contract.IsDropDownOpen)
				{
					owner.textBox_contract.IsDropDownOpen = true;
				}
			}
		}

		private sealed class SymbolLookupResultHandler
		{
			public System.Collections.Generic.List<string> strList;

			public OrderBox owner;

			public SymbolLookupResultHandler()
			{
			}

			internal void Apply()
			{
				// Null is tested first, so Count() and strList[0] are never reached on a null
				// list; a first line containing "(null)" in any letter case counts as no result.
				if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
				{
					owner.symbolList.Clear();
					owner.textBox_contract.IsDropDownOpen = false;
					return;
				}
				try
				{
					owner.symbolList.Clear();
					for (int i = 1; i < strList.Count; i++)
					{
						if (i > owner.listResultCount)
						{
							break;
						}
						System.String[] array = strList[i].Split(new char[]
						{
							','
						});
						if (array.Length > 1)
						{
							SymbolLookupData item = new SymbolLookupData(array[0], array[1]);
							owner.symbolList.Add(item);
						}
					}
					// This check sits inside the try, unlike in SymbolLookupLoader.Load, so an
					// exception while filling leaves the drop-down state unchanged.
					if (!owner.textBox_contract.IsDropDownOpen)
					{
						owner.textBox_contract.IsDropDownOpen = true;
					}
				}
				catch (System.Exception ex)
				{
					I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, owner, new System.String[]
					{
						ex.Message + System.Environment.NewLine + ex.StackTrace
					});
				}
			}
		}
	}
}
