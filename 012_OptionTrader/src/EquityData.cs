/*
 * Holds account equity figures (excess equity, open trade equity and risk) for WPF data binding,
 * and exposes formatted text for each, plus a brush chosen by the sign of open trade equity. Each
 * decimal setter stores a changed value and raises PropertyChanged for the matching string
 * property, so bound views re-read the formatted text. The isint flag is read from an application
 * setting at construction and can be changed later through ChangeDecima. It selects whole-number
 * or decimal formatting. Int64.MinValue acts as a marker value that is shown as "-".
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace OptionTrader
{
    //자산 현황
    //최상위

    public class EquityData : INotifyPropertyChanged
    {
        private decimal _ExcessEquity;    //가용자산
        private decimal _OpenTradeEquity; //평가손익
        private decimal _Risk;            //위험도   

        /// <summary>
        /// Updated only by the OpenTradeEquity setter, which picks it from the value's sign.
        /// </summary>
        private SolidColorBrush _OpentradeEquityColor;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; without the null check an unbound
        /// instance would throw.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// When true, the two equity strings use "N0" (no decimals); when false they use "N", which
        /// uses the culture's default decimal digits.
        /// </summary>
        bool isint = true;
        public EquityData()
        {

            _ExcessEquity = default(decimal);
            _OpenTradeEquity = default(decimal);
            _Risk = default(decimal);
            _OpentradeEquityColor = Brushes.White;
            // Only the exact text "1" selects whole-number formatting; any other setting value
            // selects decimals.
            string st = I4Framework.Func.GetAppCommonProperty("OrderManager_IsDecimal", "1").ToString();
            if (st.ToString() == "1")
                isint = true;
            else
                isint = false;
        }




        //가용자산
        public decimal ExcessEquity
        {
            get
            {
                return _ExcessEquity;
            }
            set
            {
                // Skipping equal values avoids raising change notifications when nothing changed.
                if (_ExcessEquity == value)
                    return;
                _ExcessEquity = value;
                Notify("ExcessEquity");
                Notify("ExcessEquityString");
            }


        }

        //평가손익  
        public decimal OpenTradeEquity
        {
            get
            {
                return _OpenTradeEquity;
            }
            set
            {
                if (_OpenTradeEquity == value)
                    return;
                _OpenTradeEquity = value;
                Notify("OpenTradeEquityString");


                // Zero and the Int64.MinValue marker both use white. For example, 1500 gets the
                // first converted brush and -1500 gets the second.
                if ((_OpenTradeEquity == 0)
                    || (_OpenTradeEquity == Int64.MinValue))
                {
                    OpentradeEquityColor = Brushes.White;
                    return;
                }
                                               
                if (_OpenTradeEquity > 0)
                {
                    OpentradeEquityColor = new BrushConverter().ConvertFromString("#FF5555") as SolidColorBrush;
                    return; 
                }
                
                if (_OpenTradeEquity < 0)
                {
                    OpentradeEquityColor = new BrushConverter().ConvertFromString("#55CC55") as SolidColorBrush;
                    return; 
                }
            }
        }

        /// <summary>
        /// The stored numbers don't change here, so no setter fires; the string notifications are
        /// raised explicitly so bound text is reformatted.
        /// </summary>
        public void ChangeDecima(bool IsInt)
        {
            isint = IsInt;
            resednotify();
        }


        private void resednotify()
        {
            Notify("ExcessEquityString");
            Notify("OpenTradeEquityString");
        }

        //위험도
        public decimal Risk
        {
            get
            {
                return _Risk;
            }
            set
            {
                if (_Risk == value)
                    return;
                _Risk = value;
                Notify("RiskString");
            }
        }
        public string ExcessEquityString
        {
            get
            {
                // The Int64.MinValue marker is shown as "-" instead of a huge negative number.
                if (ExcessEquity == Int64.MinValue)
                    return "-";
                if (isint)
                    return ExcessEquity.ToString("N0");
                else
                    return ExcessEquity.ToString("N");
            }
            set
            {
            }
        }

        public string OpenTradeEquityString
        {
            get
            {
                if (OpenTradeEquity == Int64.MinValue)
                    return "-";
                if (isint)
                    return _OpenTradeEquity.ToString("N0");
                else
                    return _OpenTradeEquity.ToString("N");

            }
            set
            {
            }
        }

        public string RiskString
        {
            get
            {
                if (Risk == Int64.MinValue)
                    return "-";


                // The value is printed as stored, with three decimals and a percent sign appended,
                // not multiplied by 100: 1.23456 becomes "1.235%". The isint flag does not affect
                // it.
                return _Risk.ToString("F3") + "%";

            }
            set
            {
            }
        }


        public SolidColorBrush OpentradeEquityColor
        {
            get
            {
                return _OpentradeEquityColor;
            }
            set
            {
                // Brushes are compared by reference, so a newly converted brush always counts as a
                // change.
                if (_OpentradeEquityColor == value)
                    return;
                _OpentradeEquityColor = value;
                Notify("OpentradeEquityColor");
            }
        }
    }
}
