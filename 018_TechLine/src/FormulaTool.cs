/*
 * Wraps the native CalculateFormula export of FormulaTool.dll. Calculate passes both strings and
 * both numbers straight through and returns its double.
 */
using System;
using System.Runtime.InteropServices;

namespace TechLine
{
    /// <summary>
    /// 公式輔助工具
    /// </summary>
    class FormulaTool : IDisposable
    {
        /// <summary>
        /// 輔助工具實體
        /// </summary>
        /// <param name="strVerify">驗證方法</param>
        /// <param name="strFormula">公式</param>
        /// <param name="dbValA">參數值1</param>
        /// <param name="dbValB">參數值2</param>
        [DllImport("FormulaTool.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern double CalculateFormula(string strVerify, string strFormula, double dbValA, double dbValB);
        public FormulaTool() { }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // No native handle is held. Suppressing finalization here only keeps the finalizer
            // from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 解構子
        /// </summary>
        ~FormulaTool()
        {
            Dispose(false);
        }

        public double Calculate(string strVerify, string strFormula, double dbValA, double dbValB)
        {
            // Default P/Invoke marshalling sends these strings as ANSI. If the DLL cannot be
            // loaded, the call throws DllNotFoundException.
            return CalculateFormula(strVerify, strFormula, dbValA, dbValB);
        }
    }
}
