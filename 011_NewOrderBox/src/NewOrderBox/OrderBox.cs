/*
 * Loads per-symbol order-ticket defaults from INI files under Prop.AppManagerPath: the split-order
 * (iceberg) setting and the trade preferences for order type, default quantity and quantity step.
 * Both methods sort a symbol by its dotted prefix (TC.F, TC.O, TC.S.) and, for TC.S. symbols, by
 * QuasaVan.Util.GetBondsType into a key such as FUTURE, OPTION, STOCK, BOND or one of two exchange
 * prefixes. INI access goes through ReadSections, ReadKeys and ReadValue. Results land in the
 * fields nowenable, nowtype, nowqty and m_OrderTypeSelect and in the ticket's controls. Failures
 * are written to Func.SystemLogger and never rethrown.
 */
#region Using
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;

using Newtonsoft.Json.Bson;
#endregion

namespace NewOrderBox
{
    public partial class OrderBox
    {
        /// <summary>
        /// The owner of the ticket's dialogs: the window holding the ticket, or the main window when
        /// the ticket sits in the host's frame.
        /// </summary>
        private Window DialogOwner
        {
            get { return (this.Parent as Window) ?? Application.Current.MainWindow; }
        }

        /// <summary>
        /// Picks the split-order setting for one account and symbol and applies it to the iceberg
        /// panel, the slice combo and the shown quantity. SlicedSetting.ini is searched in the
        /// "brokerid-account" section when a section has exactly that name, and otherwise in the
        /// "ALL" section. Within the section, the exact symbol wins over the four-part wildcard,
        /// which wins over the instrument-type key. Any exception, including a null symbol failing
        /// at Split, is only logged.
        /// </summary>
        private void SlicedSetting(string brokerid, string account, string symbol)
        {
            try
            {
                // Only the empty string returns here, leaving the panel, the fields and the
                // controls exactly as they were.
                if (symbol == "")
                {
                    return;
                }
                // The file names are appended to Prop.AppManagerPath by plain concatenation, so
                // that path has to end with a directory separator for the files to be found.
                string filepath = Prop.AppManagerPath + "SlicedSetting.ini";
                string defaultfilepath = Prop.AppManagerPath + "SlicedSetting_default.ini";
                List<string> string_list = symbol.Split('.').ToList();

                // The wildcard key keeps the first four dot-separated parts and appends ".*":
                // "TC.F.A.B.C" gives "TC.F.A.B.*". With fewer than four parts, e.g. "TC.S.X", it
                // is empty and the next step makes it the symbol itself, so the wildcard test
                // repeats the symbol test.
                string strToCompare = string_list.Count < 4 ? "" : string_list[0] + "." + string_list[1] + "." + string_list[2] + "." + string_list[3] + ".*";

                if (strToCompare == "")
                {
                    strToCompare = symbol;
                }

                // SlicedSetting.ini takes precedence. The default file is used directly only when
                // the main file is absent, and otherwise only through GetDefauleSlicedSetting when
                // the main file yields nothing. With neither file present, nothing on the ticket
                // changes.
                if (File.Exists(filepath))
                {
                    string[] strlist = ReadSections(filepath);
                    string strResult = "";
                    // With both broker id and account empty this is "-", which the next test sends
                    // to the ALL section.
                    string brokerid_and_account = brokerid + "-" + account;
                    // A null section list leaves strResult empty, so control drops through to the
                    // default lookup below.
                    if (strlist != null)
                    {

                        if (brokerid_and_account != "" && brokerid_and_account != "-")
                        {
                            // Only a section named exactly "brokerid-account" selects this
                            // branch. The keys are then read from the section with exactly that
                            // name.
                            if (strlist.Any(s => s == brokerid_and_account))
                            {

                                string[] keylist = ReadKeys(brokerid_and_account, filepath);
                                if (keylist != null)
                                {

                                    // The key tests match any key that contains the candidate as a
                                    // substring, but the value is then read from the key with
                                    // exactly that name.
                                    if (keylist.Any(s => s.Contains(symbol)))
                                    {
                                        strResult = ReadValue(brokerid_and_account, symbol, filepath, "");
                                    }
                                    else if (keylist.Any(s => s.Contains(strToCompare)))
                                    {
                                        strResult = ReadValue(brokerid_and_account, strToCompare, filepath, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        // Unlike the ALL branches, FUTURE and OPTION are read here
                                        // without first checking that such a key is present.
                                        strResult = ReadValue(brokerid_and_account, "FUTURE", filepath, "");
                                        //  result from future setting
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        strResult = ReadValue(brokerid_and_account, "OPTION", filepath, "");
                                        // result from option setting
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        // GetBondsType decides the key: "" maps to STOCK, "0" to
                                        // BOND, and "1" to one of two fixed exchange-prefix keys.
                                        // Any other result, or a "1" symbol under neither prefix,
                                        // leaves strResult empty.
                                        string symboltype = QuasaVan.Util.GetBondsType(symbol);
                                        if (symboltype == "")
                                        {
                                            if (keylist.Any(s => s.Contains("STOCK")))
                                            {
                                                strResult = ReadValue(brokerid_and_account, "STOCK", filepath, "");
                                            }
                                        }
                                        else if (symboltype == "0")
                                        {
                                            if (keylist.Any(s => s.Contains("BOND")))
                                            {
                                                strResult = ReadValue(brokerid_and_account, "BOND", filepath, "");
                                            }
                                        }
                                        else if (symboltype == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                strResult = ReadValue(brokerid_and_account, "TC.S.SSE.204", filepath, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                strResult = ReadValue(brokerid_and_account, "TC.S.SZSE.131", filepath, "");
                                            }
                                        }

                                        //result from stock setting
                                    }
                                }
                            }
                            else
                            {

                                // A broker-account pair was given but no section has that exact
                                // name, so the ALL section is searched in the same order as above.
                                string[] keylist = ReadKeys("ALL", filepath);
                                if (keylist != null)
                                {

                                    if (keylist.Any(s => s.Contains(symbol)))
                                    {
                                        strResult = ReadValue("ALL", symbol, filepath, "");
                                    }
                                    else if (keylist.Any(s => s.Contains(strToCompare)))
                                    {
                                        strResult = ReadValue("ALL", strToCompare, filepath, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (keylist.Any(s => s.Contains("FUTURE")))
                                        {
                                            strResult = ReadValue("ALL", "FUTURE", filepath, "");
                                        }

                                        //  result from future setting
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (keylist.Any(s => s.Contains("OPTION")))
                                        {
                                            strResult = ReadValue("ALL", "OPTION", filepath, "");
                                        }

                                        // result from option setting
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        string symboltype = QuasaVan.Util.GetBondsType(symbol);

                                        if (symboltype == "")
                                        {
                                            if (keylist.Any(s => s.Contains("STOCK")))
                                            {
                                                strResult = ReadValue("ALL", "STOCK", filepath, "");
                                            }
                                        }
                                        else if (symboltype == "0")
                                        {
                                            if (keylist.Any(s => s.Contains("BOND")))
                                            {
                                                strResult = ReadValue("ALL", "BOND", filepath, "");
                                            }
                                        }
                                        else if (symboltype == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                strResult = ReadValue("ALL", "TC.S.SSE.204", filepath, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                strResult = ReadValue("ALL", "TC.S.SZSE.131", filepath, "");
                                            }
                                        }

                                        //result from stock setting
                                    }

                                }

                            }
                        }
                        else
                        {

                            // Reached when the pair is "-" because both broker id and account are
                            // empty.
                            string[] keylist = ReadKeys("ALL", filepath);
                            if (keylist != null)
                            {

                                if (keylist.Any(s => s.Contains(symbol)))
                                {
                                    strResult = ReadValue("ALL", symbol, filepath, "");
                                }
                                else if (keylist.Any(s => s.Contains(strToCompare)))
                                {
                                    strResult = ReadValue("ALL", strToCompare, filepath, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keylist.Any(s => s.Contains("FUTURE")))
                                    {
                                        strResult = ReadValue("ALL", "FUTURE", filepath, "");
                                    }

                                    //  result from future setting
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keylist.Any(s => s.Contains("OPTION")))
                                    {
                                        strResult = ReadValue("ALL", "OPTION", filepath, "");
                                    }

                                    // result from option setting
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {

                                    string symboltype = QuasaVan.Util.GetBondsType(symbol);

                                    if (symboltype == "")
                                    {
                                        if (keylist.Any(s => s.Contains("STOCK")))
                                        {
                                            strResult = ReadValue("ALL", "STOCK", filepath, "");
                                        }
                                    }
                                    else if (symboltype == "0")
                                    {
                                        if (keylist.Any(s => s.Contains("BOND")))
                                        {
                                            strResult = ReadValue("ALL", "BOND", filepath, "");
                                        }
                                    }
                                    else if (symboltype == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            strResult = ReadValue("ALL", "TC.S.SSE.204", filepath, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            strResult = ReadValue("ALL", "TC.S.SZSE.131", filepath, "");
                                        }
                                    }

                                    //result from stock setting
                                }

                            }

                        }
                    }

                    // Empty here means one of three things: no key matched, a section or key list
                    // was null, or the matched value itself was empty.
                    if (strResult == "")
                    {
                        strResult = GetDefauleSlicedSetting(brokerid, account, symbol);
                    }

                    if (strResult != "")
                    {
                        try
                        {
                            // The value holds comma-separated parts, and the text after the first
                            // colon of each of the first three is parsed. For example
                            // "a:1,b:2,c:100" gives enable 1, type 2 and qty 100. A parse failure
                            // is logged, and the fields assigned before it keep their new values
                            // while the rest keep their old ones.
                            string[] strarrsub = strResult.Split(',');
                            nowenable = Convert.ToInt32(strarrsub[0].Split(':')[1]);
                            nowtype = Convert.ToInt32(strarrsub[1].Split(':')[1]);
                            nowqty = Convert.ToInt32(strarrsub[2].Split(':')[1]);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }


                    }
                    else
                    {
                        // With no setting at all, splitting is off, the first slice type is
                        // selected and the shown quantity is 1.
                        nowenable = 0;
                        nowtype = 0;
                        nowqty = 1;
                    }


                    // Only a value of exactly 1 shows the iceberg panel; every other value
                    // collapses it.
                    if (nowenable == 1)
                    {
                       stackPanel_iceberg.Visibility=  System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    // These two controls follow the checkbox's current state rather than
                    // nowenable. A null IsChecked counts as unchecked.
                    if (checkBox_iceberg.IsChecked == true)
                    {
                        intUpDown_disclose.IsEnabled = ComboBox_slice.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_disclose.IsEnabled = ComboBox_slice.IsEnabled = false;
                    }
                    // The quantity and slice index are applied even when the panel has just been
                    // collapsed.
                    intUpDown_disclose.Value = nowqty;
                    ComboBox_slice.SelectedIndex = nowtype;
                }
                else if (File.Exists(defaultfilepath))
                {
                    string strResult = "";
                    // Without SlicedSetting.ini no section search takes place, and the whole
                    // result comes from GetDefauleSlicedSetting.
                    strResult = GetDefauleSlicedSetting(brokerid, account, symbol);

                    if (strResult != "")
                    {
                        try
                        {
                            string[] strarrsub = strResult.Split(',');
                            nowenable = Convert.ToInt32(strarrsub[0].Split(':')[1]);
                            nowtype = Convert.ToInt32(strarrsub[1].Split(':')[1]);
                            nowqty = Convert.ToInt32(strarrsub[2].Split(':')[1]);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        nowenable = 0;
                        nowtype = 0;
                        nowqty = 1;
                    }


                    // Same panel and control updates as in the main-file branch above.
                    if (nowenable == 1)
                    {
                        stackPanel_iceberg.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_iceberg.Visibility = System.Windows.Visibility.Collapsed;
                    }


                    if (checkBox_iceberg.IsChecked == true)
                    {
                        intUpDown_disclose.IsEnabled = ComboBox_slice.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_disclose.IsEnabled = ComboBox_slice.IsEnabled = false;
                    }
                    intUpDown_disclose.Value = nowqty;
                    ComboBox_slice.SelectedIndex = nowtype;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }


        /// <summary>
        /// Sets the ticket's order-type selection, default quantity and quantity step from
        /// TradePreference_default.ini, overlaid by TradePreference.ini, using the section chosen
        /// from the symbol's instrument type. A nonzero qty keeps the quantity already shown and
        /// changes only the order type and the step. A null symbol throws at StartsWith and lands
        /// in the reset branch at the end.
        /// </summary>
        public void GetTradePreferenceSetting(string symbol,int qty)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] Start");
                string SectionKey = "";

                // Options need the prefix "TC.O." here, while SlicedSetting accepts "TC.O". A
                // symbol matching no branch leaves SectionKey empty.
                if (symbol.StartsWith("TC.F"))
                {
                    SectionKey = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O."))
                {
                    SectionKey = "OPTION";
                }
                else if (symbol.StartsWith("TC.S."))
                {
                    string symboltype = QuasaVan.Util.GetBondsType(symbol);
                    if (symboltype == "")
                    {
                        SectionKey = "STOCK";
                    }
                    else if (symboltype == "0")
                    {
                        SectionKey = "BOND";
                    }
                    else if (symboltype == "1")
                    {
                        if (symbol.Contains("TC.S.SSE.204"))
                        {
                            SectionKey = "TC.S.SSE.204";
                        }
                        else if (symbol.Contains("TC.S.SZSE.131"))
                        {
                            SectionKey = "TC.S.SZSE.131";
                        }
                    }
                }

                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] Symbol = " + symbol + ", qty = " + qty + "sectionkey = " + SectionKey);



                // The default file is loaded first, so any section also present in
                // TradePreference.ini is replaced by the user's version below.
                string filepath = Prop.AppManagerPath + "TradePreference_default.ini";
                Dictionary<string, string> aDict = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> defaultDict = new Dictionary<string, Dictionary<string, string>>();

                if (File.Exists(filepath))
                {
                    string[] strsections = ReadSections(filepath);
                    if (strsections != null)
                    {
                        foreach (string ssection in strsections.ToList<string>())
                        {
                            string[] skeys = ReadKeys(ssection, filepath);
                            if (skeys != null)
                            {
                                // A fresh dictionary per section keeps sections from sharing one
                                // key set.
                                aDict = new Dictionary<string, string>();
                                foreach (string sskey in skeys.ToList<string>())
                                {

                                    aDict[sskey] = ReadValue(SectionKey, sskey, filepath, "");
                                    Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] default ssection = " + ssection + " sskey = " + sskey + " value= " + aDict[sskey]);
                                }
                                defaultDict[ssection] = aDict;
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] default ssection = " + ssection + " skey = null");
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] default ssection = null");
                    }
                }


                // Each section of the user file is read with its own name, and the values are
                // stored under that same section name.
                filepath = Prop.AppManagerPath + "TradePreference.ini";
                if (File.Exists(filepath))
                {
                    string[] strsections = ReadSections(filepath);
                    if (strsections != null)
                    {
                        foreach (string ssection in strsections.ToList<string>())
                        {
                            string[] skeys = ReadKeys(ssection, filepath);
                            if (skeys != null)
                            {
                                aDict = new Dictionary<string, string>();
                                foreach (string sskey in skeys.ToList<string>())
                                {

                                    aDict[sskey] = ReadValue(ssection, sskey, filepath, "");
                                    Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] ssection = " + ssection + " sskey = " + sskey + " value= " + aDict[sskey]);
                                }
                                // Whole-section replacement, not a per-key merge. If the default
                                // FUTURE section has PRICE and ORDER_QTY but the user's has only
                                // PRICE, ORDER_QTY disappears and the quantity falls back to 1. A
                                // user section whose key list is null leaves the default entry in
                                // place.
                                defaultDict[ssection] = aDict;
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] ssection = " + ssection + " skey = null");
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] ssection = null");
                    }
                }



                string strPrice = "", strQty = "", strIncrement = "";
                aDict = new Dictionary<string, string>();

                // An unclassified symbol has an empty SectionKey, so normally all three strings
                // stay empty and each fallback below applies.
                if (defaultDict.ContainsKey(SectionKey))
                {
                    aDict = defaultDict[SectionKey];

                    if (aDict.ContainsKey("PRICE"))
                    {
                        strPrice = aDict["PRICE"];
                    }
                    if (aDict.ContainsKey("ORDER_QTY"))
                    {
                        strQty = aDict["ORDER_QTY"];
                    }
                    if (aDict.ContainsKey("CHANGE_QTY"))
                    {
                        strIncrement = aDict["CHANGE_QTY"];
                    }
                }

                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] CHANGE_QTY = " + strIncrement);
                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] ORDER_QTY = " + strQty);
                Func.SystemLogger(Define.LogStatus.SYS, this, "[GetTradePreferenceSetting] PRICE = " + strPrice);

                if (strPrice != "")
                {
                    // PRICE has to be an integer string, e.g. "2" gives 2. Anything non-numeric
                    // throws here, which triggers the full reset in the catch block.
                    m_OrderTypeSelect = Convert.ToInt32(strPrice);
                }
                else
                {
                    m_OrderTypeSelect = 0;
                }


                // Only a qty of 0 loads the default quantity. The qty value itself is never
                // written to the control.
                if (qty == 0)
                {
                    if (strQty != "")
                    {
                        intUpDown_qty.Value = Convert.ToInt32(strQty);
                    }
                    else
                    {
                        intUpDown_qty.Value = 1;
                    }                    
                }

                if (strIncrement != "")
                {
                    // CHANGE_QTY sets the step of the quantity spinner; without it the step is 1.
                    intUpDown_qty.Increment = Convert.ToInt32(strIncrement);
                }
                else
                {
                    intUpDown_qty.Increment = 1;
                }

            }
            catch (Exception ex)
            {
                // Any failure resets all three values, including a quantity the caller had kept by
                // passing a nonzero qty, and even if some of them were already set above.
                intUpDown_qty.Increment = 1;
                intUpDown_qty.Value = 1;
                m_OrderTypeSelect = 0;

                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
