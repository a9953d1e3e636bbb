/*
 * Turns one command string from a native caller into a call on Encrypt. The string is split on
 * "||": the first item is the command name and the rest are its arguments. For string commands,
 * the text Encrypt returns is handed to SetSharedMem in EncryptInterface64.dll, and that call's
 * return code is passed back. File commands return 1 once the call completes. The result stays 0
 * when there are fewer than three items, when the name is unknown, or when a file command lacks
 * exactly four items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EncryptLib
{
    public static class COM64InterfaceClass
    {
        [DllImport("EncryptInterface64.dll")]
        private static extern int SetSharedMem(string value);
        public static int EntryPoint(string sParam)
        {
             List<string> list = new List<string>();
            int startIndex = 0;
            // Splitting stops at a leading "||" or the first empty field, and the rest stays one
            // item: "a||||b" yields "a" and "||b".
            for (int i = sParam.IndexOf("||"); i > startIndex; i = sParam.IndexOf("||", startIndex))
            {
                list.Add(sParam.Substring(startIndex, i - startIndex));
                startIndex = i + 2;
            }
            if (startIndex < sParam.Length)
                list.Add(sParam.Substring(startIndex));

            int ret = 0;
            if (list.Count < 3)
                return ret;
            Encrypt ect = new Encrypt();
            if (list[0] == "GetEncodeString")
            {
                ret = SetSharedMem(ect.GetEncodeString(list[1], list[2]));
            }
            else if(list[0] == "GetDecodeString")
            {
                ret = SetSharedMem(ect.GetDecodeString(list[1], list[2]));
            }
            else if (list[0] == "AesEncryptFile")
            {
                // File commands take the name plus three arguments, so any other count leaves the
                // result 0.
                if (list.Count == 4)
                {
                    ect.AesEncryptFile(list[1], list[2], list[3]);
                    ret = 1;
                }
            }
            else if (list[0] == "AesDecryptFile")
            {
                if (list.Count == 4)
                {
                    ect.AesDecryptFile(list[1], list[2], list[3]);
                    ret = 1;
                }
            }
            else if (list[0] == "GetAesDecryptFileData")
            {
                ret = SetSharedMem(ect.GetAesDecryptFileData(list[1], list[2]));
            }
            else if(list[0] == "GetAppVry")
            {
                ret = SetSharedMem(ect.GetAppVry(list[1], list[2]));
            }
            return ret;
        }
    }
}
