// Stand-in for the outside INI library's broker error-code table (ReadINI.ErrCode), not the library itself:
// it reads ErrCode.ini beside this assembly, "[<broker key>]" sections of "<code>=<text>" lines.
using System;
using System.Collections.Generic;
using System.IO;

namespace ReadINI
{
    public class ErrCode
    {
        /// <summary>Error texts by broker key, then by code.</summary>
        public static Dictionary<string, Dictionary<string, string>> dict_broker_errCode = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrCode.ini"));

        public static Dictionary<string, Dictionary<string, string>> Load(string path)
        {
            Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(path))
                return table;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    table[line.Substring(1, line.Length - 2)] = section = new Dictionary<string, string>();
                else if (section != null && line.Contains("=") && !line.StartsWith(";"))
                    section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return table;
        }
    }
}
