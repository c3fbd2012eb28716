/*
 * Static string helpers for cleaning mixed Chinese and English text: stripping symbols, digits and
 * letters, converting between full-width and half-width forms, cutting text around brackets or
 * delimiter characters, inserting or replacing at regex matches, formatting paragraphs, and
 * turning HTML into plain text or into a DataSet of tables. Many removal and test methods are
 * built on RemoveString, RemoveChar and CheckContainChar. The one field, the read-only symbol
 * list, drives both RemoveAllSymbol and ContainSymbol, and SplitString uses ContainSymbol to
 * filter its windows. CharToHalf feeds RemoveAllNumber and through it CheckOnlyEnglish, while
 * ClearHtmlString chains regex removals through ReplaceHtmlString before decoding entities. No
 * method keeps state between calls, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LorneMex
{
    public class StringUtil
    {
        //去除一切符号
        private readonly static string mAllSymbols = ",.;:\'\"!?|/\\<>[]{}()~@#$%^&*+-_=，。；：‘“”！？、《》【】｛｝（）〔〕…—－·˙•★●◆▲＊«»‹›‥≈∽～￥＄‰";
        /// <summary>
        /// Removes every character of the symbol list, then carriage returns, line feeds and tabs;
        /// plain spaces stay, so "a, b!\n" gives "a b".
        /// </summary>
        public static string RemoveAllSymbol(string src)
        {
            src = StringUtil.RemoveChar(src, StringUtil.mAllSymbols.ToCharArray());
            src = StringUtil.RemoveString(src, "\r");
            src = StringUtil.RemoveString(src, "\n");
            src = StringUtil.RemoveString(src, "\t");
            return src;
        }
        /// <summary>
        /// Em space U+2003, ideographic space U+3000, tab and U+F06C each become one ordinary
        /// space, while the mark U+200E is dropped entirely.
        /// </summary>
        public static string RemoveSpecialUnvisibleChar(string src)
        {
            src = src.Replace("\u2003", " ");
            src = src.Replace("\uF06C", " ");
            src = src.Replace("\u200E", "");
            src = src.Replace("\u200E", "");
            src = src.Replace("\u3000", " ");
            src = src.Replace("\t", " ");
            return src;
        }
        public static string RemoveAllNumber(string src)
        {
            // Runs first so full-width digits such as '１' become ASCII and are caught by the next
            // removal; other full-width forms, letters included, also come back as ASCII.
            src = CharToHalf(src);
            src = StringUtil.RemoveChar(src, "0123456789".ToCharArray());
            // Circled digits, the ideographic zero and Roman numerals one to ten are removed as
            // single characters; '⑩' is not in the list and stays.
            src = StringUtil.RemoveChar(src, "①②③④⑤⑥⑦⑧⑨〇ⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩ".ToCharArray());
            return src;
        }
        public static string RemoveAllLetter(string src)
        {
            string a = "abcdefghijklmnopqrstuvwxyz";
            a = a + a.ToUpper();
            // Only ASCII letters are removed; full-width letters stay because no CharToHalf step
            // runs here.
            src = StringUtil.RemoveChar(src, a.ToCharArray());
            return src;
        }
        public static bool ContainSymbol(string src)
        {
            // CR, LF, tab and every character of the symbol list count as symbols, but a plain
            // space does not, which is why SplitString checks spaces separately.
            char[] ch = mAllSymbols.ToCharArray();
            if (src.IndexOf("\r") >= 0)
            {
                return true;
            }
            if (src.IndexOf("\n") >= 0)
            {
                return true;
            }
            if (src.IndexOf("\t") >= 0)
            {
                return true;
            }
            foreach (char c in ch)
            {
                if (src.IndexOf(c) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool ContainInArray(string src, string[] array)
        {
            foreach (string a in array)
            {
                // Uses ordinal string equality, so a match is exact and case-sensitive; a null
                // entry only matches a null src.
                if (src == a)
                {
                    return true;
                }
            }
            return false;
        }
        public static string RemoveString(string src, string toRemove)
        {
            // string.Replace throws on a null or empty search string, so those cases return src
            // unchanged.
            if (string.IsNullOrEmpty(toRemove))
            {
                return src;
            }
            return src.Replace(toRemove, "");
        }
        public static string RemoveChar(string src, char[] toRemove)
        {
            foreach (char ch in toRemove)
            {
                // Each character is removed in its own pass through RemoveString.
                src = StringUtil.RemoveString(src, ch.ToString());
            }
            return src;
        }
        public static string RemoveString(string src, string[] toRemove)
        {
            // Strings are removed in array order, each in one left-to-right pass, so "aabb" with
            // {"ab"} gives "ab"; a later entry also sees text joined by an earlier removal.
            foreach (string a in toRemove)
            {
                src = StringUtil.RemoveString(src, a);
            }
            return src;
        }
        public static string ReplaceString(string src, string[] toReplace, string Replacement)
        {
            foreach (string a in toReplace)
            {
                // Entries are applied in array order, so text produced by an earlier replacement
                // can be replaced again by a later entry; an empty entry makes string.Replace
                // throw.
                src = src.Replace(a, Replacement);
            }
            return src;
        }
        public static string ReplaceString_Regex(string src, string regulation, string Replacement)
        {
            string result = src;
            Regex reg = new Regex(regulation, RegexOptions.Singleline);
            // Matches are collected from the original src, and each matched text is then replaced
            // as literal text everywhere in result, including places the pattern alone would not
            // match. Singleline lets '.' cross line breaks.
            foreach (Match match in reg.Matches(src))
            {
                if (match.Success)
                {
                    result = result.Replace(match.Groups[0].Value, Replacement);
                }
            }
            return result;
        }
        public static string InsertString_Regex(string src, string regulation, string InsertString)
        {
            string result = src;
            Regex reg = new Regex(regulation, RegexOptions.Singleline);
            foreach (Match match in reg.Matches(src))
            {
                if (match.Success)
                {
                    // result.Length - src.Length is the total length inserted so far, which moves
                    // each original match index to its place in result; matches come in increasing
                    // order. With src "a1b2", pattern "\d" and "#", inserts go at 1 and then 3 + 1
                    // = 4, giving "a#1b#2".
                    result = result.Insert(match.Index + result.Length - src.Length, InsertString);
                }
            }
            return result;
        }
        public static string AppendString_Regex(string src, string regulation, string AppendString)
        {
            string result = src;
            Regex reg = new Regex(regulation, RegexOptions.Singleline);
            foreach (Match match in reg.Matches(src))
            {
                if (match.Success)
                {
                    // Same shift as InsertString_Regex, but the insert goes after the match end:
                    // "a1b2" with "\d" and "#" inserts at 2 and then 3 + 1 + 1 = 5, giving
                    // "a1#b2#".
                    result = result.Insert(match.Index + match.Groups[0].Value.Length + result.Length - src.Length, AppendString);
                }
            }
            return result;
        }
        public static string ReplaceString(string src, string[] toReplace, string[] Replacement)
        {
            // Entries are paired by position; if the two arrays differ in length nothing is
            // replaced and src comes back as is.
            if (toReplace.Length != Replacement.Length)
            {
                return src;
            }
            int i = 0;
            foreach (string a in toReplace)
            {
                src = src.Replace(a, Replacement[i]);
                i++;
            }
            return src;
        }
        public static string RemoveStringInParentheses(string src)
        {
            // Full-width parentheses are turned into ASCII first, so they are removed too, and any
            // left unmatched come back as ASCII.
            src = src.Replace('（', '(').Replace('）', ')');
            // Each pass removes one pair, the last '(' before the first ')', so nested pairs go
            // innermost first: "x(1(2)3)y" becomes "x(13)y" and then "xy".
            while (src.IndexOf('(') >= 0 && src.IndexOf(')') >= 0)
            {
                char[] chrAry = src.ToArray<char>();
                int leftIndex = 0;
                int rightIndex = 0;
                bool removed = false;
                for (int i = 0; i < chrAry.Length; i++)
                {
                    if (chrAry[i] == '(')
                    {
                        leftIndex = i;
                    }
                    else if (chrAry[i] == ')')
                    {
                        rightIndex = i;
                    }
                    // leftIndex starts at 0, so checking chrAry[leftIndex] keeps a ')' seen before
                    // any '(' from cutting text; in ")(a)" only "(a)" is removed, leaving ")".
                    if (rightIndex > leftIndex && chrAry[leftIndex] == '(')
                    {
                        if (rightIndex + 1 >= src.Length)
                        {
                            src = src.Substring(0, leftIndex);
                        }
                        else
                        {
                            src = src.Substring(0, leftIndex) + src.Substring(rightIndex + 1);
                        }
                        removed = true;
                        break;
                    }
                }
                // A pass that finds no '(' before a ')' ends the loop, so reversed or stray
                // parentheses such as "a)b(" are left as they are.
                if (!removed)
                {
                    break;
                }
            }
            return src;
        }
        public static int StatTheSameCharCount(string src1, string src2)
        {
            // Both strings are reduced to distinct characters first, so the count is of distinct
            // shared characters: "aab" and "abc" give 2.
            src1 = RemoveTheSameCharLeaveOne(src1);
            src2 = RemoveTheSameCharLeaveOne(src2);
            int count = 0;
            foreach (char c in src1.ToCharArray())
            {
                if (src2.IndexOf(c) >= 0)
                {
                    count++;
                }
            }
            return count;
        }
        public static string RemoveTheSameCharLeaveOne(string src)
        {
            List<char> list = new List<char>();
            char[] chrAry = src.ToCharArray();
            for (int i = 0; i < chrAry.Length; i++)
            {
                char chr = chrAry[i];
                // Keeps the first occurrence of each character in its original order, so "banana"
                // gives "ban"; the lookup is linear, so cost grows with the square of the length.
                if (!list.Exists((char t) => t == chr))
                {
                    list.Add(chr);
                }
            }
            src = "";
            foreach (char chr in list)
            {
                src += chr.ToString();
            }
            return src;
        }
        public static bool ExistsDifferentChar(string src1, string src2)
        {
            // Compares the strings as sets of characters, ignoring order and counts: "aab" and
            // "ba" give false, "ab" and "abc" give true.
            foreach (char c in src1.ToCharArray())
            {
                if (src2.IndexOf(c) < 0)
                {
                    return true;
                }
            }
            foreach (char c in src2.ToCharArray())
            {
                if (src1.IndexOf(c) < 0)
                {
                    return true;
                }
            }
            return false;
        }
        public static string CatchLongestTheSameString(string src1, string src2)
        {
            string result = "";
            string shorter = src1;
            string longer = src2;
            // With equal lengths src1 is treated as the shorter string.
            if (src1.Length > src2.Length)
            {
                shorter = src2;
                longer = src1;
            }
            // Tries every substring of the shorter string from longest to shortest, leftmost
            // first, so the first hit is the longest common substring and ties go to the one
            // earliest in the shorter string: "abcde" and "xbcdy" give "bcd". No shared character
            // gives "".
            for (int i = shorter.Length; i > 0; i--)
            {
                for (int j = 0; j <= shorter.Length - i; j++)
                {
                    result = shorter.Substring(j, i);
                    if (longer.IndexOf(result) > -1)
                    {
                        return result;
                    }
                }
            }
            return "";
        }
        public static int GetMaxCountOfContinuousNumber(string input)
        {
            int result = 0;
            // Without ECMAScript, .NET's \d also matches non-ASCII decimal digits; the longest run
            // wins, so "a12b345" gives 3 and text without digits gives 0.
            Regex reg = new Regex("\\d+", RegexOptions.Singleline);
            foreach (Match match in reg.Matches(input))
            {
                if (match.Success && match.Groups[0].Value.Length > result)
                {
                    result = match.Groups[0].Value.Length;
                }
            }
            return result;
        }
        public static bool CheckOnlyLetter(string input)
        {
            string letters = "abcdefghijklmnopqrstuvwxyz";
            // After lowering, only spaces and a to z are accepted; an empty input returns true.
            foreach (char c in input.ToLower().ToCharArray())
            {
                if (c != ' ' && letters.IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckOnlyEnglish(string input)
        {
            // Symbols, line breaks, tabs, spaces and digits are stripped first, so "Hello, World
            // 2" reduces to "HelloWorld" and passes; text that reduces to nothing returns false.
            input = RemoveAllSymbol(input).Replace(" ", "");
            // RemoveAllNumber also turns full-width letters into ASCII through CharToHalf, so
            // full-width English text passes as well.
            input = RemoveAllNumber(input);
            if (string.IsNullOrEmpty(input.Trim()))
            {
                return false;
            }
            return CheckOnlyLetter(input);
        }
        /// <summary>
        /// Each UTF-16 code unit is read as little-endian bytes. A unit in the full-width forms
        /// U+FF01–U+FF5E gets 32 added to its low byte and its high byte cleared. Example: U+FF21
        /// gives 0x21 + 32 = 0x41, which is 'A'. Every other unit, U+3000 included, is kept.
        /// </summary>
        public static string CharToHalf(string input)
        {
            char[] chrAry = input.ToCharArray();
            for (int i = 0; i < chrAry.Length; i++)
            {
                // Encoding.Unicode is UTF-16 little-endian, so byLst[0] is the low byte and
                // byLst[1] the high byte of the code unit.
                byte[] byLst = Encoding.Unicode.GetBytes(chrAry, i, 1);
                if (byLst.Length == 2 && byLst[1] == 255 && byLst[0] >= 0x01 && byLst[0] <= 0x5E)
                {
                    byLst[0] = (byte)(byLst[0] + 32);
                    byLst[1] = 0;
                    chrAry[i] = Encoding.Unicode.GetChars(byLst)[0];
                }
            }
            return new string(chrAry);
        }
        public static string ToSBC(string input)
        {
            char[] chrAry = input.ToCharArray();
            for (int i = 0; i < chrAry.Length; i++)
            {
                // A space becomes U+3000 and every other unit below U+007F gets 65248 (0xFEE0)
                // added, so 'A' (0x41) becomes U+FF21; units from U+007F up stay. For '!' to '~'
                // this reverses CharToHalf, which does not turn U+3000 back into a space.
                if (chrAry[i] == ' ')
                {
                    chrAry[i] = '\u3000';
                }
                else if (chrAry[i] < '\u007f')
                {
                    chrAry[i] = (char)(chrAry[i] + 65248);
                }
            }
            return new string(chrAry);
        }
        public static string GetCircleNumber(int number)
        {
            char[] circleArr = "①②③④⑤⑥⑦⑧⑨".ToCharArray();
            // Only 1 to 9 map to a circled digit, so 3 gives "③"; any other number returns "".
            if (number < 1 || number > 9)
            {
                return "";
            }
            return circleArr[number - 1].ToString();
        }
        public static string RemoveString(string src, int StartIndex, string tgt, bool removeAll)
        {
            // Text before StartIndex is never touched; a StartIndex beyond src.Length makes
            // Substring throw.
            string toRight = src.Substring(StartIndex);

            if (removeAll)
            {
                // Every occurrence in the tail goes, so ("a b c", 1, " ", true) gives "abc".
                return src.Substring(0, StartIndex) + toRight.Replace(tgt, "");
            }
            else
            {
                // Without removeAll only copies of tgt sitting directly at StartIndex are
                // stripped, one after another, so ("ab  cd", 2, " ", false) gives "abcd" while
                // later copies stay.
                while (toRight.IndexOf(tgt) == 0)
                {
                    toRight = toRight.Substring(tgt.Length);
                }
            }

            return src.Substring(0, StartIndex) + toRight;
        }

        public static string FormatParagraph(string content)
        {
            // Line breaks are unified to CRLF first so the later patterns only need to match one
            // form; tabs are dropped.
            content = content.Replace("\r\n", "\n").Replace("\n", "\r\n").Replace("\t", "");
            // Spaces and ideographic spaces after each line break are removed so every line can
            // receive exactly the indent added below.
            foreach (Match item in Regex.Matches(content, "\r\n[ \u3000]+"))
            {
                if (item.Success)
                {
                    content = content.Replace(item.Value, "\r\n");
                }
            }
            // Each matched run of two or more line breaks is replaced, as literal text, by one
            // CRLF, which drops blank lines between paragraphs.
            foreach (Match item in Regex.Matches(content, "(\r\n){2,}"))
            {
                if (item.Success)
                {
                    content = content.Replace(item.Value, "\r\n");
                }
            }
            // Trailing breaks are cut before indenting, otherwise an empty indented line would
            // follow the last paragraph.
            while (content.EndsWith("\r\n"))
            {
                content = content.Substring(0, content.Length - 2);
            }
            content = content.Replace("\r\n", "\r\n\u3000\u3000");
            content = StringUtil.RemoveString(content, 0, " ", false);
            content = StringUtil.RemoveString(content, 0, "\u3000", false);
            content = "\u3000\u3000" + content;
            return content;
        }
        /// <summary>
        /// A single-element list holding src is returned when src is empty or not longer than
        /// perLen, or when perLen &lt;= 0. Otherwise the overlapping windows are returned, skipping
        /// any with symbols or spaces. For example, "abcd" with perLen 2 gives "ab", "bc" and "cd".
        /// </summary>
        public static List<string> SplitString(string src, int perLen)
        {
            List<string> list = new List<string>();
            if (src.Length <= perLen || perLen <= 0 || string.IsNullOrEmpty(src))
            {
                list.Add(src);
                return list;
            }
            for (int i = 0; i < src.Length; i++)
            {
                // Stops at the first window that would run past the end, so windows start from 0
                // to src.Length - perLen.
                if (i + perLen > src.Length)
                {
                    break;
                }
                string text = src.Substring(i, perLen);
                // For "ab c" with perLen 2 the windows are "ab", "b " and " c", and only "ab" is
                // kept.
                if (!StringUtil.ContainSymbol(text) && text.IndexOf(' ') < 0)
                {
                    list.Add(text);
                }
            }
            return list;
        }
        public static string RemoveStringBetween2Chars(string src, char chr1, char chr2, bool containThe2Chars)
        {
            bool started = false;
            string result = src;
            string between = "";
            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                // Pairs do not nest: each chr1 restarts the collected text, so in "<a<b>" only
                // "<b>" is removed, giving "<a".
                if (c == chr1)
                {
                    started = true;
                    between = "";
                }
                else
                {
                    // An empty pair such as "<>" is never matched because between is empty at its
                    // chr2; a found pair is replaced as literal text everywhere in result, not
                    // only at this position.
                    if (c == chr2 && !string.IsNullOrEmpty(between))
                    {
                        if (containThe2Chars)
                        {
                            result = result.Replace(chr1.ToString() + between + chr2.ToString(), "");
                        }
                        else
                        {
                            result = result.Replace(chr1.ToString() + between + chr2.ToString(), chr1.ToString() + chr2.ToString());
                        }
                    }
                    // chr2 is appended too, so between keeps growing until the next chr1 and a
                    // later chr2 tries the longer span, which matches only if that exact text is
                    // still in result.
                    if (started)
                    {
                        between += c.ToString();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The loop repeats while a chr1 comes before the first chr2. With containThe2Chars,
        /// "a[b]c" and "X" give "aXc". Without it, the delimiters stay and the text between each
        /// pair is replaced, giving "a[X]c".
        /// </summary>
        public static string ReplaceStringBetween2Chars(string src, char chr1, char chr2, bool containThe2Chars, string replacement)
        {
            string text = src;
            if (containThe2Chars)
            {
                // A missing chr2 gives -1, which ends the loop, as does a chr2 that comes before
                // the first chr1.
                while (text.IndexOf(chr1) > -1 && text.IndexOf(chr1) < text.IndexOf(chr2))
                {
                    // Inserting in front of chr1 moves chr1 right, and the next line then removes
                    // from that new position through the first chr2.
                    text = text.Insert(text.IndexOf(chr1), replacement);
                    text = text.Remove(text.IndexOf(chr1), text.IndexOf(chr2) - text.IndexOf(chr1) + 1);
                }
            }
            else
            {
                int start = text.IndexOf(chr1);
                while (start > -1 && text.IndexOf(chr2, start + 1) > -1)
                {
                    // Text strictly between chr1 and the next chr2 is swapped for replacement, and
                    // the next search starts just past that chr2: "a[b]c[d]" with "X" becomes
                    // "a[X]c[d]", searches from 4 and ends as "a[X]c[X]".
                    text = text.Remove(start + 1, text.IndexOf(chr2, start + 1) - start - 1).Insert(start + 1, replacement);
                    start = text.IndexOf(chr1, start + replacement.Length + 2);
                }
            }
            return text;
        }
        public static string RemoveStringBeforeChar(string src, char chr, bool containTheChar)
        {
            string text = src;
            if (text.IndexOf(chr) < 0)
            {
                return text;
            }
            // Only the first chr counts: "a:b:c" with ':' gives "b:c" when containTheChar is set
            // and ":b:c" otherwise.
            if (containTheChar)
            {
                text = text.Substring(text.IndexOf(chr) + 1);
            }
            else
            {
                text = text.Substring(text.IndexOf(chr));
            }
            return text;
        }
        public static string RemoveStringAfterChar(string src, char chr, bool containTheChar)
        {
            string text = src;
            if (text.IndexOf(chr) < 0)
            {
                return text;
            }
            // Cuts at the first chr: "a:b:c" gives "a" when containTheChar is set and "a:"
            // otherwise.
            if (containTheChar)
            {
                text = text.Substring(0, text.IndexOf(chr));
            }
            else
            {
                text = text.Substring(0, text.IndexOf(chr) + 1);
            }
            return text;
        }
        public static bool CheckContainTheSameString(string[] strs, bool checkBlank = false)
        {
            // The found duplicate is discarded; blank handling is the same as the full overload.
            return StringUtil.CheckContainTheSameString(strs, out _, checkBlank);
        }
        public static bool CheckContainTheSameString(string[] strs, out string theSameString, bool checkBlank = false)
        {
            theSameString = "";
            if (strs.Length <= 1)
            {
                return false;
            }
            for (int i = 0; i < strs.Length - 1; i++)
            {
                // Null or empty values are skipped as the first of a pair unless checkBlank is
                // set, so {"a", "", "b", ""} gives false by default and true with "" when
                // checkBlank is true. The first duplicate in i, then j order is reported.
                if (!string.IsNullOrEmpty(strs[i]) || checkBlank)
                {
                    for (int j = i + 1; j < strs.Length; j++)
                    {
                        if (strs[i] == strs[j])
                        {
                            theSameString = strs[i];
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public static bool CheckContainString(string input, string[] strs)
        {
            foreach (string value in strs)
            {
                // An empty entry always matches, since IndexOf of an empty string returns 0.
                if (input.IndexOf(value) > -1)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool CheckContainChar(string input, char[] chrs)
        {
            foreach (char value in chrs)
            {
                if (input.IndexOf(value) > -1)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool CheckContainAllChar(string input, char[] chrs)
        {
            foreach (char value in chrs)
            {
                // An empty chrs array returns true.
                if (input.IndexOf(value) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        public static bool CheckContainNumber(string src)
        {
            // Only ASCII digits count here.
            return StringUtil.CheckContainChar(src, "0123456789".ToCharArray());
        }
        public static string CatchOnlyNumberInString(string src)
        {
            string result = "";
            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                // char.IsDigit accepts any Unicode decimal digit, unlike CheckContainNumber, so
                // "a1b２" gives "1２".
                if (char.IsDigit(c))
                {
                    result += c.ToString();
                }
            }
            return result;
        }
        public static bool CheckContainLetter(string src)
        {
            string a = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return StringUtil.CheckContainChar(src, a.ToCharArray());
        }
        public static bool CheckOnlyNumber(string input)
        {
            string allowed = "0123456789.-+";
            foreach (char c in input.ToCharArray())
            {
                // Only the set of characters is checked, not the shape of a number, so "+-1..2"
                // passes; spaces are allowed and an empty input returns true.
                if (c != ' ' && allowed.IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        public static DataSet GetDataTablesInHtml(string html)
        {
            DataSet dataSet = new DataSet();
            // The lazy (.*?) stops at the first </table>, so with nested tables the outer match
            // ends inside them.
            Regex tableRegex = new Regex("<table(?:[^>]*)>(.*?)</table>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match match in tableRegex.Matches(html))
            {
                if (match.Success)
                {
                    string tableHtml = match.Groups[1].Value;
                    Regex openTagRegex = new Regex("<table(?:[^>]*)>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match openTag = openTagRegex.Match(tableHtml);
                    // Everything up to the last opening <table> tag inside the match is dropped,
                    // so with nesting the rows come from the innermost table opened before that
                    // first </table>.
                    while (openTag.Success)
                    {
                        tableHtml = tableHtml.Substring(openTag.Index + openTag.Groups[0].Value.Length);
                        openTag = openTagRegex.Match(tableHtml);
                    }
                    Regex rowRegex = new Regex("<tr(?:[^>]*)>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    MatchCollection rows = rowRegex.Matches(tableHtml);
                    // A table with no <tr> rows adds no DataTable to the set.
                    if (rows.Count != 0)
                    {
                        DataTable dataTable = new DataTable();
                        foreach (Match row in rows)
                        {
                            string rowHtml = row.Groups[1].Value;
                            Regex cellRegex = new Regex("<t[h|d](?:[^>]*)>(.*?)</t[h|d]>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            MatchCollection cells = cellRegex.Matches(rowHtml);
                            // Columns are named col1, col2 and so on and only ever added: rows
                            // with 2 and then 3 cells give col1 to col3, and rows added before
                            // col3 existed hold its default, DBNull.
                            if (cells.Count > dataTable.Columns.Count)
                            {
                                for (int i = dataTable.Columns.Count + 1; i <= cells.Count; i++)
                                {
                                    dataTable.Columns.Add("col" + i.ToString(), typeof(string));
                                }
                            }
                            List<string> values = new List<string>();
                            foreach (Match cell in cells)
                            {
                                // Tags inside a cell are stripped by RemoveHtmlString and the text
                                // trimmed; entities such as "&nbsp;" are not decoded here.
                                values.Add(StringUtil.RemoveHtmlString(cell.Groups[1].Value).Trim());
                            }
                            // Short rows are padded with empty strings so Rows.Add gets one value
                            // per column.
                            if (values.Count < dataTable.Columns.Count)
                            {
                                for (int j = values.Count; j < dataTable.Columns.Count; j++)
                                {
                                    values.Add("");
                                }
                            }
                            dataTable.Rows.Add(values.ToArray());
                        }
                        dataSet.Tables.Add(dataTable);
                    }
                }
            }
            return dataSet;
        }
        private static string RemoveHtmlString(string src)
        {
            // Three steps: complete <...> tags go, then text from the first remaining '<' on, then
            // text up to the first remaining '>'. So "x<b>y</b>" gives "xy" and "a>b<c" gives "b".
            return StringUtil.RemoveStringBeforeChar(StringUtil.RemoveStringAfterChar(StringUtil.RemoveStringBetween2Chars(src, '<', '>', true), '<', true), '>', true);
        }
        public static string ClearHtmlString(string Content)
        {
            // Must run before the "</?b[^>]*>" rule, which would also remove "<br/>" without a
            // line break; "<br>" without a slash is not matched here and is later removed by that
            // rule.
            Content = StringUtil.ReplaceHtmlString("<br ?/>", "\r\n", Content);
            // Each pattern is a tag name followed by anything up to '>', so it also matches longer
            // tags starting with that name, for example "</?p[^>]*>" removes "<pre>" and
            // "</?b[^>]*>" removes "<body>"; text between tags stays.
            Content = StringUtil.ReplaceHtmlString("</?marquee[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?object[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?param[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?embed[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?table[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?tr[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?th[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?p[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?a[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?img[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?tbody[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?li[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?span[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?div[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?th[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?td[^>]*>", "", Content);
            // Only the script tags are removed; the code between them stays in the result.
            Content = StringUtil.ReplaceHtmlString("</?script[^>]*>", "", Content);
            // These two patterns match anywhere in the text, not only inside tags.
            Content = StringUtil.ReplaceHtmlString("(javascript|jscript|vbscript|vbs):", "", Content);
            Content = StringUtil.ReplaceHtmlString("on(mouse|exit|error|click|key)", "", Content);
            Content = StringUtil.ReplaceHtmlString("<\\?xml[^>]*>", "", Content);
            // Removes tags with a namespace prefix, such as "<o:p>".
            Content = StringUtil.ReplaceHtmlString("<\\/?[a-z]+:[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?font[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?b[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?u[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?i[^>]*>", "", Content);
            Content = StringUtil.ReplaceHtmlString("</?strong[^>]*>", "", Content);
            // Entities are decoded after all tags are stripped, so "&lt;b&gt;" becomes the text
            // "<b>" and stays in the output.
            Content = StringUtil.ReplaceSpecialCharInHtml(Content);
            Content = Content.Trim();
            return Content;
        }
        private static string ReplaceHtmlString(string patrn, string strRep, string content)
        {
            // Null or empty content becomes "", so ClearHtmlString(null) returns an empty string
            // instead of throwing.
            if (string.IsNullOrEmpty(content))
            {
                content = "";
            }
            // IgnoreCase lets every pattern match upper-case tags as well, and Replace acts on all
            // matches.
            Regex regex = new Regex(patrn, RegexOptions.IgnoreCase);
            return regex.Replace(content, strRep);
        }
        public static bool EndWithLetter(string src)
        {
            // Whitespace-only input returns false, and null makes Trim throw; the raw last
            // character is tested with CheckOnlyLetter, so only ASCII letters count.
            return !string.IsNullOrEmpty(src.Trim()) && src.Length >= 1 && StringUtil.CheckOnlyLetter(src.Substring(src.Length - 1));
        }
        public static bool StartWithLetter(string src)
        {
            return !string.IsNullOrEmpty(src.Trim()) && src.Length >= 1 && StringUtil.CheckOnlyLetter(src.Substring(0, 1));
        }
        public static bool EndWithNumber(string src)
        {
            // Only an ASCII digit as the last character gives true.
            return !string.IsNullOrEmpty(src.Trim()) && src.Length >= 1 && StringUtil.CheckContainNumber(src.Substring(src.Length - 1));
        }
        public static bool StartWithNumber(string src)
        {
            return !string.IsNullOrEmpty(src.Trim()) && src.Length >= 1 && StringUtil.CheckContainNumber(src.Substring(0, 1));
        }
        public static bool StartWithChineseCharactor(string src)
        {
            // The class [一-龥] spans U+4E00 to U+9FA5, so characters outside it, such as full-width
            // punctuation, do not count.
            return Regex.IsMatch(src, "^[一-龥]", RegexOptions.Singleline);
        }
        public static bool CheckContainChineseCharactor(string src)
        {
            return Regex.IsMatch(src, "[一-龥]", RegexOptions.Singleline);
        }
        public static bool EndWithChineseCharactor(string src)
        {
            // In .NET '$' also matches before a final '\n', so text ending in a Chinese character
            // plus one line feed returns true.
            return Regex.IsMatch(src, "[一-龥]$", RegexOptions.Singleline);
        }
        public static bool EndWithStringArray(string src, string[] lst)
        {
            foreach (string value in lst)
            {
                // An empty entry always matches, since every string ends with an empty string.
                if (src.EndsWith(value))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool StartWithStringArray(string src, string[] lst)
        {
            foreach (string value in lst)
            {
                if (src.StartsWith(value))
                {
                    return true;
                }
            }
            return false;
        }
        public static string RemoveOuterBracket(string src)
        {
            // Full-width, square and lenticular brackets are mapped to '(' and ')' only in text,
            // which is used for the pair search; src is cut by the same amounts, so the returned
            // characters keep their original form.
            string text = StringUtil.ReplaceString(src, new string[]
            {
                "（",
                "[",
                "【"
            }, "(");
            text = StringUtil.ReplaceString(text, new string[]
            {
                "）",
                "]",
                "】"
            }, ")");
            while (text.StartsWith("(") && text.EndsWith(")"))
            {
                int index = -1;
                List<int> openIndexes = new List<int>();
                List<int> closeIndexes = new List<int>();
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    index++;
                    if (c == '(')
                    {
                        openIndexes.Add(index);
                        closeIndexes.Add(-1);
                    }
                    else if (c == ')')
                    {
                        // Each ')' closes the latest '(' still open; if none is open it is given
                        // to the first '(' instead, so "(a))" counts as wrapped and becomes "a)".
                        for (int j = closeIndexes.Count - 1; j > -1; j--)
                        {
                            if (closeIndexes[j] == -1 || j == 0)
                            {
                                closeIndexes[j] = index;
                                break;
                            }
                        }
                    }
                }
                // One bracket is stripped from each end only when the first '(' closes at the last
                // character: "((a)(b))" loses its outer pair, then "(a)(b)" fails this test and is
                // returned.
                if (closeIndexes[0] != text.Length - 1)
                {
                    return src;
                }
                src = src.Substring(1, src.Length - 2);
                text = text.Substring(1, text.Length - 2);
            }
            return src;
        }
        public static string GetTheLongestJointString(string head, string rear)
        {
            string suffix = "";
            // Suffixes of head are tried from longest to shortest, so the first one rear starts
            // with is the longest overlap: "abcde" and "cdexy" give "cde". No overlap, or an empty
            // head, gives "".
            for (int i = 0; i < head.Length; i++)
            {
                suffix = head.Substring(i);
                if (rear.StartsWith(suffix))
                {
                    return suffix;
                }
            }
            return "";
        }
        /// <summary>
        /// Entities are decoded in this fixed order, and "&amp;amp;" is decoded last. So
        /// "&amp;amp;lt;" becomes the text "&amp;lt;". Numeric entities are left as they are.
        /// </summary>
        public static string ReplaceSpecialCharInHtml(string src)
        {
            // string.Replace is ordinal, so entity names must match case exactly: "&Delta;" and
            // "&delta;" give different letters and "&NBSP;" stays as is.
            src = src.Replace("&nbsp;", " ").Replace("&middot;", "·").Replace("&Delta;", "Δ").Replace("&reg;", "®");
            src = src.Replace("&ldquo;", "“").Replace("&rdquo;", "”").Replace("&quot;", "\"").Replace("&mdash;", "—");
            src = src.Replace("&hellip;", "…").Replace("&bull;", "?").Replace("&lsquo;", "‘");
            src = src.Replace("&rsquo;", "’").Replace("&times;", "×").Replace("&deg;", "°").Replace("&lt;", "<");
            src = src.Replace("&gt;", ">").Replace("&alpha;", "α").Replace("&beta;", "β").Replace("&ne;", "≠");
            src = src.Replace("&plusmn;", "±").Replace("&rarr;", "→").Replace("&eacute;", "é").Replace("&ndash;", "–");
            src = src.Replace("&larr;", "←").Replace("&prime;", "′").Replace("&mu;", "μ").Replace("&Phi;", "Φ");
            src = src.Replace("&agrave;", "à").Replace("&gamma;", "γ").Replace("&pi;", "π").Replace("&ge;", "≥");
            src = src.Replace("&sigma;", "σ").Replace("&prod;", "∏").Replace("&infin;", "∞").Replace("&delta;", "δ");
            src = src.Replace("&Omega;", "Ω").Replace("&radic;", "√").Replace("&divide;", "÷").Replace("&shy;", "-");
            src = src.Replace("&reg;", "?").Replace("&lambda;", "λ").Replace("&sup2;", "2").Replace("&egrave;", "è");
            src = src.Replace("&sum;", "∑").Replace("&darr;", "↓").Replace("&uarr;", "↑").Replace("&diams;", "♦");
            src = src.Replace("&hearts;", "♥").Replace("&loz;", "◊").Replace("&le;", "≤").Replace("&int;", "∫").Replace("&amp;", "&");
            return src;
        }
    }
}
