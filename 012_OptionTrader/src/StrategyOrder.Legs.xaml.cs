/*
 * Manages the legs of a strategy order inside the StrategyOrder control. It subscribes and
 * unsubscribes quote, greeks and custom-greeks feeds per symbol, adds option legs to the shared
 * Common.orderDatas list, and recomputes the summary figures held in sodata. AddOrder either
 * raises the quantity of a matching open leg or builds a new OrderData, applies trade preferences
 * and strategy pairing, and appends it under a lock. It then calls SubSymbol, which restarts the
 * feeds, refreshes point, margin and greek totals, and publishes a TRADE.USEDMARGIN topic request.
 * The two subscription lists record what is currently subscribed, and UnSubSymbol acts only while
 * m_registerMessage is set. The grid helpers mark price-row checkboxes from the legs and toggle
 * data grid columns.
 */
using FastOrderBox;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using QuasaVan;
using TCQuoteWrapperAPILib;

namespace OptionTrader
{
	/// <summary>
	/// Interaction logic for StrategyOrder.xaml
	/// </summary>
	public partial class StrategyOrder : UserControl
	{
		#region -- QuoteAPI --
		/// <summary>
		/// If the symbol is already tracked, it is first unsubscribed, which also removes it from
		/// list_sub_symbols_custom_greeks, and then subscribed again. A repeated call therefore
		/// restarts the feed instead of adding a second list entry.
		/// </summary>
		public void SubCustomGreeks(string symbol)
		{
			DataParameters data_parameters = new DataParameters();
			try
			{

				if (list_sub_symbols_custom_greeks.Contains(symbol))
				{
					UnSubCustomGreeks(symbol);
				}

				// This keeps the list free of duplicates even if the unsubscribe above failed and
				// left the symbol in place.
				if (!list_sub_symbols_custom_greeks.Contains(symbol))
				{
					list_sub_symbols_custom_greeks.Add(symbol);
				}

				// UnSubCustomGreeks builds the same parameters (OPTION security type and
				// Common.TCoreGreeksType), so the unsubscribe request matches this subscription.
				data_parameters.SecurityType = (int)QuasaVan.DataEnumDefineEX.SecurityTypeDefine.OPTION;
				data_parameters.Symbol = symbol;
				string greeks_type = Common.TCoreGreeksType;
				data_parameters.GreeksType = greeks_type;
				QuoteAPI.SubQuote((int)DataEnumDefineEX.EnumQuoteCmdType.CMD_QUOTE_GREEKS_REQUEST, data_parameters);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Sends an unsubscribe only for a tracked symbol, so an unknown or repeated symbol has no
		/// effect. The symbol is removed from the list before the request, so it is dropped from
		/// the list even if UnsubQuote throws.
		/// </summary>
		public void UnSubCustomGreeks(string symbol)
		{
			DataParameters data_parameters = new DataParameters();
			try
			{
				if (list_sub_symbols_custom_greeks.Contains(symbol))
				{
					list_sub_symbols_custom_greeks.Remove(symbol);
					data_parameters.SecurityType = (int)QuasaVan.DataEnumDefineEX.SecurityTypeDefine.OPTION;
					data_parameters.Symbol = symbol;
					string greeks_type = Common.TCoreGreeksType;
					data_parameters.GreeksType = greeks_type;
					QuoteAPI.UnsubQuote((int)DataEnumDefineEX.EnumQuoteCmdType.CMD_QUOTE_GREEKS_REQUEST, data_parameters);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, "TCoreAPI.Quote", ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		public void SubSymbol(OrderData od)
		{
			try
			{
				// A symbol that is already tracked has its quote and greeks feeds torn down before
				// they are requested again below, so a repeat add restarts them.
				if (list_sub_symbols.Contains(od.Symbol))
				{
					Quote.UnSubSymbol(QuoteAPI, 1, od.Symbol);
					Quote.UnSubGreeks(QuoteAPI, od.Symbol);
				}

				if (!list_sub_symbols.Contains(od.Symbol))
				{
					list_sub_symbols.Add(od.Symbol);
				}

				Quote.SubSymbol(QuoteAPI, 1, od.Symbol);
				Quote.SubGreeks(QuoteAPI, od.Symbol);

				Func.SystemLogger(Define.LogStatus.MSG, this, "SubSymbol = " + od.Symbol);

				// 訂閱保證金用
				od.Margin = "0";
				// The totals are recomputed immediately so that the summary includes the leg just
				// added.
				UpdatePointAndMargin();
				UpdateGreeksTotal();

				// The topic payload is symbol, "@", then broker, login and account joined by ":".
				// For example, symbol S with broker B, login L and account A gives "S@B:L:A".
				string param = od.Symbol + "@";
				// When "BrokerID-Account" of the trade account is a known group, one request is
				// published per group member found in accountMap. Otherwise a single request is
				// published for the trade account, or "S@EMPTY" when there is no trade account.
				if (Common.m_trade_account != null && AccountSelector.accountGroupMap.ContainsKey(string.Concat(Common.m_trade_account.BrokerID, "-", Common.m_trade_account.Account)))
				{
					bool bool_publish = false;
					foreach (string istr in AccountSelector.accountGroupDetail[string.Concat(Common.m_trade_account.BrokerID, "-", Common.m_trade_account.Account)])
					{
						if (AccountSelector.accountMap.ContainsKey(istr))
						{
							QuoteAPI.TopicPublish("TRADE.USEDMARGIN", 1, param + AccountSelector.accountMap[istr].BrokerID + ":" + AccountSelector.accountMap[istr].LoginID + ":" + AccountSelector.accountMap[istr].Account, null);
							bool_publish = true;
							Func.SystemLogger(Define.LogStatus.MSG, this, "TopicPublish TRADE.USEDMARGIN " + param + AccountSelector.accountMap[istr].BrokerID + ":" + AccountSelector.accountMap[istr].LoginID + ":" + AccountSelector.accountMap[istr].Account);
						}
					}
					// Reached when no group member resolved in accountMap; in that case nothing
					// was published and only a log line records it.
					if (!bool_publish)
					{
						Func.SystemLogger(Define.LogStatus.MSG, this, "TopicPublish TRADE.USEDMARGIN " + Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account + "EMPTY");
					}
				}
				else
				{
					if (Common.m_trade_account != null)
						param = param + Common.m_trade_account.BrokerID + ":" + Common.m_trade_account.LoginID + ":" + Common.m_trade_account.Account;
					else
						param = param + "EMPTY";
					QuoteAPI.TopicPublish("TRADE.USEDMARGIN", 1, param, null);
					Func.SystemLogger(Define.LogStatus.MSG, this, "TopicPublish TRADE.USEDMARGIN " + param);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
			}
		}

		/// <summary>
		/// Does nothing unless m_registerMessage is set. A null od means every tracked symbol is
		/// unsubscribed. The work runs on a new thread, so the caller returns before the requests
		/// are sent.
		/// </summary>
		public void UnSubSymbol(OrderData od)
		{
			try
			{
				if (m_registerMessage)
				{
					if (od == null)
					{
						Thread thread_run = new Thread(() =>
						{
							try
							{
								foreach (string symbol in list_sub_symbols)
								{

									Quote.UnSubSymbol(QuoteAPI, 1, symbol);
									Quote.UnSubGreeks(QuoteAPI, symbol);
									// In the unsubscribe-all path, custom greeks are dropped per
									// symbol as well; UnSubCustomGreeks ignores symbols that are
									// not in its own list.
									UnSubCustomGreeks(symbol);
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
							// This sits outside the try, so the list is cleared even when the loop
							// stops on an exception.
							list_sub_symbols.Clear();
						});
						thread_run.Start();
					}
					else
					{
						Thread thread_run = new Thread(() =>
						{
							try
							{
								// The single-leg path only touches quote and greeks feeds; any
								// custom-greeks subscription for the symbol stays in place.
								if (list_sub_symbols.Contains(od.Symbol))
								{
									list_sub_symbols.Remove(od.Symbol);
									Quote.UnSubSymbol(QuoteAPI, 1, od.Symbol);
									Quote.UnSubGreeks(QuoteAPI, od.Symbol);
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						});
						thread_run.Start();
					}
				}

			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
			}
		}
		#endregion





		#region -- Private Methods --
		/// <summary>
		/// Point is shown as an absolute value, and its sign selects the title. For example, a cost
		/// of -1500 displays as "1,500.00" under the k18021 title, using the current culture's "N"
		/// format.
		/// </summary>
		private void UpdatePointAndMargin()
		{
			try
			{
				#region -- 權利金(Point) --
				decimal point = Common.CalcCost(Common.orderDatas);
				sodata.Point = Math.Abs(point).ToString("N");
				if (point >= 0)
				{
					sodata.PointTitle = Func.GetResource("OptionTrader.k1802") as string;
				}
				else
				{
					sodata.PointTitle = Func.GetResource("OptionTrader.k18021") as string;
				}
				#endregion

				#region -- 保證金(Used Deposit) --
				decimal margin = Common.CalcUsedMargin(Common.orderDatas);
				sodata.Equity = margin.ToString("N");

				//有買賣股票的單才顯示市值
				bool is_stock = false;
				foreach (OrderData order_data in Common.orderDatas)
				{
					// Symbols starting with "TC.S." mark stock legs; one such leg is enough to
					// show the market value row.
					if (order_data.Symbol.StartsWith("TC.S."))
					{
						is_stock = true;
						break;
					}
				}
				if (is_stock)
				{
					sodata.MarketValueVisibility = Visibility.Visible;
					decimal actual_value = Common.CalcMarketValue(Common.orderDatas.ToList());
					if (actual_value >= 0)
					{
						sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1036") as string;
					}
					else
					{
						sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1037") as string;
					}
					sodata.MarketValue = Math.Abs(actual_value).ToString("N");
				}
				else
				{
					sodata.MarketValueVisibility = Visibility.Collapsed;
				}
				#endregion
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Each leg is matched to a price row by the text after the last dot of its symbol; for
		/// example, "A.B.C.100" matches PriceString "100". Symbols containing ".C." set the call
		/// flags and all others set the put flags. Flags are only set to true here, never cleared,
		/// and legs without a matching row are skipped.
		/// </summary>
		private void GetGridCheckbox()
		{
            try
            {
				foreach (var order_data in Common.orderDatas)
				{
					PriceData price_data = Common.priceDatas.FirstOrDefault(x => x.PriceString == order_data.Symbol.Substring(order_data.Symbol.LastIndexOf(".") + 1));
					if (price_data != null)
					{
						if (order_data.Symbol.Contains(".C."))
						{
							if (order_data.Side == (int)SideDefineEX.BUY)
								price_data.CheckBuyCall = true;
							else
								price_data.CheckSellCall = true;
						}
						else
						{
							if (order_data.Side == (int)SideDefineEX.BUY)
								price_data.CheckBuyPut = true;
							else
								price_data.CheckSellPut = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}

		}

		/// <summary>
		/// Expects list_obj[0] to be an OptionData and list_obj[1] to be a side that parses as an
		/// int. A bad side throws inside the try, is logged, and no leg is added.
		/// </summary>
		private void AddOrder(List<object> list_obj)
		{
			try
			{
				OptionData option_data = list_obj[0] as OptionData;
				int side = int.Parse(list_obj[1].ToString());
                if (option_data != null)
				{
					int index_order = -1;
					// An existing open-position leg with the same symbol and side gets Qty + 1
					// instead of a new leg, and no resubscription happens in that case.
					OrderData order_data_exist = Common.orderDatas.FirstOrDefault(
						x => x.Symbol == option_data.Symbol &&
						x.Side == side &&
						x.Position == (int)PositionEffectDefineEX.O);
					if (order_data_exist != null)
					{
						index_order = Common.orderDatas.IndexOf(order_data_exist);
						Common.orderDatas[index_order].Qty += 1;
					}
					else
					{
						#region -- 新增 --
						string show_delta = "";
						string show_gamma = "";
						// On GALAXY the greeks are used as given. Otherwise they are divided by
						// target_point_value / point_value; for example, 50 / 10 turns a delta of
						// 0.5 into 0.1. If either point value is zero, both greeks stay at 0.
						if (Common.TCSystemName == "GALAXY")
						{
							show_delta = option_data.Delta;
							show_gamma = option_data.Gamma;
						}
						else
						{
							double dDelta = 0, dGamma = 0;
							if (Common.target_point_value != 0 && Common.point_value != 0)
							{
								double.TryParse(option_data.Delta, out dDelta);
								double.TryParse(option_data.Gamma, out dGamma);
								dDelta = dDelta / (double)(Common.target_point_value / Common.point_value);
								dGamma = dGamma / (double)(Common.target_point_value / Common.point_value);
							}
							show_delta = dDelta.ToString();
							show_gamma = dGamma.ToString();
						}

						string strike_price_display = "";
						// On a miss, TryGetValue sets the out value to null, not to the empty
						// string assigned above.
						Common.strike_strikePrice_map.TryGetValue(option_data.StrikePrice, out strike_price_display);

						#region PRIADJ
						string PRIADJ_string = "";
						// Reads the fourth dot-separated part of the symbol, so a symbol with
						// fewer parts throws, is logged, and no leg is added. The first SetPRIADJ
						// suffix that ends that part wins.
						string[] symbol_parts_ = option_data.Symbol.Split('.');
						foreach (var istr in Common.SetPRIADJ)
						{
							if (symbol_parts_[3].EndsWith(istr))
							{
								PRIADJ_string = istr;
								break;
							}
						}
                        #endregion

                        OrderData order_data = new OrderData(
							option_data.Symbol,
							QuasaVan.Util.GetProductShowNameWithSetPRIADJ(option_data.Symbol, PRIADJ_string), // 1.07沒有拆，顯示要用SP
							option_data.SecurityName,
							side,
							option_data.TradingPrice,
							"",
							option_data.StrikePrice,
							strike_price_display,
							option_data.CallPut,
							option_data.EndDate,
							option_data.IV,
							option_data.BIV,
							option_data.SIV,
							show_delta,
							show_gamma,
							option_data.Theta,
							option_data.Vega,
							option_data.Bid,
							option_data.Ask,
							option_data.TradingPrice,
							option_data.BidVolume,
							option_data.AskVolume,
							0,
							option_data.ReferencePrice,
							true,
							"",
							option_data.HV20,
							option_data.PreIV
						);
						order_data.dataobj = order_data; //用來抓取期貨的部位

						#region -- 群組預設委託參數 --
						string price_setting = Util.GetTradePreferenceSetting(option_data.Symbol).PRICE;
						// Maps the preference code to the front-end price type (the order ticket's
						// list: 0 limit, 1 hit, 2 join, 3 mid, 4 market); any other code keeps the
						// type set in the constructor.
						switch (price_setting)
						{
							case "1":
								order_data.OrderType2 = 2;
								break;
							case "2":
								order_data.OrderType2 = 1;
								break;
							case "3":
								order_data.OrderType2 = 3;
								break;
							case "0":
								order_data.OrderType2 = 4;
								break;
							default:
								break;
						}
						// Preference quantity and increment replace whatever the constructor set;
						// the settings are looked up again for each field.
						order_data.Qty = Util.GetTradePreferenceSetting(option_data.Symbol).ORDER_QTY;
						order_data.QtyIncrement = Util.GetTradePreferenceSetting(option_data.Symbol).CHANGE_QTY;
						order_data.ChangeOrderTypeByOrderType2();     //必須要用前端的2才會翻譯原始委託類型
						// Time in force is always set to ROD here, whatever the preferences say.
						order_data.TimeInForce = (int)TimeInForceDefineEX.ROD;
						#endregion

						#region -- 策略委託參數 --
						// In scenario type 1, the new leg takes the selected strategy number and
						// is then paired with the existing detail legs below.
						if (Common.scenarioType == 1)
						{
							order_data.StrategyNo = Common.scenarioSelect;

							//修改預設為倉位代碼使用：留倉
							//因為倉位代碼3的關係實際上只有大陸期貨市場才有，為了避免其他市場也
							//觸發倉位3，所以這邊用到委託明細的特別優化
							if (order_data.StrategyNo == "205")
							{
								if (order_data.Symbol.StartsWith("TC.O.SSE.") || order_data.Symbol.StartsWith("TC.O.SZSE."))
								{
									order_data.PositionIndex = 3;
								}
							}

							// Each detail option leg pairs with the new leg by sharing quantity,
							// group and strategy number, with each leg linked to the other through
							// a one-element dataobj2 list. With several detail option legs, the
							// last one processed decides these values.
							foreach (OrderData od in Common.orderDatas)
							{
								if (od.IsDetail && od.Symbol.Contains("TC.O."))
								{
									order_data.Qty = od.Qty;
									List<OrderData> dataobj = new List<OrderData>();
									List<OrderData> dataobj_ = new List<OrderData>();
									dataobj.Add(od);
									dataobj_.Add(order_data);
									order_data.dataobj2 = dataobj;
									order_data.Group = od.Group;
									order_data.StrategyNo = od.StrategyNo;
									od.dataobj2 = dataobj_;

									int FO = Common.list_price.IndexOf(Common.price_L);
									int FC = Common.list_price.IndexOf(Common.price_H);
									int ATM = Common.list_price.IndexOf(order_data.GetStrikePrice());
									// For strategies 5 and 12, the paired leg's
									// StrikePrice_SetPRIADJ is overwritten with the new leg's
									// value.
									switch (od.StrategyNo)
									{
										case "5":
										case "12":
											((List<OrderData>)order_data.dataobj2)[0].StrikePrice_SetPRIADJ = order_data.StrikePrice_SetPRIADJ;
											break;
									}
								}
								else
								{
									// A detail stock leg gets its quantity and increment set to
									// the new symbol's point value, rounded up to a multiple of
									// 100. For example, 150 becomes 200 and 1000 stays 1000. An
									// unparsable point value gives 0.
									if (od.IsDetail && od.Symbol.Contains("TC.S."))
									{
										//依同幣別種類的點值改變數量(暫只做股票類，期貨類無法做到依幣別分類)
										string point_text = Util.GetInstrumentInfo(order_data.Symbol).PointValue;
										Func.SystemLogger(Define.LogStatus.MSG, null, " Symbol=" + order_data.Symbol + " PointValue=" + point_text);
										decimal result_decimal;
										decimal.TryParse(point_text, out result_decimal);
										if (result_decimal % 100 != 0)
										{
											result_decimal = ((((long)result_decimal / 100) + 1) * 100);
										}
										int addqty = (int)result_decimal;
										od.QtyIncrement = addqty;
										od.Qty = addqty;
									}
								}
							}
						}
						#endregion
						// The leg is added under the list lock before SubSymbol runs, so the
						// totals computed there include it.
						lock (Common.orderDatas)
						{
							Common.orderDatas.Add(order_data);
						}
						SubSymbol(order_data);
						PricePLList.oldparam = string.Empty;

						// The group's summary row (the leg with IsDetail false) is told to refresh
						// StrikePriceString after the new leg joins the group.
						var add_one_order = Common.orderDatas.FirstOrDefault(x => x.Group == order_data.Group && x.IsDetail == false);
						if (add_one_order != null)
						{
							add_one_order.Notify("StrikePriceString");
						}

						#endregion
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}


		}


		/// <summary>
		/// Column 11 is shown only when at least one leg has a STOP, STOP_LIMIT, OCO or OCO_LIMIT
		/// order type.
		/// </summary>
		private void ShowHidePriceColumn()
		{
			try
			{
				bool the_order_from_strategy = false;
				foreach (OrderData order_data in Common.orderDatas)
				{
					if (order_data.OrderType == (int)OrderTypeDefineEX.STOP ||
						order_data.OrderType == (int)OrderTypeDefineEX.STOP_LIMIT ||
						order_data.OrderType == (int)OrderTypeDefineEX.OCO ||
						order_data.OrderType == (int)OrderTypeDefineEX.OCO_LIMIT)
					{
						the_order_from_strategy = true;
					}
				}


				if (the_order_from_strategy)
				{
					myDataGrid.Columns[11].Visibility = Visibility.Visible;
				}
				else
				{
					myDataGrid.Columns[11].Visibility = Visibility.Collapsed;
				}

				// Collapsing column 9 to zero width and running a layout pass before setting Auto
				// makes the column re-measure. An Auto column that grew earlier can then shrink to
				// its current content.
				myDataGrid.Columns[9].Width = 0;
				myDataGrid.UpdateLayout();
				myDataGrid.Columns[9].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Only legs with IsAnalysis set are summed, and a value that does not parse adds 0. Each
		/// total is rounded away from zero to its Common.frac_* digit count; for example, with 2
		/// digits, 0.125 displays as "0.13".
		/// </summary>
		private void UpdateGreeksTotal()
		{
			try
			{
				double delta_total = 0, gamma_total = 0, theta_total = 0, vega_total = 0;

				foreach (OrderData order_data in Common.orderDatas)
				{
					if (order_data.IsAnalysis == false)
					{
						continue;
					}

					double delta = 0, gamma = 0, theta = 0, vega = 0;
					double.TryParse(order_data.ShowDelta, out delta);
					double.TryParse(order_data.ShowGamma, out gamma);
					double.TryParse(order_data.ShowTheta, out theta);
					double.TryParse(order_data.ShowVega, out vega);

					delta_total = delta_total + delta;
					gamma_total = gamma_total + gamma;
					theta_total = theta_total + theta;
					vega_total = vega_total + vega;
				}

				sodata.Delta = string.Format("{0:F" + Common.frac_Delta + "}", Math.Round(delta_total, Common.frac_Delta, MidpointRounding.AwayFromZero));
				sodata.Gamma = string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round(gamma_total, Common.frac_Gamma, MidpointRounding.AwayFromZero));
				sodata.Theta = string.Format("{0:F" + Common.frac_Theta + "}", Math.Round(theta_total, Common.frac_Theta, MidpointRounding.AwayFromZero));
				sodata.Vega = string.Format("{0:F" + Common.frac_Vega + "}", Math.Round(vega_total, Common.frac_Vega, MidpointRounding.AwayFromZero));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		#endregion
	}
}
