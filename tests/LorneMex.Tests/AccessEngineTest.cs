/*
 * Tests the Access and Excel 5.0 readers on files built from scratch under mDir. The Access
 * database is created with SQL through OleDbConnection, and the workbook is written record by
 * record and wrapped in a compound file with NPOI. Each test checks that ReaderSelector returns
 * the expected reader type. It also checks that the table list, field list, whole and ranged data,
 * row count and batches match what was written.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.FILETYPE.MDB;
using LorneMex.StructuredDataFileParser.FILETYPE.XLS_OLD;
using LorneMex.StructuredDataFileParser.SELECTOR;
using NPOI.POIFS.FileSystem;
using Xunit;

namespace LorneMex.Tests
{
    public class AccessEngineTest : TempFolderTest
    {
        /// <summary>
        /// Each value is added in order under the name "?", because the '?' placeholders in the SQL
        /// are bound by position.
        /// </summary>
        private static void Execute(OleDbConnection conn, string sql, params object[] values)
        {
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value);
            }
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        [Fact]
        public void ReadsAnAccessFile()
        {
            string mdb = Path.Combine(mDir, "shop.mdb");
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + mdb))
            {
                conn.Open();
                // Sorted by name, the tables are MSysObjects, fruit and ~tmp, since uppercase
                // sorts before lowercase. So the expectation that fruit is the first table and
                // table 0 shows that the reader passes over MSysObjects.
                Execute(conn, "create table [MSysObjects]([id] INT)");
                Execute(conn, "create table [~tmp]([id] INT)");
                Execute(conn, "create table [fruit]([name] TEXT, [qty] INT, [price] FLOAT)");
                Execute(conn, "insert into [fruit]([name],[qty],[price]) values(?,?,?)", "apple", 3, 1.5);
                Execute(conn, "insert into [fruit]([name],[qty],[price]) values(?,?,?)", "pear", 5, 2.5);
                Execute(conn, "insert into [fruit]([name],[qty],[price]) values(?,?,?)", "plum", 7, 0.5);
            }
            // The same database under an .accdb name checks that the selector maps both extensions
            // to MDBReader.
            File.Copy(mdb, Path.Combine(mDir, "shop.accdb"));

            foreach (string file in new[] { mdb, Path.Combine(mDir, "shop.accdb") })
            {
                MDBReader reader = Assert.IsType<MDBReader>(ReaderSelector.SelectReader(file));
                Assert.Equal("fruit", reader.GetFirstTableName());
                Assert.Equal(new List<string> { "name", "qty", "price" }, reader.GetFieldList(0));
                Assert.Equal(new List<string> { "apple", "pear", "plum" }, DataFiles.Column(reader.GetData(0), 0));
                // GetData(0, 1, 2) is expected to give the rows at positions 1 and 2 counted from
                // 0, pear and plum, so column 1 reads 5 and 7.
                Assert.Equal(new List<string> { "5", "7" }, DataFiles.Column(reader.GetData(0, 1, 2), 1));
                Assert.Equal(3, reader.GetTableRowCount(0));
                // All three rows are expected in a single batch marked last.
                Assert.Equal(new List<int> { 3 }, DataFiles.Batches(reader));
            }
        }

        /// <summary>
        /// Appends one record: a 16-bit type, a 16-bit body length, then the body. Strings go in as
        /// ASCII bytes with no length prefix, doubles as 8 bytes and bytes as 1 byte. Any other
        /// value becomes an unsigned 16-bit number, so each int literal below takes two bytes, and
        /// one outside 0 to 65535 would throw.
        /// </summary>
        private static void Record(BinaryWriter writer, ushort type, params object[] fields)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter field = new BinaryWriter(data);
            foreach (object value in fields)
            {
                if (value is string text)
                {
                    field.Write(Encoding.ASCII.GetBytes(text));
                }
                else if (value is double number)
                {
                    field.Write(number);
                }
                else if (value is byte small)
                {
                    field.Write(small);
                }
                else
                {
                    field.Write(Convert.ToUInt16(value));
                }
            }
            writer.Write(type);
            writer.Write((ushort)data.Length);
            writer.Write(data.ToArray());
        }

        /// <summary>
        /// An Excel 5.0 workbook with one sheet "Stock": a title row, a header row and two rows.
        /// </summary>
        private string WriteBiff5()
        {
            MemoryStream book = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(book);
            Record(writer, 0x0809, 0x0500, 0x0005, 0, 0);
            Record(writer, 0x0085, 0, 0, (byte)0, (byte)0, (byte)5, "Stock");
            Record(writer, 0x000A);
            // The sheet's offset is known only once the workbook part is written. It is stored as
            // a 32-bit value at byte 16: the first record takes 12 bytes (4 of header plus four
            // 2-byte fields), and the second record's header takes 4 more. So it overwrites that
            // record's two leading 2-byte zero placeholders.
            long sheetStart = book.Position;
            book.Position = 12 + 4;
            writer.Write((uint)sheetStart);
            book.Position = sheetStart;
            Record(writer, 0x0809, 0x0500, 0x0010, 0, 0);
            Record(writer, 0x0000, 0, 4, 0, 2, 0);
            // A text cell gives row, column and a third value, then the text length and the
            // characters. "Stock list" sits at row 0, column 0 with length 10.
            Record(writer, 0x0204, 0, 0, 15, 10, "Stock list");
            Record(writer, 0x0204, 1, 0, 15, 4, "name");
            Record(writer, 0x0204, 1, 1, 15, 3, "qty");
            Record(writer, 0x0204, 2, 0, 15, 5, "apple");
            Record(writer, 0x0203, 2, 1, 15, 3.0);
            Record(writer, 0x0204, 3, 0, 15, 4, "pear");
            Record(writer, 0x0203, 3, 1, 15, 5.5);
            Record(writer, 0x000A);
            // NPOI stores the record stream as a document named "Book" inside a compound file,
            // which is then saved as old.xls.
            POIFSFileSystem fs = new POIFSFileSystem();
            book.Position = 0;
            fs.CreateDocument(book, "Book");
            string file = Path.Combine(mDir, "old.xls");
            using (FileStream stream = File.Create(file))
            {
                fs.WriteFileSystem(stream);
            }
            return file;
        }

        [Fact]
        public void ReadsAnExcel5Workbook()
        {
            IFileReader reader = ReaderSelector.SelectReader(WriteBiff5());

            Assert.IsType<XLS_OLDReader>(reader);
            // The single sheet Stock is expected to be listed with a trailing $.
            Assert.Equal(new List<string> { "Stock$" }, reader.GetTableList());
            // With no CheckFieldValid, the title row is taken as the header. "Stock list" loses
            // its space, and the empty second cell is named UnknowColumn.
            Assert.Equal(new List<string> { "Stocklist", "UnknowColumn" }, reader.GetFieldList(0));
            // The check receives a row's field names. Row 1, the first row that contains qty, then
            // becomes the header.
            reader.CheckFieldValid = fields => fields.Contains("qty");
            Assert.Equal(new List<string> { "name", "qty" }, reader.GetFieldList(0));
            // GetData still returns every row, including the title and the header, so column 0
            // lists four values and the row count is 4.
            Assert.Equal(new List<string> { "Stock list", "name", "apple", "pear" }, DataFiles.Column(reader.GetData(0), 0));
            // Rows 2 and 3, counted from 0, are the apple and pear rows. The stored 3.0 is
            // expected back as "3".
            Assert.Equal(new List<string> { "3", "5.5" }, DataFiles.Column(reader.GetData(0, 2, 3), 1));
            Assert.Equal(4, reader.GetTableRowCount(0));
            Assert.Equal(new List<int> { 4 }, DataFiles.Batches(reader));
            // Reading a file that does not exist must throw some exception.
            Assert.ThrowsAny<Exception>(() => new XLS_OLDReader(Path.Combine(mDir, "none.xls")).GetTableRowCount(0));
        }
    }
}
