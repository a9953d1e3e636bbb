/*
 * Loads per-symbol quote settings and keeps the chart's shared settings and user-drawn lines.
 * TC_GetSymbolInfo derives the tick and its decimal count, parses trading sessions into HHMMSS
 * integers (regular, rolling and per-date special sessions) and pushes the decimal count to the
 * row-0 price scales. Global settings for each binding name are held two ways: as cached property
 * objects, and as columns of a one-row DataTable that WPF controls bind to. Drawn lines are
 * tracked by three parallel lists, drawList, lineList and mylineList, where slot i holds the
 * control, the Path and the LinePath of one line, plus mapDrawLine, which maps each control to its
 * slots. Adding, undo, selection, deletion and redraw all rely on those slots staying aligned, and
 * lines are saved to and loaded from a file for each symbol and period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static I4Framework.Define;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using System.Windows.Data;
using I4Framework;
using QuasaVan;
using System.Windows.Threading;
using System.Data.OleDb;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Linq;
using System.Security;
using TechLine.DrawLine;

namespace TechLine.Controller
{
    using Path = System.Windows.Shapes.Path;

    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {    


        /// <summary>
        /// 設定商品報價資訊
        /// </summary>
        /// <param name="symbol">商品</param>
        public void TC_GetSymbolInfo(string symbol)
        {
            QuasaVan.Util.InstrumentInfo info = QuasaVan.Util.GetInstrumentInfo(symbol);
            this.Numerator = Convert.ToInt32(info.Numerator);
            // TryParse writes 0 into the field when the text is not a number. A bad TickSize
            // therefore gives m_tick 0, which the formatting at the end turns into 0.000000 and a
            // decimal count of 6.
            double.TryParse(info.PointValue, out this.m_contract);
            double.TryParse(info.TickSize, out this.m_tick);
            // The stored tick is TickSize times Numerator. Example: TickSize 0.25 with Numerator 4
            // gives m_tick 1, whose string form 1 has no point, so the decimal count becomes 0.
            this.m_tick = this.m_tick * this.Numerator;
            this.m_openclose = info.TradableTime;
            this.m_NewFormatOCT = info.NewFormatOCT;
            this.m_SpecificOCT = info.SpecificOCT;
            // mapSpecificOCT is rebuilt from scratch for each symbol. Its keys are the date text
            // before ':' and its values are flat arrays read as alternating start and end times.
            mapSpecificOCT.Clear();
            this.SystemLogger(LogStatus.Status, this, symbol + "-SpecificOCT:" + m_SpecificOCT);
            //指定開收
            if (!String.IsNullOrWhiteSpace(this.m_SpecificOCT))
            {
                char[] sDelimiters = { '-', ',' };
                // Entries are separated by '|' and take the form date:times. Because the times are
                // split on both '-' and ',', a list such as 0845-1200,1300-1345 becomes four
                // strings read pairwise as start and end. Blank entries, and entries missing
                // either side of ':', are skipped.
                string[] SpecificOCT = this.m_SpecificOCT.Split(new char[] { '|' });
                for (int i = 0; i < SpecificOCT.Length; i++)
                {
                    if (!String.IsNullOrWhiteSpace(SpecificOCT[i]))
                    {
                        string[] SpecificData = SpecificOCT[i].Split(':');
                        if (SpecificData.Length > 1 && !string.IsNullOrWhiteSpace(SpecificData[0]) && !string.IsNullOrWhiteSpace(SpecificData[1]))
                        {
                            string[] SpecificTimes = SpecificData[1].Split(sDelimiters);
                            if (SpecificTimes.Length > 1 && !string.IsNullOrWhiteSpace(SpecificTimes[0]) && !string.IsNullOrWhiteSpace(SpecificTimes[1]))
                            {
                                string sDate = SpecificData[0];
                                // The midnight scan below only runs when the times come in whole
                                // pairs. An odd count leaves the flag false and sends the entry to
                                // the plain branch, which stores the times unchanged.
                                bool bDetectNextDay = false;
                                //偵測是否有隔日
                                for (int j = 0; j < SpecificTimes.Length && SpecificTimes.Length % 2 == 0; j += 2)
                                {
                                    if (!String.IsNullOrWhiteSpace(SpecificTimes[j]) && !String.IsNullOrWhiteSpace(SpecificTimes[j + 1]))
                                    {
                                        // Each HHMM string becomes HHMM00 (hours times 10000 plus
                                        // minutes times 100), so 0845 becomes 84500 and 2300
                                        // becomes 230000. Text that is too short or not numeric
                                        // makes Substring or Int32.Parse throw, and nothing in
                                        // this method catches it.
                                        int iLhour = Int32.Parse(SpecificTimes[j].Substring(0, 2)) * 10000 + Int32.Parse(SpecificTimes[j].Substring(2)) * 100;
                                        int iRhour = Int32.Parse(SpecificTimes[j + 1].Substring(0, 2)) * 10000 + Int32.Parse(SpecificTimes[j + 1].Substring(2)) * 100;
                                        // An end time below a start past 160000 counts as an
                                        // overnight session. Both conditions must hold, so a range
                                        // such as 2300-0100 (end 010000) sets the flag.
                                        if (iLhour > iRhour && iLhour > 160000)
                                        {
                                            bDetectNextDay = true;
                                        }
                                    }
                                }

                                // The crossing pair is cut at midnight into start-2400 for today
                                // and 0000-end for the next day. Pairs before it stay on today,
                                // and the loop stops at the crossing, so later pairs are not
                                // stored. Example: 0845-1345,2300-0100 gives today
                                // [0845,1345,2300,2400] and next day [0000,0100].
                                if (bDetectNextDay)
                                {
                                    List<string> todayKList = new List<string>();
                                    List<string> NextKList = new List<string>();
                                    string sNextDay = "";
                                    for (int j = 0; j < SpecificTimes.Length; j += 2)
                                    {
                                        if (!String.IsNullOrWhiteSpace(SpecificTimes[j]) && !String.IsNullOrWhiteSpace(SpecificTimes[j + 1]))
                                        {
                                            int iLhour = Int32.Parse(SpecificTimes[j].Substring(0, 2)) * 10000 + Int32.Parse(SpecificTimes[j].Substring(2)) * 100;
                                            int iRhour = Int32.Parse(SpecificTimes[j + 1].Substring(0, 2)) * 10000 + Int32.Parse(SpecificTimes[j + 1].Substring(2)) * 100;
                                            //兩個時段中有跨日
                                            if (iLhour > iRhour && iLhour > 160000)
                                            {
                                                todayKList.Add(SpecificTimes[j]);
                                                todayKList.Add("2400");
                                                NextKList.Add("0000");
                                                NextKList.Add(SpecificTimes[j + 1]);
                                                // The next-day key is the calendar day after sDate,
                                                // the UTC date that the rows after midnight carry.
                                                DateTime sTempdate;
                                                // If the date text is not yyyyMMdd, TryParseExact
                                                // leaves DateTime.MinValue, and the next-day key
                                                // becomes the day after that value.
                                                DateTime.TryParseExact(sDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out sTempdate);
                                                //加1天
                                                sNextDay = string.Format("{0:yyyyMMdd}", sTempdate.AddDays(1));
                                                break;
                                            }
                                            else
                                            {
                                                todayKList.Add(SpecificTimes[j]);
                                                todayKList.Add(SpecificTimes[j + 1]);                                                
                                            }
                                            
                                        }
                                    }
                                    try
                                    {
                                        // This branch assigns over any earlier entry for the same
                                        // date, whereas the plain branch below appends to it.
                                        if (!string.IsNullOrWhiteSpace(sDate) && todayKList.Count > 0)
                                        {
                                            string[] aTemp = (string[])todayKList.ToArray().Clone();                                            
                                            mapSpecificOCT[sDate] = aTemp;
                                        }
                                        if (!string.IsNullOrWhiteSpace(sNextDay) && NextKList.Count > 0)
                                        {
                                            string[] aTemp = (string[])NextKList.ToArray().Clone();                                            
                                            mapSpecificOCT[sNextDay] = aTemp;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        this.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                                    }

                                }
                                else
                                {
                                    // An entry without a midnight crossing is merged: a later
                                    // entry for the same date appends its times to the existing
                                    // array. The start/end pairing holds as long as each entry has
                                    // an even count.
                                    if (mapSpecificOCT.ContainsKey(sDate))
                                    {
                                        mapSpecificOCT[sDate] = mapSpecificOCT[sDate].Concat(SpecificTimes).ToArray();
                                    }
                                    else
                                    {
                                        mapSpecificOCT.Add(sDate, SpecificTimes);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.SystemLogger(LogStatus.Status, this, symbol + "-OpenCloseTime:" + m_openclose);
            // The session lists are cleared and refilled under a lock on m_iOpenTime, so code
            // locking the same list never sees a half-built set. The rolling-format flag and value
            // are reset first, so a symbol without a rolling part leaves m_bNewFormatOCT false.
            lock (m_iOpenTime)
            {
                m_sGmtDate = "";
                m_iOpenTime.Clear();
                m_iCloseTime.Clear();
                m_bNewFormatOCT = false;
                m_iNewFormatOCT = 0;
                m_iOpenTimeSpe.Clear();
                m_iCloseTimeSpe.Clear();
                todayDataList.Clear();
                todayDataList2.Clear();
                // Without a new-format string, TradableTime alone supplies the sessions, as
                // ';'-separated open~close pairs.
                if (String.IsNullOrWhiteSpace(m_NewFormatOCT))
                {
                    string[] OCT = m_openclose.Split(';');
                    foreach (String openclose in OCT)
                    {
                        String[] data = openclose.Split('~');
                        if (data.Length == 2)
                        {
                            // The hour is read from characters 0-1 and the minutes from character
                            // 3 on, skipping one separator character, so 08:45~13:45 gives open
                            // 84500 and close 134500. Pieces that do not split into exactly two
                            // parts around '~' are ignored, including the empty piece after a
                            // trailing ';'.
                            int iOpenTime = Int32.Parse(data[0].Substring(0, 2)) * 10000 + Int32.Parse(data[0].Substring(3)) * 100;
                            m_iOpenTime.Add(iOpenTime);
                            int iCloseTime = Int32.Parse(data[1].Substring(0, 2)) * 10000 + Int32.Parse(data[1].Substring(3)) * 100;
                            m_iCloseTime.Add(iCloseTime);
                        }
                    }
                }
                else
                {
                    // The new format must split on '|' into exactly two parts, otherwise no
                    // sessions are loaded at all. The first part holds the regular sessions in the
                    // same form as TradableTime; the second holds a special session list and a
                    // number joined by ':'.
                    string[] newFormatOCT = m_NewFormatOCT.Split('|');
                    if (newFormatOCT.Length == 2)
                    {
                        string[] OCT = newFormatOCT[0].Split(';');
                        foreach (String openclose in OCT)
                        {
                            String[] data = openclose.Split('~');
                            if (data.Length == 2)
                            {
                                int iOpenTime = Int32.Parse(data[0].Substring(0, 2)) * 10000 + Int32.Parse(data[0].Substring(3)) * 100;
                                m_iOpenTime.Add(iOpenTime);
                                int iCloseTime = Int32.Parse(data[1].Substring(0, 2)) * 10000 + Int32.Parse(data[1].Substring(3)) * 100;
                                m_iCloseTime.Add(iCloseTime);
                            }
                        }

                        // This part must split on ':' into exactly two pieces with a non-blank
                        // number, so its session list cannot itself contain ':'. If it does not,
                        // only the regular sessions are loaded and m_bNewFormatOCT stays false.
                        string[] rollOCT = newFormatOCT[1].Split(':');
                        if (rollOCT.Length == 2 && !String.IsNullOrWhiteSpace(rollOCT[1]))
                        {
                            m_bNewFormatOCT = true;
                            m_iNewFormatOCT = Int32.Parse(rollOCT[1]);
                            string[] OCT2 = rollOCT[0].Split(';');
                            foreach (String openclose in OCT2)
                            {
                                String[] data = openclose.Split('~');
                                if (data.Length == 2)
                                {
                                    int iOpenTime = Int32.Parse(data[0].Substring(0, 2)) * 10000 + Int32.Parse(data[0].Substring(3)) * 100;
                                    m_iOpenTimeSpe.Add(iOpenTime);
                                    int iCloseTime = Int32.Parse(data[1].Substring(0, 2)) * 10000 + Int32.Parse(data[1].Substring(3)) * 100;
                                    m_iCloseTimeSpe.Add(iCloseTime);
                                }
                            }

                            // Only the first special session is checked. If it opens at or after
                            // 160000, the number moves forward one step modulo 7 (6 becomes 0, 2
                            // becomes 3); otherwise it is only reduced modulo 7, so 9 becomes 2.
                            if (m_iOpenTimeSpe.Count > 0 && m_iOpenTimeSpe.First() >= 160000)
                            {
                                m_iNewFormatOCT = (m_iNewFormatOCT + 1) % 7;
                            } else {
                                m_iNewFormatOCT = m_iNewFormatOCT % 7;
                            }
                            
                        }
                    }
                }
            }

            //小數點位置
            string sTickSize = "0";
            // double.ToString prints values below 0.0001 in exponent form such as 5E-05, which has
            // no '.'. Those ticks are therefore formatted with six fixed decimals: 0.00005 becomes
            // 0.000050 and a count of 6. Larger ticks use the shortest form after rounding to six
            // places, so 0.25 gives a count of 2.
            if (m_tick < 0.0001)
            {
                sTickSize = Math.Round(m_tick, 6).ToString("F6");
            }
            else
            {
                sTickSize = Math.Round(m_tick, 6).ToString();
            }
            TC_setDecimalCnt(sTickSize);            
        }

        /// <summary>
        /// 設定小數點位置
        /// </summary>
        /// <param name="stick">小數點字串</param>

        public void TC_setDecimalCnt(string stick)
        {
            // The decimal count is the number of characters after the first '.', so 0.25 gives 2
            // and a string without '.' gives 0. The string itself is kept in s_decimal.
            s_decimal = stick;
            m_DecimalCnt = 0;
            if (stick.IndexOf(".") != -1)
            {
                m_DecimalCnt = stick.Length - stick.IndexOf(".") - 1;
            }
            // Parallel.ForEach only queues one BeginInvoke per component onto that component's own
            // dispatcher, so this method returns before any scale is redrawn. Only chart
            // components that are Background or KBar and sit in row 0 take the new count and
            // redraw their price scale between the current max and min.
            Parallel.ForEach(techList, tech =>
            {
                tech.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (tech.ChartType == BaseControl.EnumStyle.Chart)
                    {

                        if (tech is Background || tech is KBar)
                        {
                            // m_quoteData is held while the scale is read and redrawn, and it is
                            // released after the try/catch, so an exception while drawing does not
                            // leave it held. The wait and the release both run inside the same
                            // dispatcher callback, which ReleaseMutex requires.
                            tech.m_quoteData.WaitOne();
                            try
                            {
                                int iRow = tech.TC_row;
                                if (iRow == 0)
                                {
                                    tech.DecimalCnt = m_DecimalCnt;
                                    tech.TC_ScaleInterface.TC_Decimal = m_DecimalCnt;
                                    double tmpPriceMax = TC_GetScaleMax(iRow);
                                    double tmpPriceMin = TC_GetScaleMin(iRow);
                                    tech.TC_ScaleInterface.TC_DrawScale(tmpPriceMax, tmpPriceMin, tech.TC_ScaleInterface.TC_ScaleCount);
                                }

                            }
                            catch (Exception ex)
                            {
                                this.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                            }
                            tech.m_quoteData.ReleaseMutex();
                        }

                    }
                }));
            });
        }

        /// <summary>
        /// Returns one shared property object per setting key, scoped by m_GlogbalBindingName. The
        /// first call for a key builds a BaseProperty from the value text and caches it; later
        /// calls return the cached object whatever type and value they pass. An unhandled type
        /// returns null and caches nothing. Bad integer or boolean text makes Int32.Parse or
        /// Convert.ToBoolean throw before anything is cached.
        /// </summary>
        public object TC_getGlobalBinding(TechLine.Components.GlobalSettingType type, string skey, string value)
        {
            Dictionary<string, object> bindingDB = null;
            if (!mapGlobalBinding.ContainsKey(this.m_GlogbalBindingName))
            {
                bindingDB = new Dictionary<string, object>();
                mapGlobalBinding.Add(this.m_GlogbalBindingName, bindingDB);
            }
            else
            {
                bindingDB = mapGlobalBinding[this.m_GlogbalBindingName];
            }

            if (!bindingDB.ContainsKey(skey))
            {                
                switch (type)
                {
                    case TechLine.Components.GlobalSettingType.BrushProperty:
                        var colorObject = new BaseProperty<System.Windows.Media.Brush>((new System.Windows.Media.BrushConverter()).ConvertFromString(value) as System.Windows.Media.Brush);
                        bindingDB.Add(skey, colorObject);
                        return colorObject;
                    case TechLine.Components.GlobalSettingType.IntegerProperty:
                        var integerObject = new BaseProperty<int>(Int32.Parse(value));
                        bindingDB.Add(skey, integerObject);
                        return integerObject;
                    case TechLine.Components.GlobalSettingType.BooleanProperty:
                        var booleanObject = new BaseProperty<Boolean>(System.Convert.ToBoolean(value));
                        bindingDB.Add(skey, booleanObject);
                        return booleanObject;
                }

            }
            else
            {
                return bindingDB[skey];
            }
            return null;
        }
        
        /// <summary>
        /// Settings for each binding name live in one DataTable with a single row. Each key becomes
        /// a typed column the first time it is requested, seeded from the value text; later calls
        /// return the stored cell and ignore value. The default view forbids adding, editing or
        /// deleting rows through the view, but cells can still be written through the row itself,
        /// as TC_SetGlobalValue does.
        /// </summary>
        public object TC_GetGlobalValue(TechLine.Components.GlobalSettingType type, string skey, string value)
        {            
            if (!GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                // The RowTitle column and one empty row are created before any setting, so Rows[0]
                // exists for every read and write below.
                DataTable GlobalTable = new DataTable("SETTING");
                GlobalTable.Columns.Add("RowTitle", typeof(String));
                GlobalTable.Rows.Add(GlobalTable.NewRow());
                GlobalTable.DefaultView.AllowDelete = false;
                GlobalTable.DefaultView.AllowEdit = false;
                GlobalTable.DefaultView.AllowNew = false;
                GlobalTable.DefaultView.ApplyDefaultSort = false;
                GlobalSetting_db.Add(m_GlogbalBindingName, GlobalTable);
            }
            if (!GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey))
            {
                switch (type)
                {
                    case TechLine.Components.GlobalSettingType.BrushProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(Brush));
                        Brush obrush = (new System.Windows.Media.BrushConverter()).ConvertFromString(value) as System.Windows.Media.Brush;
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = obrush;
                        break;
                    case TechLine.Components.GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(Int32));
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Int32.Parse(value);
                        break;
                    case TechLine.Components.GlobalSettingType.BooleanProperty:
                        BaseProperty<bool> booleanObject = new BaseProperty<bool>(System.Convert.ToBoolean(value));
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(Boolean));
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = System.Convert.ToBoolean(value);
                        break;

                }

            }
            // For a key whose column is still missing because its type matched no case, this row
            // indexer throws ArgumentException.
            return GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey];
        }

        /// <summary>
        /// Overwrites the single-row cell for an existing key; a key that TC_GetGlobalValue never
        /// created is ignored. The table is looked up without a check, so TC_GetGlobalValue must
        /// already have run for this binding name. Controls bound by TC_SetGlobalBinding read this
        /// same cell.
        /// </summary>
        public void TC_SetGlobalValue(TechLine.Components.GlobalSettingType type, string skey, string value)
        {          
            if (GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey))
            {
                switch (type)
                {
                    case TechLine.Components.GlobalSettingType.BrushProperty:
                        Brush obrush = (new BrushConverter()).ConvertFromString(value) as System.Windows.Media.Brush;
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = obrush;
                        break;
                    case TechLine.Components.GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Int32.Parse(value);
                        break;
                    case TechLine.Components.GlobalSettingType.BooleanProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = System.Convert.ToBoolean(value);
                        break;
                }
               
            }

        }

        /// <summary>
        /// Binds a dependency property to the column named by the key's ToString, on this binding
        /// name's settings table, with an optional converter. WPF resolves the path against the
        /// table's current row, which is its only row. If the table or the column does not exist
        /// yet, nothing is bound and no error is raised, so TC_GetGlobalValue must be called for
        /// the key first.
        /// </summary>
        public void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, TechLine.Components.GlobalSettingKey Key, System.Windows.Data.IValueConverter BindConvert = null)
        {
            string Keystring = Key.ToString();

            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                if (GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(Keystring))
                {
                    System.Windows.Data.Binding mbind = new System.Windows.Data.Binding(Keystring);
                    if (BindConvert != null)
                    {
                        mbind.Converter = BindConvert;
                    }
                    mbind.Source = GlobalSetting_db[m_GlogbalBindingName];
                    control.SetBinding(dp, mbind);
                }
            }

        }
       
        /// <summary>
        /// 取得商品代碼
        /// </summary>
        /// <param name="symbol">商品</param>

        public static String TC_getShowSymbol(String symbol)
        {
            // Hands the symbol to QuasaVan.Util and returns its display name as given; nothing is
            // cached here.
            return QuasaVan.Util.GetProductShowName(symbol);
        }

        /// <summary>
        /// idate is split as yyyymmdd and itime as hhmmss by integer division, so itime 93015 gives
        /// 9:30:15. The DateTime is built with an unspecified kind, which ToLocalTime treats as
        /// UTC. Out-of-range parts throw inside the try; the error is logged and DateTime.MinValue
        /// is returned.
        /// </summary>
        public static DateTime UtcToLocal(int idate, int itime)
        {
            var dateTime = new DateTime();
            try
            {
                DateTime gmtTime = new DateTime(idate / 10000, (idate % 10000) / 100, idate % 100, itime / 10000, (itime % 10000) / 100, itime % 100);
                dateTime = gmtTime.ToLocalTime();
            }
            catch (Exception ex)
            {                
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MainControl", ex.StackTrace);
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "UtcToLocal:", idate + "Time:" + itime);
            }
            return dateTime;
        }
        /// <summary>
        /// Parses with the given format, and a null provider means the current culture is used.
        /// ToUniversalTime then treats the unspecified-kind result as local time. On a parse
        /// failure the error is logged and DateTime.MinValue is returned.
        /// </summary>
        public static DateTime LocalToUtc(String datetime, String format)
        {
            var dateTime = new DateTime();
            try
            {
                dateTime = DateTime.ParseExact(datetime, format, null).ToUniversalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, "MainControl", ex.StackTrace);
            }
            return dateTime;
        }

        public myPopup TC_UserPopup
        {
            get
            {
                return myPopup;
            }
        }

        /// <summary>
        /// Sets the canvas width and recomputes bar width and gap right away, then queues a
        /// time-line redraw on its dispatcher, so the axis is redrawn only later.
        /// </summary>
        public void TC_SetScaleWidth(double dwidth)
        {
            TC_ViewCanvasWidth = dwidth;
            SetBarWidth();
            if (timeLine != null)
            {
                timeLine.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        timeLine.TC_DrawTech(true);
                    }
                    catch (Exception ex)
                    {
                        this.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Bar width is the canvas width divided by the number of slots. That number is m_viewDays
        /// when positive; otherwise it is m_count, with TC_KbarOffset added only for container type
        /// 2 when it is not the normal type. Example: width 600, m_viewDays 0 and m_count 200 give
        /// 3, which is not above 3, so the gap is 0; width 800 gives 4 and a gap of 1.
        /// </summary>
        private void SetBarWidth()
        {

            if (m_viewDays > 0)
            {
                TC_BarWidth = TC_ViewCanvasWidth / m_viewDays;
            }
            else if (TC_ContainerType != 2 || this.TC_isNormalType)
            {
                TC_BarWidth = TC_ViewCanvasWidth / this.m_count;
            }
            else
            {
                TC_BarWidth = TC_ViewCanvasWidth / (m_count+ TC_KbarOffset);
            }

            if (TC_BarWidth > 3)
            {
                TC_BarGap = 1;
            }
            else
            {
                TC_BarGap = 0;
            }
        }
        /// <summary>
        /// 強制復原
        /// </summary>
        public void TC_forceRecovery()
        {
            // Drops cached history and requests data again for the current symbol and, when one is
            // set, the second symbol. The cache-removal message carries a code from m_type: below
            // 4 gives 3, exactly 4 gives 2, anything above gives 1. The in-progress flags are
            // cleared before each request. With m_symbol empty, only the log line happens.
            string sTmp = "Do TC_forceRecovery:" + this.m_symbol;
            if (!string.IsNullOrEmpty(this.m_symbol2))
            {
                sTmp = sTmp + "-" + this.m_symbol2;
            }
            
            this.SystemLogger(LogStatus.Status, this, sTmp);

            if (!String.IsNullOrEmpty(this.m_symbol))
            {
                int nType = 0;
                if (m_type < 4)
                {
                    nType = 3;
                }else if(m_type ==4)
                {
                    nType = 2;
                }
                else
                {
                    nType = 1;
                }

                m_symbol_temp = m_symbol;
                this.PublicTopic("REMOVEHISTORYCACHE",nType, m_symbol_temp);
                this.IsOrderDataIng = false;
                this.OrderData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, true);
                if (!String.IsNullOrEmpty(this.m_symbol2))
                {
                    m_symbol2_temp = m_symbol2;
                    this.PublicTopic("REMOVEHISTORYCACHE",nType, m_symbol2_temp);
                    this.IsOrderData2Ing = false;
                    this.OrderData2(m_symbol2);                   
                }
            }
        }

        /// <summary>
        /// Writes each line in mylineList, one saveStatus line apiece, to a file under
        /// AppUsersPath. The name joins the symbol (or symbol_symbol2), the type and, for type 4
        /// only, the minute interval, so ABC with type 4 and interval 5 gives ABC(4.5)line.ini. The
        /// old file is deleted first and a new one written only when lines exist. TC_putDrawLine
        /// builds the same name, so the two must change together.
        /// </summary>
        public void TC_SaveDrawLine()
        {
            if (string.IsNullOrEmpty(this.m_symbol))
            {
                return ;
            }
            string str =  "";
            if (string.IsNullOrEmpty(this.m_symbol2))
            {
                str = I4Framework.Prop.AppUsersPath + this.m_symbol + "(" + this.m_type;
            }
            else
            {
                str = I4Framework.Prop.AppUsersPath + this.m_symbol + "_" + this.m_symbol2 + "(" + this.m_type;
            }
            if (m_type != 4)
            {
                str += ")line.ini";
            }else{
                str = str + "." + m_minute_interval + ")line.ini";
            }

            if (File.Exists(str))
            {
                File.Delete(str);
            }

            if (this.mylineList.Count != 0)
            {
                using (StreamWriter sw = new StreamWriter(str))
                {
                    for (int i = 0; i < this.mylineList.Count; i++)
                    {
                        sw.WriteLine(this.mylineList[i].saveStatus());
                    }
                    sw.Close();
                }
            }
            
            return;
        }

        /// <summary>
        /// Reads the file written by TC_SaveDrawLine line by line. The first comma field is parsed
        /// as the draw type and picks the tech container that rebuilds the line from the whole
        /// field array. Unknown types are skipped, a non-numeric first field makes int.Parse throw
        /// out of this method, and when the file is absent nothing is loaded.
        /// </summary>
        public void TC_putDrawLine()
        {

            if (string.IsNullOrEmpty(this.m_symbol))
            {
                return;
            }
            string str =  "";
            if (string.IsNullOrEmpty(this.m_symbol2))
            {
                str = I4Framework.Prop.AppUsersPath + this.m_symbol + "(" + this.m_type;
            }
            else
            {
                str = I4Framework.Prop.AppUsersPath + m_symbol + "_" + m_symbol2 + "(" + m_type;
            }
            if (m_type != 4)
            {
                str += ")line.ini";
            }
            else
            {
                str = str + "." + m_minute_interval + ")line.ini";
            }
            
            if (File.Exists(str))
            {
                using (StreamReader sr = new StreamReader(str))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] arr = line.Split(',');

                        int iDrawType =  int.Parse(arr[0]);
                        if (this.mapTechContainers.ContainsKey(iDrawType))
                        {
                            this.mapTechContainers[iDrawType].foundation.TC_putDrawLine(arr);
                        }
                    }
                    sr.Close();
                }
            }
            return;
        }

        /// <summary>
        /// Fills mapLine from LineList.txt using only lines with exactly four ';' fields: the first
        /// is the integer key and the third is the value, while the other two are ignored. A
        /// non-numeric first field makes Convert.ToInt32 throw.
        /// </summary>
        public void GetmapLine()
        {
            List<string> lineList = TC_LoadLineList();
            for (int i = 0; i < lineList.Count; i++)
            {
                string[] sTemp = lineList[i].Split(';');
                if (sTemp.Length == 4)
                {
                    mapLine.Add(Convert.ToInt32(sTemp[0]), sTemp[2]);
                }
            }
        }

        /// <summary>
        /// Returns every line of LineList.txt under AppRootPath in file order, or an empty list
        /// when the file is absent.
        /// </summary>
        public List<string> TC_LoadLineList()
        {
            List<string> lineList = new List<string>();
            string str = I4Framework.Prop.AppRootPath + "LineList" + ".txt";
            if (str == "")
            {
                return lineList;
            }
            if (File.Exists(str))
            {
                using (StreamReader sr = new StreamReader(str))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        lineList.Add(line);
                    }
                    sr.Close();
                }
            }
            return lineList;
        }

        /// <summary>
        /// Registers the line component for a type, replacing any earlier one. TC_DrawLineClass
        /// returns it, or null for a type never registered.
        /// </summary>
        public void TC_AddLineClass(int type, BaseDrawLine lineComponent)
        {
            mapLineClass[type]=lineComponent;
            return;
        }

        public BaseDrawLine TC_DrawLineClass(int type)
        {
            if (mapLineClass.ContainsKey(type))
            {
                return mapLineClass[type] ;
            }
            return null;
        }

        /// <summary>
        /// Registers a finished line on the control held in TC_DrawLineControl. The slot recorded
        /// in mapDrawLine is drawList.Count before the add, which is the slot the line then takes
        /// in drawList, lineList and mylineList alike. The control's mouse handlers are attached so
        /// its lines can be selected and deleted.
        /// </summary>
        public void TC_AddCustomLine(LinePath drawline)
        {
            List<int> templist = new List<int>();
            if (this.mapDrawLine.ContainsKey(this.TC_DrawLineControl))
            {
                templist = this.mapDrawLine[this.TC_DrawLineControl];
            }
            templist.Add(this.drawList.Count);
            this.mapDrawLine[this.TC_DrawLineControl] = templist;
            this.mylineList.Add(drawline);
            this.lineList.Add(drawline.drawPath);
            this.TC_DrawLineControl.PreviewMouseRightButtonDown += this.Mouse_Right_Event;
            this.TC_DrawLineControl.MouseLeftButtonDown += this.Select_Canvas;
            this.drawList.Add(this.TC_DrawLineControl);
        }

        /// <summary>
        /// Takes the given path off its parent's canvas, then clears the bookkeeping for all lines,
        /// not only this one. Any other lines stay on their canvases but are no longer tracked for
        /// undo, selection, saving or redraw.
        /// </summary>
        public void TC_RemoveDrawLine(LinePath drawline)
        {
            drawline.TC_parent.Tech_Canvas.Children.Remove(drawline.drawPath);
            if (this.drawList.Count > 0)
            {
                this.mapDrawLine.Clear();
                this.drawList.Clear();
                this.lineList.Clear();
                this.mylineList.Clear();
            }
        }

        /// <summary>
        /// Order lines are kept in ordlineList, apart from the drawn-line lists; none of the
        /// selection, undo or delete methods here touch it.
        /// </summary>
        public void TC_AddOrdermLine(LinePath drawline)
        {
            this.ordlineList.Add(drawline);
        }

        public void TC_removeOrdermLine(LinePath drawline)
        {
            this.ordlineList.Remove(drawline);
        }

        /// <summary>
        /// Undoes the newest line, which sits in the last slot of each parallel list. Its slot is
        /// popped from its control's list in mapDrawLine, its path is taken off that control's
        /// canvas, and all three lists drop their last entry. With no lines it does nothing.
        /// </summary>
        public void TC_drawLineReverse()
        {
            if (this.drawList.Count <= 0)
            {
                return;
            }
            if (this.mapDrawLine.ContainsKey(this.drawList[this.drawList.Count - 1]))
            {
                this.mapDrawLine[this.drawList[this.drawList.Count - 1]].RemoveAt(this.mapDrawLine[this.drawList[this.drawList.Count - 1]].Count - 1);
            }
            this.drawList[this.drawList.Count - 1].Tech_Canvas.Children.Remove(this.lineList[this.lineList.Count - 1]);
            this.drawList.RemoveAt(this.drawList.Count - 1);
            this.lineList.RemoveAt(this.lineList.Count - 1);
            this.mylineList[this.mylineList.Count-1] = null;
            this.mylineList.RemoveAt(this.mylineList.Count - 1);
            return;
        }

        private void MI_Click(object sender, RoutedEventArgs e)
        {
            this.Delete_Key();
        }
        /// <summary>
        /// Deletes the selected line or lines, the same path the context-menu item takes.
        /// </summary>
        public void Delete_Key()
        {
            this.delete_path();
        }
        /// <summary>
        /// Runs on each drawing canvas, and double clicks are ignored. With no selected line the
        /// canvas gets no context menu, so a right click shows none. With a line selected, a fresh
        /// menu holding one delete item is built on every click.
        /// </summary>
        private void Mouse_Right_Event(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }
            Canvas can = sender as Canvas;
            if (this.remotepath == null)
            {
                can.ContextMenu = null;
                return;
            }

            MenuItem menuItem = new MenuItem();
            menuItem.Header = I4Framework.Func.GetResource("TechLine.Control.DeleteLine", "DeleteLine").ToString();
            menuItem.Click += new RoutedEventHandler(this.MI_Click);
            can.ContextMenu = new ContextMenu();
            can.ContextMenu.Items.Add(menuItem);
            return;
        }

        /// <summary>
        /// Hit-tests at the mouse and walks up the visual tree from the hit element toward the
        /// canvas; the first Path met is selected. If the walk reaches the canvas without a Path,
        /// the click was on empty space, and the selection is cleared unless Ctrl is held, so
        /// Ctrl-clicking empty space keeps a multi-selection.
        /// </summary>
        private void Select_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }
            Canvas can = sender as Canvas;
            IInputElement elementAtPoint = can.InputHitTest(Mouse.GetPosition(can));
            IInputElement iInputElement = elementAtPoint;
            while (iInputElement != can)
            {
                if (iInputElement != null && iInputElement is Path)
                {
                    this.Select_drawline_Canvas(iInputElement, null);
                    break;
                }
                DependencyObject visualParent = System.Windows.Media.VisualTreeHelper.GetParent(iInputElement as System.Windows.DependencyObject);
                iInputElement = (visualParent as IInputElement);
            }
            if (this.remotepath != null && iInputElement == can && !(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                this.RestorePath();
            }
            return;
        }

        /// <summary>
        /// Returns selected lines to TC_DrawLineColor. With a multi-selection, each path in
        /// remotepathlist is restored on the first tracked canvas holding it, then the list and
        /// remotepath are cleared; otherwise the single remotepath is restored. Removing and
        /// re-adding a path puts it last in its canvas's Children, so it is drawn above the others.
        /// </summary>
        private void RestorePath()
        {
            if (this.remotepathlist.Count != 0)
            {
                foreach (Path path in this.remotepathlist)
                {
                    for (int i = 0; i < this.drawList.Count; i++)
                    {
                        if (this.drawList[i].Tech_Canvas.Children.Contains(path) && this.mapDrawLine.ContainsKey(this.drawList[i]))
                        {
                            this.drawList[i].Tech_Canvas.Children.Remove(path);
                            path.Stroke = this.TC_DrawLineColor;
                            this.drawList[i].Tech_Canvas.Children.Add(path);
                            break;
                        }
                    }
                }
                this.remotepathlist.Clear();
                this.remotepath = null;
                return;
            }
            for (int i = 0; i < this.drawList.Count; i++)
            {
                if (this.drawList[i].Tech_Canvas.Children.Contains(this.remotepath) && this.mapDrawLine.ContainsKey(this.drawList[i]))
                {
                    this.drawList[i].Tech_Canvas.Children.Remove(this.remotepath);
                    this.remotepath.Stroke = this.TC_DrawLineColor;
                    this.drawList[i].Tech_Canvas.Children.Add(this.remotepath);
                    this.remotepath = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Any selection sets canremove to true. With Ctrl held, the previous selection joins
        /// remotepathlist once; without Ctrl, it is restored first. The new path then becomes
        /// remotepath and is redrawn on top of its tracked canvas with the fixed highlight brush.
        /// </summary>
        private void Select_drawline_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (!this.canremove)
            {
                this.canremove = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (this.remotepath != null && !this.remotepathlist.Contains(this.remotepath))
                {
                    this.remotepathlist.Add(this.remotepath);
                }
            }
            else if (this.remotepath != null)
            {
                this.RestorePath();
            }
            this.remotepath = (sender as Path);
            for (int i = 0; i < this.drawList.Count; i++)
            {
                if (this.drawList[i].Tech_Canvas.Children.Contains(this.remotepath) && this.mapDrawLine.ContainsKey(this.drawList[i]))
                {
                    this.drawList[i].Tech_Canvas.Children.Remove(this.remotepath);
                    remotepath.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x7D, 0x7C, 0x64));
                    this.drawList[i].Tech_Canvas.Children.Add(this.remotepath);
                }
            }
        }

        /// <summary>
        /// Deletes the selected lines from every structure. The path leaves lineList, its LinePath
        /// leaves mylineList, the gap is closed in mapDrawLine, and the path leaves the canvas of
        /// the tracked control holding it, along with that control's entry in drawList. A
        /// multi-selection handles each path in remotepathlist; otherwise remotepath alone is
        /// handled. The selection is cleared in both cases.
        /// </summary>
        private void delete_path()
        {
            if (this.remotepathlist.Count != 0)
            {
                foreach (Path path in this.remotepathlist)
                {
                    for (int i = 0; i < this.lineList.Count; i++)
                    {
                        if (this.lineList[i].Equals(path))
                        {
                            this.lineList.RemoveAt(i);
                        }
                    }
                    // removedIndex stays -1 when no LinePath uses the path, and RemoveLineIndex
                    // then leaves mapDrawLine unchanged.
                    int removedIndex = -1;
                    for (int j = 0; j < this.mylineList.Count; j++)
                    {
                        if (this.mylineList[j].drawPath.Equals(path))
                        {
                            removedIndex = j;
                            this.mylineList.RemoveAt(j);
                        }
                    }
                    for (int k = 0; k < this.drawList.Count; k++)
                    {
                        if (this.drawList[k].Tech_Canvas.Children.Contains(path) && this.mapDrawLine.ContainsKey(this.drawList[k]))
                        {
                            // The stored index for this path is removed, and later indexes are
                            // shifted down.
                            this.RemoveLineIndex(removedIndex);
                            this.drawList[k].Tech_Canvas.Children.Remove(path);
                            this.drawList.RemoveAt(k);
                        }
                    }
                }
                this.remotepathlist.Clear();
                this.remotepath = null;
                return;
            }
            if (this.remotepath != null)
            {
                for (int i = 0; i < this.lineList.Count; i++)
                {
                    if (this.lineList[i].Equals(this.remotepath))
                    {
                        this.lineList.RemoveAt(i);
                    }
                }
                int removedIndex = -1;
                for (int i = 0; i < this.mylineList.Count; i++)
                {
                    if (this.mylineList[i].drawPath.Equals(this.remotepath))
                    {
                        removedIndex = i;
                        this.mylineList.RemoveAt(i);
                    }
                }
                for (int i = 0; i < this.drawList.Count; i++)
                {
                    if (this.drawList[i].Tech_Canvas.Children.Contains(this.remotepath) && this.mapDrawLine.ContainsKey(this.drawList[i]))
                    {
                        this.RemoveLineIndex(removedIndex);
                        this.drawList[i].Tech_Canvas.Children.Remove(this.remotepath);
                        this.drawList.RemoveAt(i);
                    }
                }
            }
            this.remotepath = null;
        }

        /// <summary>
        /// Keeps mapDrawLine in step with mylineList after one slot is removed. Example: lists
        /// {0,2} and {1,3}, with slot 1 removed, become {0,1} and {2}. A negative index changes
        /// nothing.
        /// </summary>
        private void RemoveLineIndex(int index)
        {
            if (index < 0)
            {
                return;
            }
            foreach (var indexes in this.mapDrawLine.Values)
            {
                indexes.Remove(index);
                for (int n = 0; n < indexes.Count; n++)
                {
                    if (indexes[n] > index)
                    {
                        indexes[n]--;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the line whose path raised the event, but only while canremove is false. This
        /// method and Select_drawline_Canvas both set it to true, and no method here sets it back.
        /// </summary>
        public void Remove_drawline_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (this.canremove)
            {
                return;
            }
            this.canremove = true;
            this.remotepath = (sender as Path);
            this.delete_path();
        }

        /// <summary>
        /// Clears every child of each tracked control's Tech_Canvas, which removes anything on
        /// those canvases and not only lines, then empties all line bookkeeping.
        /// </summary>
        public void TC_drawLineClear()
        {
            for (int i = 0; i < this.drawList.Count; i++)
            {
                this.drawList[i].Tech_Canvas.Children.Clear();
            }
            this.drawList.Clear();
            this.mapDrawLine.Clear();
            this.lineList.Clear();
            this.mylineList.Clear();
        }

        /// <summary>
        /// Redraws each line belonging to bctrl by reading its slots from mapDrawLine and calling
        /// reDrawPath on those mylineList entries. This depends on the slots matching mylineList,
        /// which RemoveLineIndex maintains after deletions. It does nothing when there are no lines
        /// or bctrl has none.
        /// </summary>
        public void TC_drawLineSlider(BaseControl bctrl, bool isSlider)
        {
            if (this.lineList.Count > 0 && this.mapDrawLine.ContainsKey(bctrl))
            {
                if (this.mapDrawLine[bctrl].Count > 0)
                {
                    for (int i = 0; i < this.mapDrawLine[bctrl].Count; i++)
                    {
                        int iTemp = this.mapDrawLine[bctrl][i];
                        this.mylineList[iTemp].reDrawPath();
                    }
                }
               
            }
            return;
        }

    }
}
