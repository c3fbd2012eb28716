/*
 * Checks the Unix timestamp conversions of DateTimeHelper and a DES round trip through
 * DesCrypHelper.
 */
using System;
using Xunit;

namespace LorneMex.Tests
{
    public class DateAndDesTest
    {
        [Fact]
        public void ConvertsTimeStamps()
        {
            // 1577934245 seconds is 2020-01-02 03:04:05 UTC, so the expected 11:04:05 is eight
            // hours ahead of UTC.
            Assert.Equal(new DateTime(2020, 1, 2, 11, 4, 5), DateTimeHelper.ConvertTimeStampToDateTime(1577934245));
            DateTime local = new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Local);
            // ConvertToTimeStamp is expected to give milliseconds, not seconds, and to keep the
            // 678 ms.
            Assert.Equal(new DateTimeOffset(local).ToUnixTimeMilliseconds(), DateTimeHelper.ConvertToTimeStamp(local));
        }

        [Fact]
        public void EncodesAndDecodesDes()
        {
            // The text is encoded with a ten-character key and decoded with its first eight, so
            // only eight key characters count. A wrong key is expected to give an empty string
            // rather than throw.
            string encoded = DesCrypHelper.EncodeDES("salt 盐", "abcdefgh12");
            Assert.Matches("^[0-9A-F]+$", encoded);
            Assert.Equal("salt 盐", DesCrypHelper.DecodeDES(encoded, "abcdefgh"));
            Assert.Equal("", DesCrypHelper.DecodeDES(encoded, "hgfedcba"));
        }
    }
}
