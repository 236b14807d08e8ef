/*
 * Tests the TimeSpanExtensions string formats. Format switches the thread to the invariant culture
 * so the decimal separator is always a point, then restores the previous culture in finally even
 * if the formatter throws.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Qualefen.UI.Tests
{
    public class TimeSpanExtensionsTests
    {
        private static string Format(Func<TimeSpan, int, string> format, double seconds, int precision)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                return format(TimeSpan.FromSeconds(seconds), precision);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LapTimesAreWrittenInClockStyle()
        {
            Assert.Equal("83.46", Format(TimeSpanExtensions.ToSecondsString, 83.456, 2));
            // 83.456 s is 1 min 23.456 s; 3725.5 s is 1 h 2 min 5.5 s.
            Assert.Equal("1:23.456", Format(TimeSpanExtensions.ToMinutesAndSecondsString, 83.456, 3));
            Assert.Equal("1:02:05.5", Format(TimeSpanExtensions.ToHoursMinutesAndSecondsString, 3725.5, 1));
        }

        [Fact]
        public void RoundingCarriesIntoTheNextMinuteAndKeepsTheSign()
        {
            // 59.999 rounded to two places is 60.00, which carries into the minutes as "1:00.00".
            // -4.6 rounds to -5 and keeps its sign. -0.001 rounds to zero and shows no sign.
            Assert.Equal("1:00.00", Format(TimeSpanExtensions.ToMinutesAndSecondsString, 59.999, 2));
            Assert.Equal("-0:05", Format(TimeSpanExtensions.ToMinutesAndSecondsString, -4.6, 0));
            Assert.Equal("0.00", Format(TimeSpanExtensions.ToSecondsString, -0.001, 2));
        }
    }
}
