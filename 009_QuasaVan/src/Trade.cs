/*
 * Finds the trading core installation, creates the COM trade API objects from it, connects them
 * using settings from the app's global data, and offers two helpers used when showing execution
 * text and placing orders. GetTradeAPI and RegisterTradeAPI both build a registry key from the
 * TCSystemName setting, adding "_SIM" in simulation sessions, read the core executable path from
 * that key, and then look in the executable's Components folder. GetTradeAPI loads the wrapper
 * object through the loader DLL found there, or creates it directly, while GetTradeAPI2 first runs
 * a registration batch file from that folder and then creates the plain TradeAPI class. Connect
 * and Connect2 are the matching connect calls for the two object types; each returns the API's own
 * result, or Defines.CONNECT_RETURN_FAIL for a null object or an exception.
 */
using I4Framework;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Diagnostics;
using Newtonsoft.Json;
using System.IO;
using TCTradeAPILib;

namespace QuasaVan
{
    /// <summary>
    /// Every member is static, so the class is used without instances; its two static fields are
    /// set when the type is first used.
    /// </summary>
    public class Trade
    {
        /// <summary>
        /// Incremented by each Connect call that gets a non-null API object and written into both
        /// of its log lines, so the start and the result of one attempt carry the same number.
        /// </summary>
        static int count=0;
        /// <summary>
        /// Evaluated once, when the type is initialised, from the current Windows identity;
        /// RegisterTradeAPI reads this stored value and never checks again.
        /// </summary>
        static bool IsInRole_Administrator = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
        /// <summary>
        /// Declares COM's standard IDispatch interface by its well-known IID; with
        /// InterfaceIsIUnknown, the members map in order to the vtable slots after IUnknown's, so
        /// the declared methods must keep this order, and any added one must come after them.
        /// </summary>
        [ComImport,   ////對應DLL內的EXPORTS函數庫, 又引稱動態連結    
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch
        {
            int GetTypeInfoCount();

            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo, [In, MarshalAs(UnmanagedType.U4)] int lcid);

            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames, [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);

            //剩下的不宣告, 主程式怎用只用宣告的函數
        }

