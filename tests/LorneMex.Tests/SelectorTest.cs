/*
 * Checks how ReaderSelector and WriterSelector map names to parsers. Readers are chosen by file
 * extension regardless of case. Writers are chosen only by an exact lower-case extension given
 * without the dot.
 */
using System.IO;
using LorneMex.StructuredDataFileParser.FILETYPE.CSV;
using LorneMex.StructuredDataFileParser.FILETYPE.DB;
using LorneMex.StructuredDataFileParser.FILETYPE.DBF;
using LorneMex.StructuredDataFileParser.FILETYPE.MDB;
using LorneMex.StructuredDataFileParser.FILETYPE.TXT;
using LorneMex.StructuredDataFileParser.FILETYPE.XLS;
using LorneMex.StructuredDataFileParser.FILETYPE.XLSX;
using LorneMex.StructuredDataFileParser.SELECTOR;
using Xunit;

namespace LorneMex.Tests
{
    public class SelectorTest : TempFolderTest
    {
        [Fact]
        public void SelectsReadersByExtension()
        {
            Assert.IsType<CSVReader>(ReaderSelector.SelectReader("a.CSV"));
            Assert.IsType<MDBReader>(ReaderSelector.SelectReader("a.Mdb"));
            Assert.IsType<MDBReader>(ReaderSelector.SelectReader("a.accdb"));
            Assert.IsType<DBReader>(ReaderSelector.SelectReader("a.DB"));
            // A .xls path that doesn't exist still gets XLSReader.
            Assert.IsType<XLSReader>(ReaderSelector.SelectReader(Path.Combine(mDir, "missing.XLS")));
            Assert.IsType<XLSXReader>(ReaderSelector.SelectReader("a.xlsx"));
            Assert.IsType<DBFReader>(ReaderSelector.SelectReader("a.dbf"));
            Assert.IsType<TXTReader>(ReaderSelector.SelectReader("a.Txt"));
            // An extension with no matching reader yields null.
            Assert.Null(ReaderSelector.SelectReader("a.json"));

            // An xlsx workbook renamed to .xls is expected to get XLSXReader, so for an existing
            // .xls file the choice depends on the file's content and not on its name alone.
            string xlsx = new XLSXWriter().WriteFile("s", "book", DataFiles.Fruit(), mDir);
            File.Move(xlsx, Path.Combine(mDir, "book.xls"));
            Assert.IsType<XLSXReader>(ReaderSelector.SelectReader(Path.Combine(mDir, "book.xls")));
        }

        [Fact]
        public void SelectsWritersByExactExtensionName()
        {
            Assert.IsType<MDBWriter>(WriterSelector.SelectWriter("mdb"));
            Assert.IsType<DBWriter>(WriterSelector.SelectWriter("db"));
            Assert.IsType<XLSXWriter>(WriterSelector.SelectWriter("xlsx"));
            Assert.IsType<XLSWriter>(WriterSelector.SelectWriter("xls"));
            // A leading dot or upper case gives null, so callers must pass exactly "xlsx".
            Assert.Null(WriterSelector.SelectWriter(".xlsx"));
            Assert.Null(WriterSelector.SelectWriter("XLSX"));
        }
    }
}
