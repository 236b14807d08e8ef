/*
 * Checks that FormatForQuery writes a local time as UTC in the form yyyyMMddHHmmss: 14:07:09 at
 * +02:00 is 12:07:09 UTC, giving "20240305120709".
 */
using System;
using Qualefen.Live.Contracts;
using Xunit;

namespace Qualefen.Live.Tests
{
    public class DateTimeExtensionsTests
    {
        [Fact]
        public void FormatForQueryWritesUtcTimestamp()
        {
            var local = new DateTimeOffset(2024, 3, 5, 14, 7, 9, TimeSpan.FromHours(2)).LocalDateTime;
            Assert.Equal("20240305120709", local.FormatForQuery());
        }
    }
}
