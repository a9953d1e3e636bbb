/*
 * Turns raw quote-service bar records into the chart's price/volume lists, both for intraday
 * minute bars and for daily bars. The two loaders, setMKData and setDKData, fill oriList with the
 * raw bars and then let setMinsData or setDaysData build the display list xList. They also reset
 * the shared TC_PriceMax_All/Min and TC_VolumeMax_All/Min extremes. The two *Extend methods fetch
 * additional bars and splice them into the existing oriList and xList, either in front or at the
 * end. The Extend methods set IsExtendDataRecovering to false, and set IsRecoverNoData when
 * nothing can be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;

using static I4Framework.Define;

using QuasaVan;
using TCQuoteWrapperAPILib;
using TechLine;

namespace TechLine.Controller
{
	public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
	{
		#region Override
		/// <summary>
		/// Appends parsed bars to oriList rather than clearing it, so a second call extends the
		/// current data. Only bars that fall inside a trading window are kept.
		/// </summary>
		private void setMKData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList, int nTodayType)
		{
			SystemLogger(LogStatus.Info, this, "setMKData DATA_TYPE_1MK-count:" + Techanical.ItemCount);
			m_stopQuoteData.Stop();	
			int nLength = oriList.Count;

			if (Techanical.ItemCount == 0 && nLength == 0)
				return;

			if(Techanical.ItemCount>0)
			{ 	
				DateTime tnow = DateTime.UtcNow;
				// Today's UTC date as yyyymmdd, used later only by the volume-chart trimming step.
				int utcDateTime = tnow.Year * 10000 + tnow.Month * 100 + tnow.Day;

				//20180625 for add m_minute interval
				m_minute = 0;
				if (nLength > 0)
				{
					// Minutes since midnight of the last loaded bar, taken from its "HH:MM" Time;
					// "09:45" gives 9*60+45 = 585.
					m_minute = int.Parse(oriList.Last().Time.Substring(0, 2)) * 60 + int.Parse(oriList.Last().Time.Substring(3));
				}
				// Items are read in chunks of mulLimit through GetItemData(ndx, nex), an inclusive
				// range; with 2500 items that gives 0-999, 1000-1999 and 2000-2499.
				int ndx = 0;
				int nex = 0;
				int mulLimit = 1000;
				string[] sep = {"\r\n"};
					
				try
				{
					string ssDate = "";
					List<int> listStart = new List<int>();
					List<int> listEnd = new List<int>();

					// Upper bound on oriList size; it is checked before each chunk and before each
					// line, so loading stops once the list grows past it.
					long dynamicPage = 86400L;
					//20180118 for check May data lose bug
					long todayVolume = nLength > 0 ? oriList.Last().todayVolume : 0;
					while (ndx < Techanical.ItemCount)
					{
						if (oriList.Count > dynamicPage)
							break;

						nex = ndx + (mulLimit - 1);
						if (nex >= Techanical.ItemCount)
						{
							nex = Techanical.ItemCount - 1;
						}

						string tmpStr = Techanical.GetItemData(ndx, nex);

						if (!string.IsNullOrEmpty(tmpStr))
						{
							string[] arrayString = tmpStr.Split(sep, System.StringSplitOptions.None);
							DateTime sysDate = DateTime.UtcNow;
							for (int arrayIdx = 0; arrayIdx < arrayString.Length; arrayIdx++)
							{
								if (oriList.Count > dynamicPage)
									break;

								// Only lines with a '|' after the first character are parsed;
								// empty pieces left by the split are skipped.
								if (arrayString[arrayIdx].IndexOf("|") > 0)
								{
									string[] lineString = arrayString[arrayIdx].Split('|');
									KData mins;
									mins = new KData();
									
									string utcDay = lineString[0];
									// A bad date leaves utcDate at 0, but a bad time or price
									// throws. The catch then ends the whole read, and bars already
									// added stay in oriList.
									int.TryParse(utcDay, out mins.utcDate);
									mins.utcTime = int.Parse(lineString[1]);
									int intOpen = 0;

									//20180109 extra opentime_new & closetime_new
									int intClose = 240000;
									bool bFindOCT = false;

									//20180208 debug for OCT
									if (utcDay != ssDate)
									{
										// The day's windows are rebuilt only when the date
										// changes, so consecutive bars of one day reuse them. A
										// day missing from mapSpecificOCT leaves the lists empty,
										// and the weekday-based tables below are used instead.
										listStart.Clear();
										listEnd.Clear();
										ssDate = utcDay;

										if (mapSpecificOCT.ContainsKey(utcDay))
										{
											string[] tempOCT = mapSpecificOCT[utcDay];
											if (tempOCT != null && tempOCT.Length > 1)
											{
												for (int q = 0; q < tempOCT.Length; q += 2)
												{
													// Entries come in open/close pairs of "HHMM"
													// strings, turned into HHMMSS integers; "0845"
													// becomes 8*10000 + 45*100 = 84500.
													intOpen = int.Parse(tempOCT[q].Substring(0, 2)) * 10000 + int.Parse(tempOCT[q].Substring(2)) * 100;
													listStart.Add(intOpen);
													intClose = int.Parse(tempOCT[q + 1].Substring(0, 2)) * 10000 + int.Parse(tempOCT[q + 1].Substring(2)) * 100;
													listEnd.Add (intClose);
												}
											}
										}
									}

									if (listStart.Count > 0 && listEnd.Count > 0)
									{
										for (int pp = 0; pp < listStart.Count && pp < listEnd.Count; pp++)
										{
											intOpen = listStart[pp];
											intClose = listEnd[pp];

											// Equal open and close accept any time. An ordinary
											// window is inclusive at both ends. A window with open
											// > close wraps past midnight: with 150000/050000,
											// both 230000 and 030000 match. On a match, intOpen
											// and intClose keep that pair for the bar.
											if (intOpen == intClose
												|| (
													(intOpen < intClose && mins.utcTime >= intOpen && mins.utcTime <= intClose)
												|| (intOpen > intClose && mins.utcTime >= intOpen && mins.utcTime < 240000)
												|| (intOpen > intClose && mins.utcTime >= 0 && mins.utcTime <= intClose)))
											{
												bFindOCT = true;
												break;
											}
										}
									}
									/////////////////////////////////////////////////////////
									//29180208 setting OCT at the same old manner
									//20180125 bugfix for when bug happen
									else
									{
										// The choice between the two default tables depends on the
										// bar's local weekday; only the day numbered
										// m_iNewFormatOCT uses the *Spe lists, and only when
										// m_bNewFormatOCT is set.
										DateTime localDateTime = UtcToLocal(mins.utcDate, mins.utcTime);
										int fDayOfWeek = (int)localDateTime.DayOfWeek;
										bool isNewFormatOCT = m_bNewFormatOCT && fDayOfWeek == m_iNewFormatOCT;
										if (isNewFormatOCT)
										{
											for (int k = 0; k < m_iOpenTimeSpe.Count && k < m_iCloseTimeSpe.Count; k++)
											{
												intOpen = m_iOpenTimeSpe[k];
												intClose = m_iCloseTimeSpe[k];
												if (intOpen == intClose
													|| (
														(intOpen < intClose && mins.utcTime >= intOpen && mins.utcTime <= intClose)
													|| (intOpen > intClose && mins.utcTime >= intOpen && mins.utcTime < 240000)
													|| (intOpen > intClose && mins.utcTime >= 0 && mins.utcTime <= intClose)))
												{
													bFindOCT = true;
													break;
												}
											}
										}
										else
										{
											for (int k = 0; k < m_iOpenTime.Count && k < m_iCloseTime.Count; k++)
											{
												intOpen = m_iOpenTime[k];
												intClose = m_iCloseTime[k];
												if (intOpen == intClose
													|| (
														(intOpen < intClose && mins.utcTime >= intOpen && mins.utcTime <= intClose)
													|| (intOpen > intClose && mins.utcTime >= intOpen && mins.utcTime < 240000)
													|| (intOpen > intClose && mins.utcTime >= 0 && mins.utcTime <= intClose)))
												{
													bFindOCT = true;
													break;
												}
											}
										}
									}

									// Bars outside every window are dropped, so out-of-session
									// records never reach oriList.
									if (bFindOCT)
									{
										//20180124.16:30
										mins.iOpenTime = intOpen;
										mins.iCloseTime = intClose;

										// Date and Time hold local time (yyyymmdd and "HH:MM"),
										// while utcDate and utcTime keep the raw UTC values from
										// the record.
										sysDate = UtcToLocal(mins.utcDate, mins.utcTime);

										mins.Date = sysDate.Year * 10000 + sysDate.Month * 100 + sysDate.Day;
										mins.Time = string.Format("{0:00}:{1:00}", sysDate.Hour, sysDate.Minute);

										// Fields are read by fixed position. A line with fewer
										// fields throws, and the catch then ends the read.
										mins.Open = long.Parse(lineString[3]);
										mins.High = long.Parse(lineString[4]);
										mins.Low = long.Parse(lineString[5]);
										mins.Close = long.Parse(lineString[6]);
										mins.Volume = long.Parse(lineString[2]);

										//20180110 for judge when new day to count todayVolume
										if (oriList.Count > 0 && mins.utcDate == oriList.Last().utcDate)
										{
											todayVolume += mins.Volume;
										}
										else
										{
											todayVolume = mins.Volume;
										}

										mins.todayVolume = todayVolume;

										mins.UnchVolume = int.Parse(lineString[7]);   //委賣 hmm old means UTV
										mins.ImpVol = long.Parse(lineString[8]);

										mins.VIX = long.Parse(lineString[17]);  //Arithmetic OVX
										mins.BIV = long.Parse(lineString[9]);     //ATM-C
										mins.SIV = long.Parse(lineString[10]);    //ATM-P
										mins.Delta = long.Parse(lineString[11]);
										mins.Gamma = long.Parse(lineString[12]);
										mins.Vega = long.Parse(lineString[13]);
										mins.Theta = long.Parse(lineString[14]);
										mins.Rho = long.Parse(lineString[15]);

										mins.CallOI = long.Parse(lineString[18]);
										mins.CallVol = long.Parse(lineString[19]);
										mins.PutOI = long.Parse(lineString[20]);
										mins.PutVol = long.Parse(lineString[21]);
										mins.VIX1 = long.Parse(lineString[27]);  // ATM-Forward
										mins.VIX2 = long.Parse(lineString[28]); //Delivery Forward

										oriList.Add(mins);
									}
								}
							}//for (int arrayIdx = 0;

							//20180118 for check May data lose bug
							if (todayVolume > 0 && oriList.Count > 0 && oriList.Last().Volume < 1)
							{
								oriList.RemoveAt(oriList.Count - 1);
							}

						}//if (!string.IsNullOrEmpty(tmpStr))
						

						// The next chunk starts right after the last index read, so no item is
						// parsed twice.
						ndx = nex + 1; // bugfix for eqaul double process
					} //while (ndx < Techanical.ItemCount)
				}
				catch (Exception ex)
				{
					SystemLogger(LogStatus.Info, this, ex.StackTrace);
				}
				SystemLogger(LogStatus.Info, this, "setMKdata: GetData Finish");
				// Volume charts that are not of the normal type keep only today and the most
				// recent earlier day. Scanning backwards, lvalue becomes the first date before
				// today, and closeOne becomes the newest bar from a still earlier date. Everything
				// up to and including that bar is removed.
				if (TC_ContainerType == (int)KindInfoType.VolumeChart && !TC_isNormalType)
				{
					int lvalue = 0;
					int closeOne = 0;
					for (int i = oriList.Count - 1; i >= 0; i--)
					{
						if (oriList[i].utcDate < utcDateTime && lvalue == 0)
						{
							lvalue = oriList[i].utcDate;
						}
						else if (lvalue > 0 && oriList[i].utcDate < lvalue)
						{
							closeOne = i;
							break;
						}
					}

					if (closeOne > 0)
					{
						//mkdata only home keep 
						oriList.RemoveRange(0, closeOne + 1);
					}
				}

			} //if(Techanical.ItemCount>0)

			// The extremes below come from xList after setMinsData, so they describe the displayed
			// bars, not the raw ones.
			setMinsData(oriList, xList, nTodayType);

			if (xList.Count > 0)
			{
				// When xList is empty, the previous extremes are left as they were.
				TC_PriceMax_All = xList.First().High;
				TC_PriceMin_All = xList.First().Low;
				TC_VolumeMax_All = xList.First().Volume;
				TC_VolumeMin_All = xList.First().Volume;
			}

			for (int i = 1; i < xList.Count; i++)
			{
				if (xList[i].High > TC_PriceMax_All) TC_PriceMax_All = xList[i].High;
				if (xList[i].Low < TC_PriceMin_All) TC_PriceMin_All = (xList[i].Low);

				if (xList[i].Volume > TC_VolumeMax_All) TC_VolumeMax_All = xList[i].Volume;
				if (xList[i].Volume < TC_VolumeMin_All) TC_VolumeMin_All = (xList[i].Volume);
			}

			SystemLogger(LogStatus.Info, this, "setMKdata " + Techanical.Symbol + " DATA_TYPE_1MK-End");
		}

		/// <summary>
		/// Fetches another batch of minute bars. The raw bars go into oriList, and copies snapped
		/// to m_minute_interval boundaries go into xList. Bars that fall in the same interval are
		/// merged into one.
		/// </summary>
		private void setMKDataExtend(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
		{
			IsExtendDataRecovering = false;
			SystemLogger(LogStatus.Info, this, "setMKDataExtend DATA_TYPE_1MK-count:" + Techanical.ItemCount);
			if (m_minute_interval < 1)
			{
				IsRecoverNoData = true;
				SystemLogger(LogStatus.Info, this, "setMKDataExtend Error minute_interval:" + m_minute_interval + " " + Techanical.Symbol);
				return;
			}
			if (Techanical.ItemCount == 0)
			{
				SystemLogger(LogStatus.Info, this, "setMKDataExtend RecoverNoData " + Techanical.Symbol);
				IsRecoverNoData = true;
				return;
			}
			List<KData> retlist = new List<KData>();
			List<KData> itemMKDatas;
			// The TechanicalAnalysis object is locked while its items are copied out.
			lock (Techanical)
			{
				getItemData(Techanical, retlist);
			}
			itemMKDatas = new List<KData>();

			if (retlist.Count > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
			{
				int m = m_minute_interval;
				if (m < 1)
					return;

				KData dataItem = retlist.First();
				KData mins = dataItem.Clone();

				DateTime utc = UtcToLocal(mins.utcDate, mins.utcTime);

				// Converts HHMMSS to minutes since midnight: 84500 gives 8*60 + 45 = 525.
				int openTime = mins.iOpenTime / 10000 * 60 + mins.iOpenTime / 100 % 100;
				int diffTime = mins.utcTime / 10000 * 60 + mins.utcTime / 100 % 100 - openTime;
				// A time before the open wraps around midnight by adding 1440 minutes.
				if (diffTime < 0) diffTime = 1440 + diffTime;

				// Rounds up to the next interval boundary counted from the open. With m = 5 and
				// diffTime = 13, nm = 3, so 2 minutes are added; a bar already on a boundary is
				// unchanged.
				int nm = diffTime % m;
				if (nm != 0)
				{
					utc = utc.AddMinutes(m - nm);
				}

				// The snapped local time is converted back to UTC so utcDate and utcTime match the
				// shifted Date and Time.
				DateTime updateTime = utc.ToUniversalTime();
				mins.utcDate = updateTime.Year * 10000 + updateTime.Month * 100 + updateTime.Day;
				mins.utcTime = updateTime.Hour * 10000 + updateTime.Minute * 100 + updateTime.Second;

				mins.Date = utc.Year * 10000 + utc.Month * 100 + utc.Day;
				mins.Time = string.Format("{0:00}:{1:00}", utc.Hour, utc.Minute);

				itemMKDatas.Add(mins);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend FirstDate:" + mins.Date);
				lock (itemMKDatas)
				{
					DateTime todayDateTime;


					for (int i = 1; i < retlist.Count; i++)
					{
						dataItem = retlist[i];
						mins = dataItem.Clone();
						utc = UtcToLocal(mins.utcDate, mins.utcTime);

						openTime = mins.iOpenTime / 10000 * 60 + mins.iOpenTime / 100 % 100;
						diffTime = mins.utcTime / 10000 * 60 + mins.utcTime / 100 % 100 - openTime;
						if (diffTime < 0) diffTime = 1440 + diffTime;
						nm = diffTime % m;
						if (nm != 0)
						{
							utc = utc.AddMinutes(m - nm);
						}

						updateTime = utc.ToUniversalTime();

						mins.utcDate = updateTime.Year * 10000 + updateTime.Month * 100 + updateTime.Day;
						mins.utcTime = updateTime.Hour * 10000 + updateTime.Minute * 100 + updateTime.Second;

						//20180117/20180124.9:40
						todayDateTime = UtcToLocal(mins.utcDate, mins.iOpenTime);
						// A close time of 240000 or more is reduced by 240000 before conversion.
						// If the computed close is not later than the open, it is moved to the
						// next day, which handles sessions that end after midnight.
						int value = mins.iCloseTime;
						if (value >= 240000)
						{
							value = value - 240000;
						}
						DateTime todayCloseTime = UtcToLocal(mins.utcDate, value);
						//20180201
						if(todayDateTime>=todayCloseTime)
						{
							todayCloseTime = todayCloseTime.AddDays(1);
														
						}
						
						// For a same-day session, a bar rounded past the close is pulled back to
						// the close time, so the last interval does not spill outside the session.
						if (mins.iOpenTime < mins.iCloseTime)
						{
							if (utc > todayCloseTime)
							{
								utc = todayCloseTime;
								updateTime = utc.ToUniversalTime();

								mins.utcDate = updateTime.Year * 10000 + updateTime.Month * 100 + updateTime.Day;
								mins.utcTime = updateTime.Hour * 10000 + updateTime.Minute * 100 + updateTime.Second;
							}
						}
						
												
						mins.Date = utc.Year * 10000 + utc.Month * 100 + utc.Day;
						mins.Time = string.Format("{0:00}:{1:00}", utc.Hour, utc.Minute);

						// Two bars that land on the same local minute are merged. The first bar's
						// Open is kept, High and Low take the extremes, Volume is summed, and
						// Close plus the remaining fields take the newer bar's values.
						if (mins.Date == itemMKDatas.Last().Date && mins.Time == itemMKDatas.Last().Time)
						{
							KData t2 = itemMKDatas.Last(); // prize important opt not correct 20171103
							KData sAdd = t2.Clone();
							sAdd.utcDate = mins.utcDate;
							sAdd.utcTime = mins.utcTime;

							//New Year I Found day 3~4 for data both in sametime and mins!!
							if (sAdd.High < mins.High) sAdd.High = mins.High;

							if (sAdd.Low > mins.Low) sAdd.Low = mins.Low;
							sAdd.Close = mins.Close;

							sAdd.Volume = sAdd.Volume + mins.Volume;
							sAdd.UnchVolume = mins.UnchVolume;
							sAdd.ImpVol = mins.ImpVol;

							sAdd.VIX = mins.VIX;
							sAdd.Delta = mins.Delta;
							sAdd.Gamma = mins.Gamma;
							sAdd.Vega = mins.Vega;
							sAdd.Theta = mins.Theta;
							sAdd.Rho = mins.Rho;

							sAdd.CallOI = mins.CallOI;
							sAdd.CallVol = mins.CallVol;
							sAdd.PutOI = mins.PutOI;
							sAdd.PutVol = mins.PutVol;

							sAdd.VIX1 = mins.VIX1;  // ATM-Forward
							sAdd.VIX2 = mins.VIX2; //Delivery Forward

							itemMKDatas[itemMKDatas.Count - 1] = sAdd;
						}
						else
						{
							itemMKDatas.Add(mins);
						}
					}
					// Logs the last snapped bar; the next log shows the same bar as it came from
					// the source, for comparison.
					SystemLogger(LogStatus.Info, this, "setMKDataExtend DATA_TYPE_1MK last new " + Techanical.Symbol + ": utcDate=" + mins.utcDate + ", utcTime=" + mins.utcTime + ", iOpenTime=" + mins.iOpenTime + ", iCloseTime=" + mins.iCloseTime + ", Close=" + mins.Close + ", Volume=" + mins.Volume + ", ImpVol=" + mins.ImpVol + ", mins=" + m);

					dataItem = retlist.Last();
					mins = dataItem.Clone();
					SystemLogger(LogStatus.Info, this, "setMKDataExtend DATA_TYPE_1MK last org " + Techanical.Symbol + ": utcDate=" + mins.utcDate + ", utcTime=" + mins.utcTime + ", iOpenTime=" + mins.iOpenTime + ", iCloseTime=" + mins.iCloseTime + ", Close=" + mins.Close + ", Volume=" + mins.Volume + ", ImpVol=" + mins.ImpVol + ", mins=" + m);
				}
			}
			
			// When the fetched bars start after the current first date, they are appended at the
			// end; otherwise they are inserted in front. The same placement is applied to both
			// lists so they stay in step.
			if (retlist.Count > 0 && oriList.Count > 0 && retlist.First().Date > oriList.First().Date)
			{
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count);
				oriList.AddRange(retlist);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count);
				xList.AddRange(itemMKDatas);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count);
			}
			else
			{
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(1):" + oriList.Count);
				oriList.InsertRange(0, retlist);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(2):" + oriList.Count);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(3):" + xList.Count);

				xList.InsertRange(0, itemMKDatas);
				SystemLogger(LogStatus.Info, this, "setMKDataExtend " + Techanical.Symbol + " DATA_TYPE_1MK-count(4):" + xList.Count);
			}
		}

		/// <summary>
		/// Reloads daily bars from scratch: both lists are cleared, refilled from the source,
		/// merged with live nowList bars, and then turned into xList by setDaysData.
		/// </summary>
		private void setDKData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
		{
			SystemLogger(LogStatus.Info, this, "setDKData DATA_TYPE_1DK-start:" + Techanical.Symbol);
			m_stopQuoteData.Stop();

			// With no source items, the method returns before clearing, so the existing lists stay
			// as they were.
			if (Techanical.ItemCount == 0) return;
			xList.Clear();
			oriList.Clear();

			getItemData(Techanical, oriList);

			// Unlike the minute path, the extremes here are taken from the raw daily bars before
			// nowList is merged in.
			if (oriList.Count > 0)
			{
				TC_PriceMax_All = oriList.First().High;
				TC_PriceMin_All = oriList.First().Low;
				TC_VolumeMax_All = oriList.First().Volume;
				TC_VolumeMin_All = oriList.First().Volume;
				for (int i = 1; i < oriList.Count; i++)
				{
					if (oriList[i].High > TC_PriceMax_All) TC_PriceMax_All = oriList[i].High;
					if (oriList[i].Low < TC_PriceMin_All) TC_PriceMin_All = (oriList[i].Low);

					if (oriList[i].Volume > TC_VolumeMax_All) TC_VolumeMax_All = oriList[i].Volume;
					if (oriList[i].Volume < TC_VolumeMin_All) TC_VolumeMin_All = (oriList[i].Volume);
				}
			}

			if (nowList.Count > 0)
			{
				if (oriList.Count < 1)
				{
					TC_PriceMax_All = nowList.First().High;
					TC_PriceMin_All = nowList.First().Low;
					TC_VolumeMax_All = nowList.First().Volume;
					TC_VolumeMin_All = nowList.First().Volume;
				}
				foreach (KData kdata in nowList)
				{
					// A live bar with the same Date as the last loaded day replaces that day; a
					// new Date is appended. This keeps one bar per day.
					if (oriList.Count == 0 || kdata.Date != oriList.Last().Date)
					{
						oriList.Add(kdata);
					}
					else
					{
						oriList[oriList.Count - 1] = kdata;
					}
				}
			}
			setDaysData(oriList, xList);

			SystemLogger(LogStatus.Info, this, "setDKData DATA_TYPE_1DK-end:" + Techanical.ItemCount);
		}


		/// <summary>
		/// Prepends older daily bars. The fetched bars are converted with setDaysData separately,
		/// then both the raw and converted sets are inserted in front of the existing lists.
		/// </summary>
		private void setDKDataExtend(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList)
		{
			IsExtendDataRecovering = false;
			SystemLogger(LogStatus.Info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count:" + Techanical.ItemCount);

			if (Techanical.ItemCount == 0)
			{
				SystemLogger(LogStatus.Info, this, "setDKDataExtend RecoverNoData " + Techanical.Symbol);
				IsRecoverNoData = true;
				return;
			}
			List<KData> retList = new List<KData>();
			getItemData(Techanical, retList);
			List<KData> itemMKDatas = new List<KData>();
			setDaysData(retList, itemMKDatas);

			lock (retList)
			{
				if (retList.Count > 0)
				{
					SystemLogger(LogStatus.Info, this, "setDKDataExtend DATA_TYPE_1DK last org " + Techanical.Symbol + ": utcDate=" + retList.Last().utcDate + ", utcTime=" + retList.Last().utcTime + ", iOpenTime=" + retList.Last().iOpenTime + ", iCloseTime=" + retList.Last().iCloseTime + ", Close=" + retList.Last().Close + ", Volume=" + retList.Last().Volume);
				}
			}
			lock (itemMKDatas)
			{
				if (itemMKDatas.Count > 0)
				{
					SystemLogger(LogStatus.Info, this, "setDKDataExtend DATA_TYPE_1DK last new " + Techanical.Symbol + ": utcDate=" + itemMKDatas.Last().utcDate + ", utcTime=" + itemMKDatas.Last().utcTime + ", iOpenTime=" + itemMKDatas.Last().iOpenTime + ", iCloseTime=" + itemMKDatas.Last().iCloseTime + ", Close=" + itemMKDatas.Last().Close + ", Volume=" + itemMKDatas.Last().Volume);
				}
			}

			SystemLogger(LogStatus.Info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(1):" + oriList.Count);
			// A list holding a single entry has that entry dropped before the fetched history is
			// inserted in front.
			if (oriList.Count == 1)
			{
				oriList.RemoveAt(0);
			}

			oriList.InsertRange(0, retList);

			SystemLogger(LogStatus.Info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(2):" + oriList.Count);
			SystemLogger(LogStatus.Info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(3):" + xList.Count);
			// The same single-entry drop is applied to xList, matching the step on oriList.
			if (xList.Count == 1)
			{
				xList.RemoveAt(0);
			}

			xList.InsertRange(0, itemMKDatas);
			SystemLogger(LogStatus.Info, this, "setDKDataExtend " + Techanical.Symbol + " DATA_TYPE_1DK-count(4):" + xList.Count);
		}
		#endregion
	}
}
