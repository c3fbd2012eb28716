/*
 * Tests CSVReader. The selector picks it for a .csv file, and CheckFieldValid lets it find a
 * header row below a title. It also cleans and de-duplicates field names, falls back to generated
 * names when no row passes the check, and reads back quoted fields written by CsvFileWriter.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.FILETYPE.CSV;
using LorneMex.StructuredDataFileParser.SELECTOR;
using Xunit;

namespace LorneMex.Tests
{
    public class CsvReaderTest : TempFolderTest
    {
        [Fact]
        public void SelectedReaderReadsHeaderAndRows()
        {
            string file = Path.Combine(mDir, "fruit.csv");
            File.WriteAllText(file, "name,count\napple,3\npear,5\n");

            IFileReader reader = ReaderSelector.SelectReader(file);
            DataTable table = reader.GetData(0);

            Assert.Equal(new List<string> { "name", "count" }, DataFiles.Names(table));
            Assert.Equal(new List<string> { "apple", "pear" }, DataFiles.Column(table, 0));
            Assert.Equal("5", table.Rows[1]["count"]);
        }

        [Fact]
        public void FindsTheHeaderBelowATitleAndReadsTheData()
        {
            string file = Path.Combine(mDir, "sales.csv");
            File.WriteAllText(file, "Sales report,2024,,x\nname,unit.price,unit price,name\napple,1.5,a,b\npear,2,c,d\n");
            CSVReader reader = new CSVReader(file);
            reader.CheckFieldValid = fields => fields.Contains("name");

            // The dot is expected to become an underscore and the space to be dropped. The
            // repeated name gets the suffix _1.
            Assert.Equal(new List<string> { "name", "unit_price", "unitprice", "name_1" }, reader.GetFieldList(0));
            DataTable table = reader.GetData(0);
            Assert.Equal(new List<string> { "apple", "pear" }, DataFiles.Column(table, 0));
            Assert.Equal("2", table.Rows[1]["unit_price"]);
            // GetData(0, 1, 2) counts file lines from 0, so it returns the header line followed by
            // the first data line.
            Assert.Equal(new List<string> { "name", "apple" }, DataFiles.Column(reader.GetData(0, 1, 2), 0));
            Assert.Equal(2, reader.GetTableRowCount(0));
            Assert.Equal(new List<int> { 2 }, DataFiles.Batches(reader));

            // When no row passes the check there is no header. The columns are named Column0 to
            // Column3, and all four lines, title and header included, are read as data.
            reader.CheckFieldValid = fields => false;
            Assert.Equal(new List<string> { "Column0", "Column1", "Column2", "Column3" }, reader.GetFieldList(0));
            Assert.False(reader.HaveFieldNameRow);
            Assert.Equal(4, reader.GetData(0).Rows.Count);
        }

        [Fact]
        public void ReadsBackQuotedFieldsThatTheWriterWrote()
        {
            string file = Path.Combine(mDir, "quoted.csv");
            // A value holding a comma and one holding double quotes check that the writer's
            // quoting and the reader's parsing agree.
            using (CsvFileWriter writer = new CsvFileWriter(file))
            {
                writer.WriteRow(new CsvRow { "name", "note" });
                writer.WriteRow(new CsvRow { "a,b", "say \"hi\"" });
            }

            DataTable table = new CSVReader(file).GetData(0);

            Assert.Equal("a,b", table.Rows[0]["name"]);
            Assert.Equal("say \"hi\"", table.Rows[0]["note"]);
        }
    }
}
