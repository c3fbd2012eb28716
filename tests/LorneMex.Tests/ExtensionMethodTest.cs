/*
 * Checks the string and byte extension methods in one test: parsing with and without a fallback,
 * suffix trimming, character cleanup, truncation and byte classification.
 */
using Xunit;

namespace LorneMex.Tests
{
    public class ExtensionMethodTest
    {
        [Fact]
        public void ConvertsAndChecksValues()
        {
            Assert.True(" 1.5 ".IsNumberic());
            Assert.False("1,5x".IsNumberic());
            // TrimEnd with a string argument is expected to strip the suffix repeatedly, so
            // "x.txt.txt" loses both ".txt" endings and becomes "x". A string shorter than the
            // suffix comes back unchanged.
            Assert.Equal("x", "x.txt.txt".TrimEnd(".txt"));
            Assert.Equal("report", "report".TrimEnd(".txt"));
            Assert.Equal("a", "a".TrimEnd(".txt"));
            Assert.Equal(12, " 12 ".ToInt32());
            Assert.Equal(7, "x".ToInt32(7));
            Assert.Equal(1.5m, "1.5".ToDecimal());
            Assert.Equal(2m, "bad".ToDecimal(2m));
            Assert.True("True".ToBoolean(false));
            // Unparseable text returns the fallback that was passed in, so "maybe" yields true
            // only because true was given.
            Assert.True("maybe".ToBoolean(true));
            Assert.True(((object)null).ToBoolean(true));
            Assert.Equal("abc", "a\tb\u0001c".RemoveInvalidChar());
            // Each single quote is doubled, so "it's" becomes "it''s".
            Assert.Equal("it''s", "it's".ToDoubleQuotes());
            Assert.Equal("abc", "abcdef".SubStringChinese(3));
            Assert.Equal("ab", "ab".SubStringChinese(3));
            Assert.True(((byte)200).IsLeadBytes() && ((byte)127).IsInvalidChar() && ((byte)'7').IsNumberChar());
            Assert.False(((byte)'A').IsLeadBytes() || ((byte)' ').IsInvalidChar() || ((byte)'a').IsNumberChar());
        }
    }
}
