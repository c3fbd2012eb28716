/*
 * Pins the behaviour of the static StringUtil helpers with small inputs and exact expected
 * outputs. The areas covered are character-class removal and checks, regex replace, insert and
 * append, bracket stripping, character-set comparison, full- and half-width conversion, paragraph
 * formatting, window splitting, text between delimiters, and HTML table reading and cleanup. Each
 * assertion is a separate example, so a failure points at one helper and one case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace LorneMex.Tests
{
    public class StringUtilTest
    {
        [Fact]
        public void RemovesSymbolsNumbersAndLettersAndChecksThem()
        {
            // Spaces survive symbol removal, while the comma, the parentheses and the line break
            // are removed.
            Assert.Equal("ab c", StringUtil.RemoveAllSymbol("a,b (c)\r\n"));
            // Circled ② and full-width ３ count as numbers too.
            Assert.Equal("ab", StringUtil.RemoveAllNumber("a1②b３"));
            Assert.Equal("12 ", StringUtil.RemoveAllLetter("a1B2 z"));
            Assert.True(StringUtil.ContainSymbol("a\tb"));
            Assert.False(StringUtil.ContainSymbol("a b"));
            Assert.True(StringUtil.CheckOnlyLetter("ab Cd"));
            Assert.False(StringUtil.CheckOnlyLetter("ab1"));
            Assert.True(StringUtil.CheckOnlyEnglish("Hello, World 2"));
            Assert.False(StringUtil.CheckOnlyEnglish("12,3"));
            Assert.True(StringUtil.CheckOnlyNumber("-1.5"));
            Assert.False(StringUtil.CheckOnlyNumber("1a"));
            Assert.True(StringUtil.CheckContainNumber("a1"));
            Assert.False(StringUtil.CheckContainLetter("12"));
            Assert.True(StringUtil.StartWithLetter("a1") && StringUtil.EndWithNumber("a1"));
            Assert.False(StringUtil.StartWithNumber("a1") || StringUtil.EndWithLetter("a1") || StringUtil.StartWithLetter(" "));
            Assert.True(StringUtil.StartWithChineseCharactor("中a") && StringUtil.EndWithChineseCharactor("a文"));
            Assert.False(StringUtil.CheckContainChineseCharactor("abc"));
            Assert.True(StringUtil.StartWithStringArray("report.xls", new[] { "x", "rep" }));
            Assert.False(StringUtil.EndWithStringArray("report.xls", new[] { ".csv" }));
        }

        [Fact]
        public void ReplacesInsertsAndAppendsByRegex()
        {
            Assert.Equal("a#b#", StringUtil.ReplaceString_Regex("a1b22", "\\d+", "#"));
            // Insert puts the text before each match and Append puts it after, so "a1b2" becomes
            // "a#1b#2" and "a1#b2#".
            Assert.Equal("a#1b#2", StringUtil.InsertString_Regex("a1b2", "\\d", "#"));
            Assert.Equal("a1#b2#", StringUtil.AppendString_Regex("a1b2", "\\d", "#"));
        }

        [Fact]
        public void RemovesParenthesesAndOuterBrackets()
        {
            // Nested and full-width parentheses go together: "(b（c）d)" is removed as one span.
            Assert.Equal("ae", StringUtil.RemoveStringInParentheses("a(b（c）d)e"));
            // An unmatched closing parenthesis stays. Only the balanced "(note)" is removed, and
            // the space before it is kept.
            Assert.Equal("1) item ", StringUtil.RemoveStringInParentheses("1) item (note)"));
            Assert.Equal("a", StringUtil.RemoveOuterBracket("【(a)】"));
            // Only a pair wrapping the whole string is stripped, and "【(a)】" loses both layers.
            // "(a)(b)" has two separate pairs, so it stays as it is.
            Assert.Equal("(a)(b)", StringUtil.RemoveOuterBracket("(a)(b)"));
        }

        [Fact]
        public void ComparesCharacterSets()
        {
            string same;
            // Distinct shared characters are counted: "aab" and "abb" share a and b, giving 2.
            Assert.Equal(2, StringUtil.StatTheSameCharCount("aab", "abb"));
            // The strings are compared as character sets, so repeats don't matter and only the
            // extra c in "abc" counts as a difference.
            Assert.False(StringUtil.ExistsDifferentChar("aab", "ab"));
            Assert.True(StringUtil.ExistsDifferentChar("ab", "abc"));
            Assert.Equal("abc", StringUtil.CatchLongestTheSameString("xabcy", "zzabcq"));
            Assert.Equal("", StringUtil.CatchLongestTheSameString("ab", "xyz"));
            // The result is the longest end of the first string that begins the second: "abcd" and
            // "cdef" give "cd".
            Assert.Equal("cd", StringUtil.GetTheLongestJointString("abcd", "cdef"));
            // Empty strings are ignored by default, so only the repeated "a" counts and it comes
            // back in the out value. Passing true makes the two empty strings count as a
            // duplicate.
            Assert.True(StringUtil.CheckContainTheSameString(new[] { "", "a", "b", "", "a" }, out same));
            Assert.Equal("a", same);
            Assert.False(StringUtil.CheckContainTheSameString(new[] { "", "a", "" }));
            Assert.True(StringUtil.CheckContainTheSameString(new[] { "", "a", "" }, true));
        }

        [Fact]
        public void ConvertsFullAndHalfWidth()
        {
            Assert.Equal("AB1!~", StringUtil.CharToHalf("ＡＢ１！～"));
            // Characters outside the converted range, including the ideographic space, are left
            // unchanged.
            Assert.Equal("\uFFE5\uFF71\u3000", StringUtil.CharToHalf("\uFFE5\uFF71\u3000"));
            Assert.Equal("Ａ\u3000ｂ", StringUtil.ToSBC("A b"));
            Assert.Equal("③", StringUtil.GetCircleNumber(3));
            // 10 has no circled form and yields an empty string.
            Assert.Equal("", StringUtil.GetCircleNumber(10));
        }

        [Fact]
        public void FormatsParagraphsAndSplitsWindows()
        {
            // Blank lines and leading spaces are dropped, and each paragraph gets two ideographic
            // spaces. The paragraphs are joined with CRLF, with no trailing break.
            Assert.Equal("\u3000\u3000a\r\n\u3000\u3000b", StringUtil.FormatParagraph("a\n\n  b\n"));
            // Windows of length 2 slide one character at a time. A comma splits the text first, so
            // no window spans it. Text shorter than the length comes back whole.
            Assert.Equal(new List<string> { "ab", "bc", "cd" }, StringUtil.SplitString("abcd", 2));
            Assert.Equal(new List<string> { "ab", "cd" }, StringUtil.SplitString("ab,cd", 2));
            Assert.Equal(new List<string> { "ab" }, StringUtil.SplitString("ab", 5));
        }

        [Fact]
        public void HandlesTextBetweenTwoChars()
        {
            Assert.Equal("ac", StringUtil.RemoveStringBetween2Chars("a<b>c", '<', '>', true));
            Assert.Equal("a<>c", StringUtil.RemoveStringBetween2Chars("a<b>c", '<', '>', false));
            Assert.Equal("aXc", StringUtil.ReplaceStringBetween2Chars("a[b]c", '[', ']', true, "X"));
            Assert.Equal("a[X]c", StringUtil.ReplaceStringBetween2Chars("a[b]c", '[', ']', false, "X"));
            // Every delimited span is replaced, not just the first.
            Assert.Equal("a[X]c[X]e", StringUtil.ReplaceStringBetween2Chars("a[b]c[d]e", '[', ']', false, "X"));
            // The bool says whether the delimiter itself goes too: true drops "a[" here, while
            // false in RemoveStringAfterChar keeps the "[".
            Assert.Equal("b]c", StringUtil.RemoveStringBeforeChar("a[b]c", '[', true));
            Assert.Equal("a[", StringUtil.RemoveStringAfterChar("a[b]c", '[', false));
        }

        [Fact]
        public void ReadsAndCleansHtml()
        {
            // The empty second table is skipped and the inner <b> tag is stripped from the cell.
            // The short second row is padded with an empty string.
            DataSet set = StringUtil.GetDataTablesInHtml("<table><tr><th>a</th><th><b>b</b></th></tr><tr><td>1</td></tr></table><table></table>");
            Assert.Single(set.Tables);
            Assert.Equal("b", set.Tables[0].Rows[0][1]);
            Assert.Equal("", set.Tables[0].Rows[1][1]);
            // Tags and attributes are removed, <br/> becomes CRLF, and a doubly escaped entity is
            // unescaped one level.
            Assert.Equal("a\r\nb &lt;i&gt;", StringUtil.ClearHtmlString("<div onclick=\"x\"><p>a<br/>b</p> &amp;lt;i&amp;gt;</div>"));
            // &amp; is decoded only once, so "&amp;lt;" becomes "&lt;" while "&lt;" becomes "<".
            Assert.Equal("&lt;b&gt; < \"", StringUtil.ReplaceSpecialCharInHtml("&amp;lt;b&amp;gt; &lt; &quot;"));
        }
    }
}
