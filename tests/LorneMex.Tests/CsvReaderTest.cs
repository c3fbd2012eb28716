using System.Data;
using System.IO;
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.SELECTOR;
using Xunit;

namespace LorneMex.Tests
{
    public class CsvReaderTest
    {
        [Fact]
        public void SelectedReaderReadsHeaderAndRows()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            File.WriteAllText(file, "name,count\napple,3\npear,5\n");

            IFileReader reader = ReaderSelector.SelectReader(file);
            DataTable table = reader.GetData(0);

            Assert.Equal(new[] { "name", "count" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("pear", table.Rows[1]["name"]);
            Assert.Equal("5", table.Rows[1]["count"]);
            File.Delete(file);
        }
    }
}