        /// <summary>
        /// Win32 call that adds a folder to this process's DLL search path; GetTradeAPI calls it
        /// before the first LoadApi call, when P/Invoke resolves ApiLoader64.dll, so the loader and
        /// the DLLs it pulls in are searched for in the core's Components folder.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Takes the core folder and a DLL name and returns the created object as IDispatch, which
        /// GetTradeAPI then casts to the wrapper class.
        /// </summary>
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IDispatch LoadApi(string TCorePath, string DllName);
        /// <summary>
        /// Does all the path resolving and object creation on a separate thread, which runs in the
        /// multithreaded COM apartment unless set otherwise, and blocks the caller on Join, so the
        /// captured TradeAPI variable is assigned before it is returned.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx GetTradeAPI()
        {
            TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
            Thread GetTradeAPIThread = new Thread(() =>
            {
                try
                {
                    string SessionTypeValue = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
                    // A simulation session adds the suffix without any check, so "ABC" becomes
                    // "ABC_SIM", and that name selects the registry key read next.
                    if (SessionTypeValue == "SIM")
                    {
                        TCSystemName += "_SIM";
                    }

                    // Registry.GetValue returns null when the key is absent and returns the ""
                    // default when the key exists without a TCore value, so only a missing key
                    // leads to the WOW6432Node lookup.
                    object v = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                    string tcore_exefile = "";
                    if (v != null)
                    {
                        tcore_exefile = v.ToString();
                    }
                    else
                    {//如果windows 7是32位 一定跑不進來。如果windows又是64位,先試一次64
                        // WOW6432Node is where HKLM\Software entries of 32-bit installs are kept
                        // on 64-bit Windows; if this also gives null, the path stays empty.
                        v = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", "");
                        if (v != null)
                        {
                            tcore_exefile = v.ToString();
                        }                        
                    }
                    

                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[GetTradeAPI] tcore_exefile=" + tcore_exefile);

                    // When the recorded file is missing, the same path with TCore64.exe in place
                    // of TCore.exe is tried; an empty path stays empty through Replace, and the
                    // next check catches it.
                    if (File.Exists(tcore_exefile) == false)
                    {
                        //20160923 因為tcore有可能是64位元,所以多測一次 64位元的執行檔名
                        tcore_exefile = tcore_exefile.Replace("TCore.exe", "TCore64.exe");
                    }

                    if (string.IsNullOrEmpty(tcore_exefile))
                    {
                        // The root path is joined without a separator, so a root of C:\App\ gives
                        // C:\App\TCoreRelease\TCore.exe, and the root must already end with a
                        // backslash.
                        tcore_exefile = Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                    }

                    // This test runs for any missing file, not just the empty case: a registry
                    // path D:\X\TCore.exe that fails both earlier checks skips the root TCore.exe
                    // and lands on the root TCore64.exe here.
                    if (File.Exists(tcore_exefile) == false)
                    { //如果X32上面還沒裝 TCore,就試試裝有 X64 TCore的 file path
                        tcore_exefile = Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";
                    }

                    // A folder to look in exists only when the executable is there; otherwise the
                    // wrapper is created straight from its COM class.
                    if (File.Exists(tcore_exefile))
                    {
                        FileInfo FI = new FileInfo(tcore_exefile);
                        if (File.Exists(FI.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(FI.DirectoryName + @"\Components");                        
                            // The core folder, not Components, is passed along with the wrapper
                            // DLL name; if the cast on the next line fails it throws, and the
                            // catch below creates a new wrapper instead.
                            IDispatch ret = LoadApi(FI.DirectoryName, @"TCTradeWrapperAPI.dll");
                            TradeAPI = (TCTradeWrapperAPILib.CTCTradeAPIEx)ret;                            
                            Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[GetTradeAPI] use ApiLoader.dll");
                        }
                        else
                        {
                            TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                            Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[GetTradeAPI] 1 new api");
                        }                     
                    }
                    else
                    {                        
                        TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[GetTradeAPI] 2 new api");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
                    // Any exception on the path-resolving route ends with a directly created
                    // wrapper, so this branch also hands the caller an object rather than null.
                    TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx(); //遇到錯誤代表 TCOre 的執行檔路徑有問題,直接用最後版的 TCoreAPI.dll
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[GetTradeAPI] new api");
                }
            });
            // Join keeps the method from returning until the lambda has finished; without it,
            // TradeAPI could still be null when it is returned.
            GetTradeAPIThread.Start();
            GetTradeAPIThread.Join();
            return TradeAPI;            
        }

        /// <summary>
        /// Registration finishes before the TradeAPI object is created. RegisterTradeAPI logs and
        /// swallows its own exceptions, so an exception caught here comes from the constructor, and
        /// the caller then gets null.
        /// </summary>
        public static TCTradeAPILib.TradeAPI GetTradeAPI2()
        { //20150803 
            try
            {
                //20150730 將所有交易集中在 com obj 呼叫,user 不再需要做這件事
                RegisterTradeAPI();
                TCTradeAPILib.TradeAPI tradeAPI = new TCTradeAPILib.TradeAPI();
                return tradeAPI;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return null;
        }       

        /// <summary>
        /// Connects a wrapper object using the host from the TCHostAddress setting ("." when it is
        /// not set), the system name with "_SIM" added in simulation sessions, and the service key.
        /// Returns the API's own result, or CONNECT_RETURN_FAIL (0) when the object is null or any
        /// step throws.
        /// </summary>
        public static int Connect(TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI, int ConnectType = Defines.CONNECT_RETURN_CONNECTING)
        {
            try
            {
                if (TradeAPI == null)
                {
                    return Defines.CONNECT_RETURN_FAIL;
                }

                count++;
                string SessionTypeValue = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
                if (SessionTypeValue == "SIM")
                {
                    TCSystemName += "_SIM";
                }

                // The stored service key is RSA-decrypted first; when that gives null or an empty
                // string, the stored value is sent unchanged.
                string regServiceKey = Util.RSADecrypt(Prop.AppServiceKey);
                if (string.IsNullOrEmpty(regServiceKey))
                {
                    regServiceKey = Prop.AppServiceKey;
                }

                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "TCoreAPI Trade Connect (" + count + ") Start ConnectType=1");
                int connRet = TradeAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString(), TCSystemName, regServiceKey, 1);
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "TCoreAPI Trade Connect (" + count + ") ret=" + connRet + " ConnectType=1");
                return connRet;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
                return Defines.CONNECT_RETURN_FAIL;
            }
        }

        /// <summary>
        /// Takes the same steps as Connect for a TradeAPI object from GetTradeAPI2, but forwards
        /// ConnectType to the API and writes progress to Trace rather than the system log, which
        /// receives only exceptions; count is left unchanged.
        /// </summary>
        public static int Connect2(TCTradeAPILib.TradeAPI TradeAPI, int ConnectType = Defines.CONNECT_RETURN_CONNECTING)
        {//20150806 post for win2003
            try
            {
                if (TradeAPI == null)
                {
                    return Defines.CONNECT_RETURN_FAIL;
                }
                Trace.WriteLine("TCoreAPI Trade Connect2 Start");
                string SessionTypeValue = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
                if (SessionTypeValue == "SIM")
                {
                    TCSystemName += "_SIM";
                }

                string regServiceKey = Util.RSADecrypt(Prop.AppServiceKey);
                if (string.IsNullOrEmpty(regServiceKey))
                {
                    regServiceKey = Prop.AppServiceKey;
                }                

                int connRet = TradeAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString(), TCSystemName, regServiceKey, ConnectType);
                Trace.WriteLine("TCoreAPI Trade Connect2 ret=" + connRet);
                return connRet;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
                return Defines.CONNECT_RETURN_FAIL;
            }
        }

