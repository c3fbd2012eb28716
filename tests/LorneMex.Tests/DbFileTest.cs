/*
 * Round-trips a table through DBWriter and DBReader in a SQLite file. It covers a plus field
 * appended to each row, progress reports and a write under a culture that uses a comma decimal
 * separator. It also covers appending to an existing table and which table counts as first once a
 * second one is added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using LorneMex.StructuredDataFileParser.FILETYPE.DB;
using Xunit;

namespace LorneMex.Tests
{
    public class DbFileTest : TempFolderTest
    {
        [Fact]
        public void WritesAndReadsASqliteFile()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("price", typeof(double));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(1, 1.5, "O'Brien");
            table.Rows.Add(2, DBNull.Value, "pear");
            table.Rows.Add(3, 2.25, "plum");
            DBWriter writer = new DBWriter();
            // The source column with "shop 1" is added to every written row and is read back as
            // the fourth field.
            writer.SetPlusField("source", "shop 1");
            List<string> progress = new List<string>();
            writer.ShowProgressHandler = (cur, max, msg) => progress.Add(cur + "/" + max);

            Assert.Equal("shop.db", writer.WriteFile("b_items", "shop", table, mDir));
            // Progress is reported as current/max, and writing three rows reaches 3/3.
            Assert.Contains("3/3", progress);
            // The second write runs with a comma decimal separator. Reading 2.25 back from row 5
            // shows the numbers are stored independently of the culture.
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = culture;
            try
            {
                writer.WriteFile("b_items", "shop", table, mDir);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            DBReader reader = new DBReader(Path.Combine(mDir, "shop.db"));
            Assert.Equal(new List<string> { "id", "price", "name", "source" }, reader.GetFieldList(0));
            DataTable read = reader.GetData(0);
            // Both writes append to b_items, giving six rows.
            Assert.Equal(6, read.Rows.Count);
            // Integers come back as Int64, so the expected value is 1L.
            Assert.Equal(1L, read.Rows[0]["id"]);
            Assert.Equal(1.5, read.Rows[0]["price"]);
            Assert.Equal(DBNull.Value, read.Rows[1]["price"]);
            Assert.Equal(2.25, read.Rows[5]["price"]);
            Assert.Equal("O'Brien", read.Rows[0]["name"]);
            Assert.Equal("shop 1", read.Rows[5]["source"]);
            // GetData(0, 1, 3) is expected to give ids 2 and 3, the rows at positions 1 and 2
            // counted from 0.
            Assert.Equal(new List<string> { "2", "3" }, DataFiles.Column(reader.GetData(0, 1, 3), 0));
            Assert.Equal(6, reader.GetTableRowCount(0));
            Assert.Equal(new List<int> { 6 }, DataFiles.Batches(reader));

            // a_more sorts before b_items, and once it is added to shop.db the reader reports it
            // as the first table.
            new DBWriter().WriteFile("a_more", "shop", DataFiles.Fruit(), mDir);
            Assert.Equal("a_more", reader.GetFirstTableName());
            // DBWriter returns only the file name, shop.db, where XLSWriter in ExcelFileTest
            // returns the full path.
            Assert.Equal("shop.db", writer.WriteFile("b_items", "shop", table, mDir));
        }
    }
}
