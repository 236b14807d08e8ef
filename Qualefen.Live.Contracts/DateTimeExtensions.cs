/*
 * Converts a DateTime to UTC and formats it as fourteen digits, from year down to second.
 */
using System;

namespace Qualefen.Live.Contracts
{
    public static class DateTimeExtensions
    {
        public static string FormatForQuery(this DateTime dateTime)
        {
            // ToUniversalTime treats a Local or Unspecified Kind as local time, but leaves a Utc
            // value unchanged.
            return dateTime.ToUniversalTime().ToString("yyyyMMddHHmmss");
        }
    }
}