        /// <summary>
        /// Maps an execution type, such as the Defines.TRADE_EXEC_TYPE_* values, to display text
        /// from the app's resources, returning "" if the lookup throws.
        /// </summary>
        public static string GetExecTypeText(int ExecType)
        {
            try
            {
                // The key is the number appended to a fixed prefix, so ExecType 3 reads resource
                // "TCoreAPI.k3", and "" is passed as the default.
                return Func.GetResource("TCoreAPI.k" + ExecType, "").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Finds the core executable the same way GetTradeAPI does, except that there is no
        /// fallback to the app root folder, then runs Components\RegTAPI32.bat from beside it and
        /// waits for it to exit. Nothing runs when the executable or the batch file is missing, and
        /// every exception is logged and swallowed, so callers cannot tell whether registration
        /// took place.
        /// </summary>
        private static void RegisterTradeAPI()
        {//20140730: 將所有交易集中在 com obj 呼叫,user 不再需要做這件事            
            try
            {
                string SessionTypeValue = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString();
                // The suffix is added only when the name does not already end with "SIM": "ABC"
                // becomes "ABC_SIM", while "ABC_SIM" is left as it is.
                if (SessionTypeValue == "SIM" && !TCSystemName.EndsWith("SIM"))
                {
                    TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToString() + "_SIM";
                }

                object v = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                string tcore_exefile = "";
                if (v != null)
                {
                    tcore_exefile = v.ToString();
                }
                else
                {
                    v = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", "");
                    if (v != null)
                    {
                        tcore_exefile = v.ToString();
                    }
                }
                if (File.Exists(tcore_exefile) == false)
                {
                    tcore_exefile = tcore_exefile.Replace("TCore.exe", "TCore64.exe");
                }

                // With no fallback path here, a missing registry entry and a missing file mean the
                // method returns without running anything.
                if (File.Exists(tcore_exefile))
                {
                    FileInfo FI = new FileInfo(tcore_exefile);
                    string batfile_path = FI.DirectoryName + @"\Components\RegTAPI32.bat";
                    if (File.Exists(batfile_path))
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[RegisterTradeAPI] start register " + batfile_path);
                        //執行系統命令
                        System.Diagnostics.ProcessStartInfo processInfo = new ProcessStartInfo();
                        processInfo.FileName = batfile_path;
                        FileInfo fileInfo = new FileInfo(batfile_path);
                        // The batch file runs with its own folder as the working directory, so
                        // relative paths inside it resolve against Components.
                        processInfo.WorkingDirectory = fileInfo.DirectoryName;
                        processInfo.UseShellExecute = false;
                        processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        processInfo.CreateNoWindow = true;
                        if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                        {
                            processInfo.Verb = "runas";
                        }
                        Process process = System.Diagnostics.Process.Start(processInfo);
                        // WaitForExit blocks until the batch file ends, so GetTradeAPI2 creates
                        // its object only after registration has finished; Close then releases the
                        // process handle.
                        process.WaitForExit();
                        process.Close();
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", "[RegisterTradeAPI] end register " + batfile_path);
                    }
                    else
                    {//20151120 for win2003
                        Func.SystemLogger(I4Framework.Define.LogStatus.INFO, "TCoreAPI.Trade", batfile_path + " 不存在");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, "TCoreAPI.Trade", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 20170321
        /// </summary>
        public static bool CheckMarketOrder(TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI, String BrokerID, String Account, String Symbol, Window ParentWindow=null)
        {
            // Starts by allowing the order; only an explicit refusal in the warning dialog turns
            // this off.
            bool PlaceOrder = true;
            try
            {
                // The query key joins broker and account with a hyphen, so broker "B1" and account
                // "123" give "B1-123"; an empty reply means no warning, and the order goes ahead
                // without a dialog.
                string NoMarktTransMsg = TradeAPI.GetNoMarketTrans(BrokerID + "-" + Account, Symbol);
                // Account is passed through Util.MaskID before logging, while the broker, the
                // symbol and the reply are logged as given.
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, null, "[CheckMarketOrder] brokerid=" + BrokerID + " account=" + Util.MaskID(Account) + " symbol=" + Symbol + " result=" + NoMarktTransMsg);

                if (NoMarktTransMsg != "")
                {
                    // When no parent window is passed, Prop.MainWindow becomes the dialog's owner.
                    Window Owner = ParentWindow;
                    if (Owner == null)
                        Owner = Prop.MainWindow;
                    Window WarnMsg = Util.ShowMarketDialogMessage(NoMarktTransMsg, Owner, Symbol);
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, null, "[CheckMarketOrder] DialogResult=" + WarnMsg.DialogResult);

                    // A null DialogResult, as from a window closed without a result, and a true
                    // result both leave PlaceOrder true; only false blocks the order.
                    if (WarnMsg.DialogResult != null && WarnMsg.DialogResult == false)
                    {
                        PlaceOrder = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null TradeAPI, is logged, and the method
                // still returns PlaceOrder, which is true whenever the failure came before the
                // dialog answered false.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return PlaceOrder;
        }

    }
}
