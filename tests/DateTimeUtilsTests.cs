/*
 * Converts Unix microsecond timestamps to DateTime and back, checking that nothing is lost and
 * that one million microseconds is one second after Epoch.
 */
using System;
using Xunit;

namespace Meflib.Tests
{
    public class DateTimeUtilsTests
    {
        [Theory]
        [InlineData(2500000000000013)]
        [InlineData(1797237346123457)] // 2026-12-14
        public void RoundTripGivesTheMicrosecondsBack(long microseconds)
        {
            var time = DateTimeUtils.FromUnixTimestampMicroseconds(microseconds);
            // Exact equality only holds if both conversions keep every microsecond, down to the
            // trailing 13 and 7.
            Assert.Equal(microseconds, DateTimeUtils.ToUnixTimeStampMicroseconds(time));
        }

        [Fact]
        public void MillionMicrosecondsIsOneSecondAfterEpoch()
        {
            Assert.Equal(DateTimeUtils.Epoch.AddSeconds(1), DateTimeUtils.FromUnixTimestampMicroseconds(1000000));
        }
    }
}
