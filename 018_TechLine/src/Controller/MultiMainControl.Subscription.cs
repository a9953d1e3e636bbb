/*
 * Subscribes a symbol's live quotes, and Greeks when enabled, then queues a minute-bar or day-bar
 * history request for the quote worker. All instances share one static owner hash and a static
 * waiting list, both guarded by locking that list. The owner, or the first control to find the
 * slot free, runs DoQuoteAPIJob at once. Any other control registers its hash and keeps its
 * recovery timer running. Both branches enqueue the job before this check, and any exception is
 * logged and swallowed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuasaVan;
using System.Diagnostics;

using TechLine.Container;
using static I4Framework.Define;

namespace TechLine.Controller
{
    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {
        #region RegistOrder

        public void RegistOrder(string symbol, string stime, string etime, int type)
        {
            try
            {
                this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder Begin:" + symbol + ":sTime:" + stime + ":eTime:" + etime });
                TCQuoteWrapperAPILib.DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                // Symbols containing ".O." get type 3, which the Greeks branch treats as an
                // option; every other symbol gets 9.
                if (symbol.IndexOf(".O.") < 0)
                    dataParameters.SecurityType = 9;
                else
                    dataParameters.SecurityType = 3;
                dataParameters.Symbol = symbol;
                // The live subscription is made before the times are parsed, so it stays in place
                // even if parsing below throws.
                QuasaVan.Quote.SubSymbol(QuoteAPI, 1, symbol);
                this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder SubSymbol:" + symbol });
                // The TC_Greeks setting gates this block; GreeksType is set only when a Greeks
                // subscription is made.
                if (TC_Greeks)
                {
                    if (dataParameters.SecurityType == 3) // 選擇權
                    {
                        dataParameters.GreeksType = TC_GreeksType; 
                        QuasaVan.Quote.SubGreeks(QuoteAPI, symbol, TC_GreeksType); // 只有在選擇權才會訂閱
                        this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder Option SubGreeks:" + symbol });
                    }
                    else if (dataParameters.SecurityType != 1 && QuoteAPI.isUnderlying(symbol) == 1) // 不是股票的情況
                    {
                        // Non-option symbols still get Greeks when QuoteAPI reports them as an
                        // underlying (isUnderlying returns 1).
                        dataParameters.GreeksType = TC_GreeksType;
                        QuasaVan.Quote.SubGreeks(QuoteAPI, symbol, TC_GreeksType);
                        this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder Not Stock SubGreeks:" + symbol });
                    }                   
                }              
                // int.Parse throws on empty or non-numeric times; the catch below logs it, and no
                // history job is enqueued.
                dataParameters.StartTime = int.Parse(stime);
                dataParameters.EndTime = int.Parse(etime);

                // Type 4 requests minute bars (DataType 4); any other value, not only 5, falls
                // through to day bars (DataType 5).
                if (type == 4)
                {
                    this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder MinK Recovery:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime });
                    QuoteAPIJob job = new QuoteAPIJob();
                    job.JobType = QuoteAPIJobType.SubQuote;
                    job.DataType = 4;
                    job.DataParameters = dataParameters;
                    // The job is enqueued before the ownership check, so it is waiting whether it
                    // is dispatched now or later.
                    m_qQuoteAPIJob.Enqueue(job);

                    // The static waiting list is also the lock object for the shared owner hash,
                    // so every instance sees one consistent owner.
                    lock(MultiMainControl.m_listRecoveringHashCode)
                    {
                        // GetHashCode identifies this control instance; 0 means no instance owns
                        // recovery, and the current owner may enter again.
                        if (MultiMainControl.m_nRecoveringHashCode == 0 || MultiMainControl.m_nRecoveringHashCode == this.GetHashCode())
                        {
                            MultiMainControl.m_nRecoveringHashCode = this.GetHashCode();
                            if (m_timerRecoverData.IsEnabled)
                                m_timerRecoverData.Stop();
                            DoQuoteAPIJob();
                        }
                        else
                        {
                            // The Contains check keeps a control from being listed twice when it
                            // registers several orders while another instance owns recovery.
                            if (!MultiMainControl.m_listRecoveringHashCode.Contains(this.GetHashCode()))
                            {
                                MultiMainControl.m_listRecoveringHashCode.Add(this.GetHashCode());
                                if (!m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Start();
                            }
                        }
                    }
                }
                else 
                {
                    this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder DayK Recovery:" + symbol + ":" + dataParameters.StartTime + "~" + dataParameters.EndTime });
                    QuoteAPIJob job = new QuoteAPIJob();
                    job.JobType = QuoteAPIJobType.SubQuote;
                    job.DataType = 5;
                    job.DataParameters = dataParameters;
                    m_qQuoteAPIJob.Enqueue(job);

                    lock (MultiMainControl.m_listRecoveringHashCode)
                    {
                        if (MultiMainControl.m_nRecoveringHashCode == 0 || MultiMainControl.m_nRecoveringHashCode == this.GetHashCode())
                        {
                            MultiMainControl.m_nRecoveringHashCode = this.GetHashCode();
                            if (m_timerRecoverData.IsEnabled)
                                m_timerRecoverData.Stop();
                            DoQuoteAPIJob();
                        }
                        else
                        {
                            if (!MultiMainControl.m_listRecoveringHashCode.Contains(this.GetHashCode()))
                            {
                                MultiMainControl.m_listRecoveringHashCode.Add(this.GetHashCode());
                                if (!m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Start();
                            }
                        }
                    }
                }

                this.SystemLogger(LogStatus.LOG_INFO, this, new string[] { m_Name + ":RegistOrder End:" + symbol + ":" + stime + "~" + etime });
                // This line is reached only when nothing above threw, so a failed registration
                // leaves m_stopQuoteData untouched.
                m_stopQuoteData.Restart();
            }
            catch (System.Exception ex)
            {
                // The error is logged and not rethrown, so callers cannot tell failure from
                // success.
                this.SystemLogger(LogStatus.LOG_ERROR, this, new string[] { ex.Message + " " + ex.StackTrace });
            }            
        }

        #endregion
    }
}
