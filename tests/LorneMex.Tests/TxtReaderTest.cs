/*
 * Exercises TXTReader on small files written into the test's temp folder. The cases cover
 * delimiter detection, joining records broken over lines, row counting with and without a final
 * newline, and encoding detection through EncodingType.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorneMex.StructuredDataFileParser.FILETYPE.TXT;
using Xunit;

namespace LorneMex.Tests
{
    public class TxtReaderTest : TempFolderTest
    {
        /// <summary>
        /// Each call creates or overwrites the file and builds a fresh reader on it.
        /// </summary>
        private TXTReader Write(string name, string text, Encoding encoding)
        {
            string file = Path.Combine(mDir, name);
            File.WriteAllText(file, text, encoding);
            return new TXTReader(file);
        }

        [Fact]
        public void DetectsCommaTabAndQuoteDelimiters()
        {
            // The four layouts hold the same header and values: comma, tab, space-separated quoted
            // fields, and quoted fields mixed with plain ones.
            foreach (string text in new[] { "a,b\n1,2\n", "a\tb\n1\t2\n", "\"a\" \"b\"\n\"1\" \"2\"\n", "\"a\",b\n\"1\",2\n" })
            {
                TXTReader reader = Write("d.txt", text, Encoding.UTF8);
                Assert.Equal(new List<string> { "a", "b" }, reader.GetFieldList(0));
                Assert.Equal("2", reader.GetData(0).Rows[0]["b"]);
            }
        }

        [Fact]
        public void JoinsARecordBrokenOverTwoLines()
        {
            // "1,two" has too few fields, so it is expected to be joined with "lines,3" into
            // "1,twolines,3", and the joined line is reported through ShowMessage.
            TXTReader reader = Write("broken.txt", "id,text,n\n1,two\nlines,3\n2,ok,4\n", Encoding.UTF8);
            List<string> messages = new List<string>();
            reader.ShowMessage = message => messages.Add(message);

            Assert.Equal(new List<string> { "twolines", "ok" }, DataFiles.Column(reader.GetData(0), 1));
            Assert.Contains(messages, message => message.EndsWith("1,twolines,3"));

            // The line "stray" can't form a record and is expected to disappear, while the later
            // broken record is still joined.
            reader = Write("short.txt", "id,text,n\nstray\n1,ok,2\n2,two\nlines,3\n", Encoding.UTF8);
            Assert.Equal(new List<string> { "1", "2" }, DataFiles.Column(reader.GetData(0), 0));
            // A quoted field spanning two lines is joined without the newline.
            reader = Write("quoted.txt", "\"id\" \"text\"\n\"1\" \"two\nlines\"\n", Encoding.UTF8);
            Assert.Equal(new List<string> { "twolines" }, DataFiles.Column(reader.GetData(0), 1));
        }

        [Fact]
        public void CountsTheRowsThatGetDataDelivers()
        {
            // GetTableRowCount must match what GetData returns, whether or not the file ends with
            // a newline and with either line ending.
            foreach (string text in new[] { "a,b\n1,2\n3,4", "a,b\r\n1,2\r\n3,4\r\n" })
            {
                TXTReader reader = Write("rows.txt", text, Encoding.UTF8);
                Assert.Equal(2, reader.GetData(0).Rows.Count);
                Assert.Equal(2, reader.GetTableRowCount(0));
            }
        }

        [Fact]
        public void PicksUtf8WithAndWithoutBom()
        {
            foreach (bool bom in new[] { true, false })
            {
                TXTReader reader = Write("utf8.txt", "名称,b\n苹果,2\n", new UTF8Encoding(bom));
                // UTF-8 text is detected as UTF-8 whether or not it has a BOM.
                Assert.Equal(Encoding.UTF8.CodePage, EncodingType.GetType(Path.Combine(mDir, "utf8.txt")).CodePage);
                Assert.Equal(new List<string> { "名称", "b" }, reader.GetFieldList(0));
                Assert.Equal("苹果", reader.GetData(0).Rows[0][0]);
            }
            TXTReader latin = Write("latin.txt", "name\ncafé", Encoding.Latin1);
            // A Latin-1 "é" is not valid UTF-8, so detection falls back to Encoding.Default.
            Assert.Equal(Encoding.Default.CodePage, EncodingType.GetType(Path.Combine(mDir, "latin.txt")).CodePage);
            Assert.Single(latin.GetData(0).Rows);
        }
    }
}
