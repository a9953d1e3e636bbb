/*
 * Looks up per-symbol iceberg and sliced order settings in INI files under Prop.AppManagerPath.
 * Both methods walk the same ladder. They pick the section named "brokerid-account" if the file
 * has one, else "ALL". Within that section they try the symbol key, then a four-part product
 * wildcard key, then a class key chosen by the symbol's prefix. IcebergSetting prefers
 * IcebergSetting.ini and falls back to GetDefauleIcebergSetting. It parses the comma list it finds
 * into the four now_iceberg_* fields the control keeps, then pushes the ratio into
 * intUpDown_Variance. GetDefauleSlicedSetting reads only SlicedSetting_default.ini and returns the
 * raw value string for its caller to parse.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using QuasaVan;
using I4Framework;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Fills now_iceberg_enable, now_iceberg_type, now_iceberg_qty and now_iceberg_ratio for
        /// one broker, account and symbol, and copies the ratio into intUpDown_Variance. It returns
        /// nothing. Failures inside the outer try are logged and leave the fields as far as they
        /// got.
        /// </summary>
        private void IcebergSetting(string brokerid, string account, string symbol)
        {
            try
            {
                // An empty symbol returns at once, leaving the four fields and the control as they
                // were. A null symbol passes this test and throws at Split, which the outer catch
                // logs.
                if(symbol == "")
                    return;
                // Which of these two files exists picks the branch below. The working file wins
                // when both exist.
                string WorkingSetting = Prop.AppManagerPath + "IcebergSetting.ini";
                // Only the existence of this path is tested here. The default content itself comes
                // from GetDefauleIcebergSetting.
                string DefaultIcebergSetting_path = Prop.AppManagerPath + "IcebergSetting_default.ini";

                // Stays "" unless some lookup returns text. "" is the signal for falling back to
                // the default file and then to the hard-coded values.
                string content = "";

                List<string> symbol_split = symbol.Split('.').ToList();
                // The product key keeps the first four dot-separated parts and adds ".*". For
                // example, "TC.F.A.B.C" becomes "TC.F.A.B.*".
                string strProduct = symbol_split.Count < 4 ? "" : symbol_split[0] + "." + symbol_split[1] + "." + symbol_split[2] + "." + symbol_split[3] + ".*";
                // With fewer than four parts there is no product key, so the symbol itself is
                // used. The product test then repeats the symbol test.
                if (strProduct == "") strProduct = symbol;

                // If broker id and account are both empty, this joins to "-". The test below
                // treats that as having no identity.
                string brokerid_and_account = brokerid + "-" + account;
                if(File.Exists(WorkingSetting))
                {
                    string[] SectionsList;
                    // A null section list skips every lookup, so content stays "" and the default
                    // file is used.
                    SectionsList = ReadSections(WorkingSetting);
                    if (SectionsList != null)
                    {
                        // The null test always passes because concatenation never yields null.
                        // Only the "-" test can send control to the final ALL branch.
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            // Only a section named exactly "broker-account" routes here, and
                            // ReadKeys then uses that name.
                            if (SectionsList != null && SectionsList.Any(s => s == brokerid_and_account))
                            {
                                string[] KeysList;
                                // Once a broker section exists, only that section is searched. If
                                // none of its keys match, there is no retry in ALL, and content
                                // falls through to the default file.
                                KeysList = ReadKeys(brokerid_and_account, WorkingSetting);
                                if (KeysList != null)
                                {
                                    // Any() tests whether some key name contains the symbol as a
                                    // substring. ReadValue then asks for the symbol exactly, not
                                    // for the key that matched.
                                    if (KeysList.Any(s => s.Contains(symbol)))
                                    {
                                        // The branches form an else-if chain, so the first test
                                        // that passes decides the lookup. An empty value here does
                                        // not lead on to the product or class keys.
                                        content = ReadValue(brokerid_and_account, symbol, WorkingSetting, "");
                                    }
                                    else if (KeysList.Any(s => s.Contains(strProduct)))
                                    {
                                        // Product wildcard lookup. For "TC.F.A.B.C" this asks for
                                        // the key "TC.F.A.B.*" in the broker section.
                                        content = ReadValue(brokerid_and_account, strProduct, WorkingSetting, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        // StartsWith("TC.F") has no trailing dot, so any symbol
                                        // whose text begins that way comes here. The "TC.S." test
                                        // below does need the dot.
                                        if (KeysList.Any(s => s.Contains("FUTURE")))
                                        {
                                            content = ReadValue(brokerid_and_account, "FUTURE", WorkingSetting, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (KeysList.Any(s => s.Contains("OPTION")))
                                        {
                                            content = ReadValue(brokerid_and_account, "OPTION", WorkingSetting, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        // Util.GetBondsType picks the stock sub-class. "" selects
                                        // STOCK, "0" selects BOND, and "1" selects the two fixed
                                        // keys below. Any other value leaves content "".
                                        string stock_type = Util.GetBondsType(symbol);
                                        if (stock_type == "")
                                        {
                                            if (KeysList.Any(s => s.Contains("STOCK")))
                                            {
                                                content = ReadValue(brokerid_and_account, "STOCK", WorkingSetting, "");
                                            }
                                        }
                                        else if (stock_type == "0")
                                        {
                                            if (KeysList.Any(s => s.Contains("BOND")))
                                            {
                                                content = ReadValue(brokerid_and_account, "BOND", WorkingSetting, "");
                                            }
                                        }
                                        else if (stock_type == "1")
                                        {
                                            // The two fixed keys are read without checking
                                            // KeysList first, unlike the other class keys.
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                content = ReadValue(brokerid_and_account, "TC.S.SSE.204", WorkingSetting, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                content = ReadValue(brokerid_and_account, "TC.S.SZSE.131", WorkingSetting, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                string[] KeysList;
                                // No section matched the identity, so the same ladder runs against
                                // the shared ALL section of the working file.
                                KeysList = ReadKeys("ALL", WorkingSetting);
                                if (KeysList != null)
                                {
                                    // Same substring test as the broker branch. The exact symbol
                                    // is what gets read.
                                    if (KeysList.Any(s => s.Contains(symbol)))
                                    {
                                        content = ReadValue("ALL", symbol, WorkingSetting, "");
                                    }
                                    else if (KeysList.Any(s => s.Contains(strProduct)))
                                    {
                                        content = ReadValue("ALL", strProduct, WorkingSetting, "");
                                    }
                                    else if (symbol.StartsWith("TC.F"))
                                    {
                                        if (KeysList.Any(s => s.Contains("FUTURE")))
                                        {
                                            content = ReadValue("ALL", "FUTURE", WorkingSetting, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O"))
                                    {
                                        if (KeysList.Any(s => s.Contains("OPTION")))
                                        {
                                            content = ReadValue("ALL", "OPTION", WorkingSetting, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S."))
                                    {
                                        // Same sub-class split as the broker branch, applied to
                                        // the ALL section.
                                        string stock_type = Util.GetBondsType(symbol);
                                        if (stock_type == "")
                                        {
                                            if (KeysList.Any(s => s.Contains("STOCK")))
                                            {
                                                content = ReadValue("ALL", "STOCK", WorkingSetting, "");
                                            }
                                        }
                                        else if (stock_type == "0")
                                        {
                                            if (KeysList.Any(s => s.Contains("BOND")))
                                            {
                                                content = ReadValue("ALL", "BOND", WorkingSetting, "");
                                            }
                                        }
                                        else if (stock_type == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                content = ReadValue("ALL", "TC.S.SSE.204", WorkingSetting, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                content = ReadValue("ALL", "TC.S.SZSE.131", WorkingSetting, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string[] KeysList;
                            // Empty broker and account ("-") skip the section search entirely and
                            // go straight to ALL.
                            KeysList = ReadKeys("ALL", WorkingSetting);
                            if (KeysList != null)
                            {
                                // From here the ladder matches the ALL lookup above, step for
                                // step.
                                if (KeysList.Any(s => s.Contains(symbol)))
                                {
                                    content = ReadValue("ALL", symbol, WorkingSetting, "");
                                }
                                else if (KeysList.Any(s => s.Contains(strProduct)))
                                {
                                    content = ReadValue("ALL", strProduct, WorkingSetting, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (KeysList.Any(s => s.Contains("FUTURE")))
                                    {
                                        content = ReadValue("ALL", "FUTURE", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (KeysList.Any(s => s.Contains("OPTION")))
                                    {
                                        content = ReadValue("ALL", "OPTION", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    // Sub-class choice for TC.S. symbols when there is no
                                    // identity, same as the other branches.
                                    string stock_type = Util.GetBondsType(symbol);
                                    if (stock_type == "")
                                    {
                                        if (KeysList.Any(s => s.Contains("STOCK")))
                                        {
                                            content = ReadValue("ALL", "STOCK", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "0")
                                    {
                                        if (KeysList.Any(s => s.Contains("BOND")))
                                        {
                                            content = ReadValue("ALL", "BOND", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            content = ReadValue("ALL", "TC.S.SSE.204", WorkingSetting, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            content = ReadValue("ALL", "TC.S.SZSE.131", WorkingSetting, "");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Covers every miss in the working file: a null section list, no matching key,
                    // an unmatched class, or an empty value. The default file is then consulted.
                    if(content == "")
                    {
                        content = GetDefauleIcebergSetting(brokerid, account, symbol);
                    }

                    if (content != "")
                    {
                        // The content is a comma list of "name:value" pairs read by position. For
                        // example, "a:1,b:0,c:5,d:3" sets enable 1, type 0, qty 5 and ratio 3.
                        string[] obj = content.Split(',');
                        try
                        {
                            // Only the text after each first colon is used; the names before it
                            // are ignored. Fields beyond the list's length keep their previous
                            // values rather than being reset.
                            if (obj.Length >= 1)
                            {
                                // A pair without a colon throws IndexOutOfRangeException and a
                                // non-integer value throws FormatException. Fields already
                                // assigned keep their new values, and later ones keep their old
                                // ones.
                                now_iceberg_enable = Convert.ToInt32((obj[0]).Split(':')[1]);
                            }
                            if (obj.Length >= 2)
                            {
                                now_iceberg_type = Convert.ToInt32((obj[1]).Split(':')[1]);
                            }
                            if (obj.Length >= 3)
                            {
                                now_iceberg_qty = Convert.ToInt32((obj[2]).Split(':')[1]);
                            }
                            if (obj.Length >= 4)
                            {
                                now_iceberg_ratio = Convert.ToInt32((obj[3]).Split(':')[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse error is only logged. Execution continues, and the control
                            // is still set from whatever ratio the field now holds.
                            Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // These hard-coded values apply when neither file gave any text: iceberg
                        // off, type 0, quantity 1 and ratio 1.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }
                    // Runs after parsing and after the hard-coded defaults, so the control always
                    // reflects the current now_iceberg_ratio on this path.
                    this.intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else if(File.Exists(DefaultIcebergSetting_path))
                {
                    // There is no working file, so only the default lookup is tried. Its result is
                    // parsed exactly as above.
                    content = GetDefauleIcebergSetting(brokerid, account, symbol);

                    if (content != "")
                    {
                        // Same positional "name:value" parsing as the working-file branch. A
                        // shorter list leaves the remaining fields unchanged.
                        string[] obj = content.Split(',');
                        try
                        {
                            if (obj.Length >= 1)
                            {
                                now_iceberg_enable = Convert.ToInt32((obj[0]).Split(':')[1]);
                            }
                            if (obj.Length >= 2)
                            {
                                now_iceberg_type = Convert.ToInt32((obj[1]).Split(':')[1]);
                            }
                            if (obj.Length >= 3)
                            {
                                now_iceberg_qty = Convert.ToInt32((obj[2]).Split(':')[1]);
                            }
                            if (obj.Length >= 4)
                            {
                                now_iceberg_ratio = Convert.ToInt32((obj[3]).Split(':')[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged, not rethrown. The control below still receives the current
                            // ratio.
                            Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // Same hard-coded values as the working-file branch when the default
                        // lookup is empty.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }
                    // Keeps the control in step with now_iceberg_ratio, as the working-file branch
                    // does.
                    this.intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else
                {
                    // Neither file exists, so the fields and intUpDown_Variance keep whatever
                    // values they held before this call.
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[IcebergSetting] FileNotExist");
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the whole method, including a null symbol and errors from
                // ReadSections, ReadKeys, ReadValue or GetDefauleIcebergSetting.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }


        /// <summary>
        /// Returns the raw setting string from SlicedSetting_default.ini for this broker, account
        /// and symbol, or "" when nothing matches. It uses the same section and key ladder as
        /// IcebergSetting, and the caller parses the string.
        /// </summary>
        private string GetDefauleSlicedSetting(string brokerid, string account, string symbol)
        {
            string DefaultSlicedSetting_path = Prop.AppManagerPath + "SlicedSetting_default.ini";
            // Aliased so that every ReadKeys and ReadValue call below reads the default file.
            // There is no working file in this method.
            string WorkingSetting = DefaultSlicedSetting_path;
            string[] SectionsList;
            // Called before the try block and before the existence check below. Anything it throws
            // reaches the caller instead of the logger.
            SectionsList = ReadSections(WorkingSetting);

            string[] KeysList;
            string tmp = "";

            // Also outside the try: a null symbol throws here to the caller. The product key is
            // built as in IcebergSetting, so "TC.O.A.B.C" gives "TC.O.A.B.*".
            List<string> symbol_split = symbol.Split('.').ToList();
            string strProduct = symbol_split.Count < 4 ? "" : symbol_split[0] + "." + symbol_split[1] + "." + symbol_split[2] + "." + symbol_split[3] + ".*";
            if (strProduct == "") strProduct = symbol;

            // Empty broker id and account join to "-", which sends the lookup straight to ALL
            // below.
            string brokerid_and_account = brokerid + "-" + account;
            try
            {
                // Both a section list and the file are required. If either is missing, nothing is
                // read and "" is returned.
                if (SectionsList != null && File.Exists(DefaultSlicedSetting_path))
                {
                    if (brokerid_and_account != null && brokerid_and_account != "-")
                    {
                        // An exact section name match restricts the search to that section. A miss
                        // inside it returns "" without trying ALL.
                        if (SectionsList.Any(s => s == brokerid_and_account))
                        {
                            KeysList = ReadKeys(brokerid_and_account, WorkingSetting);
                            if (KeysList != null)
                            {
                                // Substring test on key names, followed by an exact read of the
                                // symbol key. The first passing branch of the chain decides the
                                // result.
                                if (KeysList.Any(s => s.Contains(symbol)))
                                {
                                    tmp = ReadValue(brokerid_and_account, symbol, WorkingSetting, "");
                                }
                                else if (KeysList.Any(s => s.Contains(strProduct)))
                                {
                                    tmp = ReadValue(brokerid_and_account, strProduct, WorkingSetting, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (KeysList.Any(s => s.Contains("FUTURE")))
                                    {
                                        tmp = ReadValue(brokerid_and_account, "FUTURE", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (KeysList.Any(s => s.Contains("OPTION")))
                                    {
                                        tmp = ReadValue(brokerid_and_account, "OPTION", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    // "" selects STOCK, "0" selects BOND, and "1" selects the two
                                    // fixed keys read without a KeysList check. Other values
                                    // return "".
                                    string stock_type = Util.GetBondsType(symbol);
                                    if (stock_type == "")
                                    {
                                        if (KeysList.Any(s => s.Contains("STOCK")))
                                        {
                                            tmp = ReadValue(brokerid_and_account, "STOCK", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "0")
                                    {
                                        if (KeysList.Any(s => s.Contains("BOND")))
                                        {
                                            tmp = ReadValue(brokerid_and_account, "BOND", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            tmp = ReadValue(brokerid_and_account, "TC.S.SSE.204", WorkingSetting, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            tmp = ReadValue(brokerid_and_account, "TC.S.SZSE.131", WorkingSetting, "");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No section named after the identity, so the shared ALL section is
                            // searched with the same ladder.
                            KeysList = ReadKeys("ALL", WorkingSetting);
                            if (KeysList != null)
                            {
                                if (KeysList.Any(s => s.Contains(symbol)))
                                {
                                    tmp = ReadValue("ALL", symbol, WorkingSetting, "");
                                }
                                else if (KeysList.Any(s => s.Contains(strProduct)))
                                {
                                    tmp = ReadValue("ALL", strProduct, WorkingSetting, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (KeysList.Any(s => s.Contains("FUTURE")))
                                    {
                                        tmp = ReadValue("ALL", "FUTURE", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (KeysList.Any(s => s.Contains("OPTION")))
                                    {
                                        tmp = ReadValue("ALL", "OPTION", WorkingSetting, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    // Same sub-class split for TC.S. symbols, against ALL.
                                    string stock_type = Util.GetBondsType(symbol);
                                    if (stock_type == "")
                                    {
                                        if (KeysList.Any(s => s.Contains("STOCK")))
                                        {
                                            tmp = ReadValue("ALL", "STOCK", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "0")
                                    {
                                        if (KeysList.Any(s => s.Contains("BOND")))
                                        {
                                            tmp = ReadValue("ALL", "BOND", WorkingSetting, "");
                                        }
                                    }
                                    else if (stock_type == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            tmp = ReadValue("ALL", "TC.S.SSE.204", WorkingSetting, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            tmp = ReadValue("ALL", "TC.S.SZSE.131", WorkingSetting, "");
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // No usable identity ("-"), so only the ALL section is consulted.
                        KeysList = ReadKeys("ALL", WorkingSetting);
                        if (KeysList != null)
                        {
                            if (KeysList.Any(s => s.Contains(symbol)))
                            {
                                tmp = ReadValue("ALL", symbol, WorkingSetting, "");
                            }
                            else if (KeysList.Any(s => s.Contains(strProduct)))
                            {
                                tmp = ReadValue("ALL", strProduct, WorkingSetting, "");
                            }
                            else if (symbol.StartsWith("TC.F"))
                            {
                                if (KeysList.Any(s => s.Contains("FUTURE")))
                                {
                                    tmp = ReadValue("ALL", "FUTURE", WorkingSetting, "");
                                }
                            }
                            else if (symbol.StartsWith("TC.O"))
                            {
                                if (KeysList.Any(s => s.Contains("OPTION")))
                                {
                                    tmp = ReadValue("ALL", "OPTION", WorkingSetting, "");
                                }
                            }
                            else if (symbol.StartsWith("TC.S."))
                            {
                                // Same sub-class split for TC.S. symbols when there is no
                                // identity.
                                string stock_type = Util.GetBondsType(symbol);
                                if (stock_type == "")
                                {
                                    if (KeysList.Any(s => s.Contains("STOCK")))
                                    {
                                        tmp = ReadValue("ALL", "STOCK", WorkingSetting, "");
                                    }
                                }
                                else if (stock_type == "0")
                                {
                                    if (KeysList.Any(s => s.Contains("BOND")))
                                    {
                                        tmp = ReadValue("ALL", "BOND", WorkingSetting, "");
                                    }
                                }
                                else if (stock_type == "1")
                                {
                                    if (symbol.Contains("TC.S.SSE.204"))
                                    {
                                        tmp = ReadValue("ALL", "TC.S.SSE.204", WorkingSetting, "");
                                    }
                                    else if (symbol.Contains("TC.S.SZSE.131"))
                                    {
                                        tmp = ReadValue("ALL", "TC.S.SZSE.131", WorkingSetting, "");
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors from ReadKeys, ReadValue or Util.GetBondsType are logged. tmp keeps
                // whatever it held, usually "".
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // "" means no setting was found or the file was absent. The caller must treat that as
            // its own default case.
            return tmp;
        }
    }
}
