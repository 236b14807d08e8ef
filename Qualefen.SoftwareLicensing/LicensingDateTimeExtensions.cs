using System;

namespace Qualefen.SoftwareLicensing
{
    public static class LicensingDateTimeExtensions
    {
        private static readonly DateTime s_licensingEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Turns a licence date, counted in days since 1st January 1900, into a UTC date.
        /// </summary>
        public static DateTime ToLicensingDateTime(this long days)
        {
            return s_licensingEpoch.AddDays(days);
        }
    }
}
