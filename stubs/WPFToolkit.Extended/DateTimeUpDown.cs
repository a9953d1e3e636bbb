// Stand-in for the Xceed WPF toolkit's DateTimeUpDown, not the toolkit itself: a DateTime? up-down control
// shown in a standard format or, with Format Custom, in FormatString; the buttons step the smallest unit the
// format shows (second, minute, hour, else day).
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        Custom, FullDateTime, LongDate, LongTime, MonthDay, RFC1123, ShortDate, ShortTime, SortableDateTime,
        UniversalSortableDateTime, YearMonth
    }

    /// <summary>The base's Format(value) under another name, as the control's Format is its property.</summary>
    public abstract class DateTimeUpDownBase : UpDownBase<DateTime>
    {
        protected sealed override string Format(DateTime value)
        {
            return FormatDate(value);
        }

        protected abstract string FormatDate(DateTime value);
    }

    public class DateTimeUpDown : DateTimeUpDownBase
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DateTimeFormat),
            typeof(DateTimeUpDown), new FrameworkPropertyMetadata(DateTimeFormat.FullDateTime));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string),
            typeof(DateTimeUpDown), new FrameworkPropertyMetadata(""));

        static DateTimeUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(DateTimeUpDown), new FrameworkPropertyMetadata(DateTime.MinValue));
            MaximumProperty.OverrideMetadata(typeof(DateTimeUpDown), new FrameworkPropertyMetadata(DateTime.MaxValue));
        }

        public new DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private string Pattern()
        {
            DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
            switch (Format)
            {
                case DateTimeFormat.Custom: return string.IsNullOrEmpty(FormatString) ? info.FullDateTimePattern : FormatString;
                case DateTimeFormat.LongDate: return info.LongDatePattern;
                case DateTimeFormat.LongTime: return info.LongTimePattern;
                case DateTimeFormat.MonthDay: return info.MonthDayPattern;
                case DateTimeFormat.RFC1123: return info.RFC1123Pattern;
                case DateTimeFormat.ShortDate: return info.ShortDatePattern;
                case DateTimeFormat.ShortTime: return info.ShortTimePattern;
                case DateTimeFormat.SortableDateTime: return info.SortableDateTimePattern;
                case DateTimeFormat.UniversalSortableDateTime: return info.UniversalSortableDateTimePattern;
                case DateTimeFormat.YearMonth: return info.YearMonthPattern;
                default: return info.FullDateTimePattern;
            }
        }

        protected override bool TryParse(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text, Pattern(), CultureInfo.CurrentCulture, DateTimeStyles.None, out value)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }

        protected override string FormatDate(DateTime value)
        {
            return value.ToString(Pattern(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The step argument is ignored. The unit comes from letters in the pattern: s, then m,
        /// then h or H, else one day, so a pattern such as HH:mm moves a minute per click. The
        /// toolkit's DateTimeUpDown instead steps the date part under the caret. A step past
        /// DateTime's range leaves the value as it was.
        /// </summary>
        protected override DateTime Add(DateTime value, DateTime step, bool up)
        {
            string pattern = Pattern();
            TimeSpan unit = pattern.Contains("s") ? TimeSpan.FromSeconds(1) : pattern.Contains("m") ? TimeSpan.FromMinutes(1)
                : pattern.IndexOf("h", StringComparison.OrdinalIgnoreCase) >= 0 ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1);
            try { return up ? value + unit : value - unit; }
            catch (ArgumentOutOfRangeException) { return value; }
        }
    }
}
