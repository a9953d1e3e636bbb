/*
 * Holds the bindable view-model data for an option profit-and-loss chart or table.
 * ChartSettingData keeps the user's settings: list type, volatility shock, sigma, dates, elapsed
 * days and the selected row. Some of its setters trigger recalculation, either directly through
 * PricePLList.CalcPL and CalcGreeks or indirectly through a dispatcher message. PricePLData is one
 * price level with its P&L and Greeks. Its display strings are computed in their getters from the
 * raw values, so each value setter raises PropertyChanged for the string properties that depend on
 * it. The value-holding setters return early when the value is unchanged, so nothing is notified
 * or recalculated in that case.
 */
using System;
using System.ComponentModel;


using Order;
using QuasaVan;
using I4Framework;
using System.Windows.Media;

namespace OptionTrader
{
    // Chart에 사용되는 설정 데이터
    public class ChartSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when no one is subscribed;
        /// the name strings passed in must match property names exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        // 리스트 타입(0 차트, 1 테이블)
        private int _ListType = 0;
        public int ListType
        {
            get => _ListType;
            set
            {
                if (_ListType == value) return;
                _ListType = value;
                Notify("ListType");
            }
        }        

        // 변동성(%)
        private decimal _VolShock = 0.00M;
        public decimal VolShock
        {
            get => _VolShock;
            set
            {
                if (_VolShock == value) return;
                _VolShock = value;
                Notify("VolShock");

                // Unlike Sigma and PassDay, this setter does not recalculate directly; it posts an
                // OptionData message tagged "OptionTrader_ChangeVolShock" at ContextIdle
                // dispatcher priority, so any reaction runs later on the dispatcher rather than
                // inside this setter.
                Func.SendMessage(this, Define.MessageType.OptionData, null, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_ChangeVolShock");
            }
        }

        // 기초자산 변동폭(σ(Sigma))
        private decimal _Sigma;
        public decimal Sigma
        {
            get => _Sigma;
            set
            {
                if (_Sigma == value) return;
                _Sigma = value;
                Notify("Sigma");

                // Recomputes P&L and then Greeks on the shared PricePLList right away, on the
                // thread that set Sigma.
                PricePLList.CalcPL();
                PricePLList.CalcGreeks();
            }
        }

        // 시작 날짜
        private DateTime _StartDate;
        public DateTime StartDate
        {
            get => _StartDate;
            set
            {
                if (_StartDate == value) return;
                _StartDate = value;
                Notify("StartDate");
            }
        }

        // 끝 날짜
        private DateTime _EndDate;
        public DateTime EndDate
        {
            get => _EndDate;
            set
            {
                if (_EndDate == value) return;
                _EndDate = value;
                Notify("EndDate");
            }
        }

        // 선택된 날짜
        private DateTime _SelectDate;
        public DateTime SelectDate
        {
            get => _SelectDate;
            set
            {
                if (_SelectDate == value) return;
                _SelectDate = value;
                Notify("SelectDate");
            }
        }

        // 경과일
        private int _PassDay;
        public int PassDay
        {
            get
            {
                // The getter also clamps a negative stored value to 0 and writes it back, so a
                // negative value is never returned.
                if (_PassDay < 0) _PassDay = 0;
                return _PassDay;
            }
            set
            {
                // The equality check runs before clamping: if 0 is stored and -3 is assigned, -3
                // differs from 0, so it is stored, clamped back to 0, and PassDay is still
                // notified and P&L and Greeks are recalculated.
                if (_PassDay == value) return;
                _PassDay = value;

                if (_PassDay < 0) _PassDay = 0;
                Notify("PassDay");

                // Recalculation happens only on this path; other code that changes _PassDay
                // directly, such as the PassDayMax setter, does not recalculate.
                PricePLList.CalcPL();
                PricePLList.CalcGreeks();
            }
        }

        // 경과일 최대값
        private int _PassDayMax;
        public int PassDayMax
        {
            get =>_PassDayMax;
            set
            {
                if (_PassDayMax == value) return;
                _PassDayMax = value;

                // A negative maximum resets both the maximum and PassDay to 0; otherwise PassDay
                // is lowered to the new maximum, so PassDay 10 with a maximum set to 7 becomes 7.
                // The backing field is written directly, so no P&L or Greek recalculation follows,
                // although PassDay is notified.
                if(_PassDayMax < 0)
                {
                    _PassDayMax = 0;
                    _PassDay = 0;
                }

                if(_PassDay > _PassDayMax)
                {
                    _PassDay = _PassDayMax;
                }

                Notify("PassDay");
                Notify("PassDayMax");
            }
        }

        // Grid에서 선택된 손익의 Index
        private int _TargetPriceIndex = -1;
        /// <summary>
        /// Starts at -1, which no grid row index can match; it is independent of TargetPriceData,
        /// so setting one does not update the other.
        /// </summary>
        public int TargetPriceIndex
        {
            get => _TargetPriceIndex;
            set
            {
                if (_TargetPriceIndex == value) return;
                _TargetPriceIndex = value;
                Notify("TargetPriceIndex");
            }
        }

        private PricePLData _TargetPriceData = null;
        public PricePLData TargetPriceData
        {
            get => _TargetPriceData;
            set
            {
                // Compares by reference, because PricePLData does not override equality.
                if (_TargetPriceData == value) return;
                _TargetPriceData = value;
                Notify("TargetPriceData");
            }
        }

        // 변동성 콤보박스에서 선택된 위치
        private int _VolShockIndex = 0;
        public int VolShockIndex
        {
            get => _VolShockIndex;
            set
            {
                if (_VolShockIndex == value) return;
                _VolShockIndex = value;

                // Maps the combo index to a shock percentage: 0 to 3 map to themselves, 4 to 5, 5
                // to 7 and 6 to 10. Any other index is stored but leaves VolShock unchanged.
                // Assigning VolShock goes through its setter, so its notification and message come
                // before VolShockIndex is notified.
                switch (_VolShockIndex)
                {
                    case 0:
                        VolShock = 0M;
                        break;
                    case 1:
                        VolShock = 1M;
                        break;
                    case 2:
                        VolShock = 2M;
                        break;
                    case 3:
                        VolShock = 3M;
                        break;
                    case 4:
                        VolShock = 5M;
                        break;
                    case 5:
                        VolShock = 7M;
                        break;
                    case 6:
                        VolShock = 10M;
                        break;
                }

                Notify("VolShockIndex");
            }
        }

        // Delta 툴팁
        private string _DeltaToolTip = Func.GetResource("OptionTrader.k18061", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        /// <summary>
        /// The backing text is read from a resource once, when the object is created, with
        /// "[currency]" replaced by the current culture's currency symbol; the other three tooltips
        /// work the same way.
        /// </summary>
        public string DeltaToolTip
        {
            get => _DeltaToolTip;
            set
            {
                if (_DeltaToolTip == value) return;
                _DeltaToolTip = value;
                Notify("DeltaToolTip");
            }
        }

        // Gamma 툴팁
        private string _GammaToolTip = Func.GetResource("OptionTrader.k18071", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        public string GammaToolTip
        {
            get => _GammaToolTip;
            set
            {
                if (_GammaToolTip == value) return;
                _GammaToolTip = value;
                Notify("GammaToolTip");
            }
        }

        // Theta 툴팁
        private string _ThetaToolTip = Func.GetResource("OptionTrader.k18081", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        public string ThetaToolTip
        {
            get => _ThetaToolTip;
            set
            {
                if (_ThetaToolTip == value) return;
                _ThetaToolTip = value;
                Notify("ThetaToolTip");
            }
        }

        // Vega 툴팁
        private string _VegaToolTip = Func.GetResource("OptionTrader.k18091", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        public string VegaToolTip
        {
            get => _VegaToolTip;
            set
            {
                if (_VegaToolTip == value) return;
                _VegaToolTip = value;
                Notify("VegaToolTip");
            }
        }
    }

    /// <summary>
    /// One row or point of the P&amp;L view, holding a price level with the P&amp;L, Delta and
    /// Greek values computed for it and their formatted display strings.
    /// </summary>
    public class PricePLData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        // 실시간 데이터 구분
        public bool _IsRealTime = false;

        // 가격
        private decimal _Price;

        // 가격 변동폭
        private decimal _Percent;

        // 손익
        private decimal _PL;

        // 델타(거래선물 포함)
        private decimal _DeltaFuture;

        // 델타
        private decimal _Delta;

        // 감마
        private decimal _Gamma;

        // 세타
        private decimal _Theta;

        // 베가
        private decimal _Vega;

        // 변동성
        private decimal _VolShock;

        // 손익의 +, -, 0 구분
        private int _PLColor;

        // 손익 배수
        private decimal _PriceFactor;

        // 델타 툴팁
        private string _DeltaToolTip;
        // 감마 툴팁
        private string _GammaToolTip;
        // 세타 툴팁
        private string _ThetaToolTip;
        // 베가 툴팁
        private string _VegaToolTip;

        // 생성자
        public PricePLData(decimal price, decimal pricefactor, decimal percent, bool isrealtime)
        {
            // The stored price is the raw, unscaled value; the Price getter applies the factor.
            // The shock and sign code start at 0, and each instance loads its own tooltip texts.
            _Price = price;
            _Percent = percent;
            _VolShock = 0M;
            _IsRealTime = isrealtime;
            _PLColor = 0;
            _PriceFactor = pricefactor;
            _DeltaToolTip = Func.GetResource("OptionTrader.k18061", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _GammaToolTip = Func.GetResource("OptionTrader.k18071", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _ThetaToolTip = Func.GetResource("OptionTrader.k18081", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
            _VegaToolTip = Func.GetResource("OptionTrader.k18091", "").ToString().Replace("[currency]", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol);
        }

        // 실시간 구분
        public bool IsRealTime
        {
            // This flag selects the ColorPrice branch. Its setter notifies only IsRealTime, so a
            // bound ColorPrice does not refresh from this setter alone.
            get => _IsRealTime;
            set
            {
                if (_IsRealTime == value) return;
                _IsRealTime = value;
                Notify("IsRealTime");
            }
        }

        // Row의 Title
        public string RowTitle
        {
            // Always empty; the setter discards the value.
            get => "";
            set
            {
            }
        }

        // Price
        public decimal Price
        {
            // Returns the raw price times PriceFactor, rounded to Common.tick_size_len_underlying
            // decimals away from zero. For example, 250.125 × 1 with 2 decimals gives 250.13. The
            // setter compares against the raw value and does not notify PriceString2.
            get => Math.Round(_Price * PriceFactor, Common.tick_size_len_underlying, MidpointRounding.AwayFromZero);
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
                Notify("PriceString");
            }
        }

        // Percent
        public decimal Percent
        {
            get => _Percent;
            set
            {
                if (_Percent == value) return;
                // Notifies only the derived strings, not Percent itself.
                _Percent = value;
                Notify("PercentString");
                Notify("PriceString");
            }
        }
        public string PercentString
        {
            // Blank while a volatility shock is set or when the percent is zero; a positive value
            // gets a "+", so 2.5 gives "+2.5%" and -1 gives "-1%".
            get => VolShock != 0 ? "" : (Percent == 0 ? "" : (Percent > 0 ? "+" : "") + Percent + "%");
            set
            {
            }
        }
        public string PriceString
        {
            // Price with the percent in brackets, for example "250.13(+2.5%)". It is blank while a
            // shock is set or when the scaled price is 0.
            get => VolShock != 0 ? "" : (Price == 0 ? "" : Price.ToString() + (Percent != 0 ? "(" + PercentString + ")" : ""));
            set
            {

            }
        }
        public string PriceString2
        {

            // The same as PriceString but without the percent part.
            get => VolShock != 0 ? "" : (Price == 0 ? "" : Price.ToString());
            set
            {

            }
        }

        // PL
        public decimal PL
        {
            get => _PL;
            set
            {
                if (_PL == value) return;
                _PL = value;
                Notify("PLString");

                // +, -, 0 구분, -, 0, +
                PLColor = _PL == 0 ? 0 : _PL > 0 ? 1 : 2;
            }
        }
        public string PLString
        {
            // Uses the current culture's "N" number format, with group separators and the
            // culture's default number of decimals.
            get => PL.ToString("N");
            set
            {
            }
        }

        // 델타(거래선물 포함)
        public decimal DeltaFuture
        {
            get => _DeltaFuture;
            set
            {
                if (_DeltaFuture == value) return;
                _DeltaFuture = value;
                Notify("DeltaFutureString");
            }
        }
        public string DeltaFutureString
        {
            // Rounds to 4 decimals through double, then formats with Common.frac_Delta decimals; a
            // frac_Delta above 4 only pads with zeros.
            get => string.Format("{0:F" + Common.frac_Delta + "}", Math.Round((double)DeltaFuture, 4, MidpointRounding.AwayFromZero));
            set
            {
            }
        }

        // 델타
        public decimal Delta
        {
            get => _Delta;
            set
            {
                if (_Delta == value) return;
                _Delta = value;
                Notify("DeltaString");
            }
        }
        public string DeltaString
        {
            // Rounds to 2 decimals through double, away from zero, then formats with "N"; Gamma,
            // Theta and Vega are shown the same way.
            get => Math.Round((double)Delta, 2, MidpointRounding.AwayFromZero).ToString("N");
            set
            {
            }
        }

        // 감마
        public decimal Gamma
        {
            get => _Gamma;
            set
            {
                if (_Gamma == value) return;
                _Gamma = value;
                Notify("GammaString");
            }
        }
        public string GammaString
        {
            get => Math.Round((double)Gamma, 2, MidpointRounding.AwayFromZero).ToString("N");
            set
            {
            }
        }

        // 세타
        public decimal Theta
        {
            get => _Theta;
            set
            {
                if (_Theta == value) return;
                _Theta = value;
                Notify("ThetaString");
            }
        }
        public string ThetaString
        {
            get => Math.Round((double)Theta, 2, MidpointRounding.AwayFromZero).ToString("N");
            set
            {
            }
        }

        // 베가
        public decimal Vega
        {
            get => _Vega;
            set
            {
                if (_Vega == value) return;
                _Vega = value;
                Notify("VegaString");
            }
        }
        public string VegaString
        {
            get => Math.Round((double)Vega, 2, MidpointRounding.AwayFromZero).ToString("N");
            set
            {
            }
        }

        // 변동성
        public decimal VolShock
        {
            get => _VolShock;
            set
            {
                if (_VolShock == value) return;
                _VolShock = value;
                Notify("VolShock");
                // The percent and price strings are blanked while a shock is nonzero, so they are
                // notified along with the shock itself.
                Notify("VolShockString");
                Notify("PercentString");
                Notify("PriceString");
                Notify("PriceString2");
            }
        }
        public string VolShockString
        {
            // Shows "-" for no shock; otherwise a signed percent, so 5 gives "+5%".
            get => VolShock == 0 ? "-" : (VolShock > 0 ? "+" : "") + VolShock + "%";
            set
            {

            }
        }

        // 손익의 +, -, 0 구분
        public int PLColor
        {
            get => _PLColor;
            set
            {
                if (_PLColor == value) return;
                _PLColor = value;
                Notify("PLColor");
            }
        }

        // 손익 배수
        public decimal PriceFactor
        {
            get => _PriceFactor;
            set
            {
                if (_PriceFactor == value) return;
                _PriceFactor = value;
                // Price and its strings are computed from the factor, so they are notified as
                // well.
                Notify("PriceFactor");
                Notify("Price");
                Notify("PriceString");
                Notify("PriceString2");
            }
        }

        // 텍스트의 색상
        public SolidColorBrush ColorPrice
        {
            get
            {
                // Real-time rows take their brush from Common.target.ColorTradingPrice_Underlying,
                // with codes 0 to 4 choosing among par, up, down, upper-limit and lower-limit
                // brushes; any other code uses the par brush. Other rows use
                // OptionTrader.Foreground. Because of "as", a resource that is not a
                // SolidColorBrush yields null.
                if(IsRealTime)
                {
                    SolidColorBrush brush = Func.GetResource("DataGridFG", null) as SolidColorBrush;

                    switch (Common.target.ColorTradingPrice_Underlying)
                    {
                        case 0:
                            brush = Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                            break;
                        case 1:
                            brush = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                            break;
                        case 2:
                            brush = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                            break;
                        case 3:
                            brush = Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush;
                            break;
                        case 4:
                            brush = Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush;
                            break;
                        default:
                            brush = Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                            break;
                    }

                    return brush;
                }
                else
                {
                    return Func.GetResource("OptionTrader.Foreground", null) as SolidColorBrush;
                }

            }
            set
            {
            }
        }

        // Delta 툴팁
        public string DeltaToolTip
        {
            // Per-row copies of the same resource texts that ChartSettingData loads; changing them
            // here does not affect the settings object.
            get => _DeltaToolTip;
            set
            {
                if (_DeltaToolTip == value) return;
                _DeltaToolTip = value;
                Notify("DeltaToolTip");
            }
        }

        // Gamma 툴팁
        public string GammaToolTip
        {
            get => _GammaToolTip;
            set
            {
                if (_GammaToolTip == value) return;
                _GammaToolTip = value;
                Notify("GammaToolTip");
            }
        }

        // Theta 툴팁
        public string ThetaToolTip
        {
            get => _ThetaToolTip;
            set
            {
                if (_ThetaToolTip == value) return;
                _ThetaToolTip = value;
                Notify("ThetaToolTip");
            }
        }

        // Vega 툴팁
        public string VegaToolTip
        {
            get => _VegaToolTip;
            set
            {
                if (_VegaToolTip == value) return;
                _VegaToolTip = value;
                Notify("VegaToolTip");
            }
        }
    }
}
