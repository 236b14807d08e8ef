using System;
using System.Globalization;

namespace Qualefen.UI
{
    /// <summary>
    /// Writes a time span as clock-style text: "83.46", "1:23.46" or "0:01:23.46" for 83.456 s
    /// with two decimals. The seconds are rounded before they are split, so 59.999 s with two
    /// decimals gives "1:00.00".
    /// </summary>
    public static class TimeSpanExtensions
    {
        public static string ToSecondsString(this TimeSpan timeSpan, int precision)
            => Format(timeSpan, TimeSpanDisplayUnit.Seconds, precision);

        public static string ToMinutesAndSecondsString(this TimeSpan timeSpan, int precision)
            => Format(timeSpan, TimeSpanDisplayUnit.MinutesAndSeconds, precision);

        public static string ToHoursMinutesAndSecondsString(this TimeSpan timeSpan, int precision)
            => Format(timeSpan, TimeSpanDisplayUnit.HoursMinutesAndSeconds, precision);

        /// <summary>
        /// A negative precision counts as none.
        /// </summary>
        private static string Format(TimeSpan timeSpan, TimeSpanDisplayUnit unit, int precision)
        {
            precision = Math.Max(0, precision);
            double seconds = Math.Round(Math.Abs(timeSpan.TotalSeconds), precision, MidpointRounding.AwayFromZero);
            string sign = timeSpan < TimeSpan.Zero && seconds > 0 ? "-" : string.Empty;
            string decimals = precision > 0 ? "." + new string('0', precision) : string.Empty;
            CultureInfo culture = CultureInfo.CurrentCulture;

            switch (unit)
            {
                case TimeSpanDisplayUnit.Seconds:
                    return sign + seconds.ToString("0" + decimals, culture);
                case TimeSpanDisplayUnit.MinutesAndSeconds:
                    double minutes = Math.Floor(seconds / 60);
                    return sign + minutes.ToString("0", culture) + ":" + (seconds - minutes * 60).ToString("00" + decimals, culture);
                default:
                    double hours = Math.Floor(seconds / 3600);
                    double hourMinutes = Math.Floor((seconds - hours * 3600) / 60);
                    return sign + hours.ToString("0", culture) + ":" + hourMinutes.ToString("00", culture) + ":" + (seconds - hours * 3600 - hourMinutes * 60).ToString("00" + decimals, culture);
            }
        }
    }
}
