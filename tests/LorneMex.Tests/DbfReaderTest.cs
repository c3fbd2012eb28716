/*
 * Builds a small dBASE III file byte by byte and checks DBFReader on it. The reader should list
 * the field names and skip the record marked deleted. With CheckFieldValid, it should promote the
 * first record to the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorneMex.StructuredDataFileParser.FILETYPE.DBF;
using Xunit;

namespace LorneMex.Tests
{
    public class DbfReaderTest : TempFolderTest
    {
        /// <summary>
        /// A dBASE III file with the character fields NAME (10) and QTY (5); the third record is
        /// marked deleted.
        /// </summary>
        private string WriteDbf()
        {
            string[][] records = { new[] { "Fruit", "Qty" }, new[] { "apple", "3" }, new[] { "gone", "1" }, new[] { "pear", "12" } };
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            // The header starts with 4 leading bytes, then the record count at byte 4, the header
            // length at byte 8 and the record length at byte 10, the offsets TDbfTable reads.
            writer.Write(new byte[] { 0x03, 124, 1, 1 });
            writer.Write(records.Length);
            // The header length is 32 bytes of file header, plus two 32-byte field descriptors,
            // plus the 0x0D terminator: 97 in all.
            writer.Write((short)(32 + 2 * 32 + 1));
            // The record length is one deletion-flag byte plus the field widths 10 and 5, which
            // makes 16.
            writer.Write((short)(1 + 10 + 5));
            // Twenty zero bytes bring the file header to 32 bytes: 4 + 4 + 2 + 2 + 20.
            writer.Write(new byte[20]);
            foreach (var field in new[] { Tuple.Create("NAME", 10), Tuple.Create("QTY", 5) })
            {
                byte[] descriptor = new byte[32];
                // Each descriptor holds the zero-padded name at byte 0, the type C at byte 11 and
                // the width at byte 16, where the width is read back.
                Encoding.ASCII.GetBytes(field.Item1).CopyTo(descriptor, 0);
                descriptor[11] = (byte)'C';
                descriptor[16] = (byte)field.Item2;
                writer.Write(descriptor);
            }
            writer.Write((byte)0x0D);
            for (int i = 0; i < records.Length; i++)
            {
                // Record 2 starts with '*', the deleted mark, and the others with a space. Names
                // are padded right to 10 characters and quantities left to 5, so the reader must
                // trim both.
                writer.Write(Encoding.ASCII.GetBytes((i == 2 ? "*" : " ") + records[i][0].PadRight(10) + records[i][1].PadLeft(5)));
            }
            // An end-of-file byte follows the records. Reading stops after the record count, so
            // this byte is never treated as a record.
            writer.Write((byte)0x1A);
            string file = Path.Combine(mDir, "fruit.dbf");
            File.WriteAllBytes(file, data.ToArray());
            return file;
        }

        [Fact]
        public void ReadsFieldsAndRecordsSkippingDeletedOnes()
        {
            DBFReader reader = new DBFReader(WriteDbf());

            Assert.Equal(new List<string> { "NAME", "QTY" }, reader.GetFieldList(0));
            // Without a header check, the first record, Fruit and Qty, is plain data, and the
            // deleted record "gone" is left out.
            Assert.Equal(new List<string> { "Fruit", "apple", "pear" }, DataFiles.Column(reader.GetData(0), 0));
            Assert.Equal(new List<string> { "Qty", "3", "12" }, DataFiles.Column(reader.GetData(0), 1));
        }

        [Fact]
        public void PromotesTheFirstRecordToHeader()
        {
            DBFReader reader = new DBFReader(WriteDbf());
            // Fruit appears only in record 0. That record then supplies the field names and is
            // left out of both the data and the row count.
            reader.CheckFieldValid = fields => fields.Contains("Fruit");

            Assert.Equal(new List<string> { "Fruit", "Qty" }, reader.GetFieldList(0));
            Assert.Equal(new List<string> { "apple", "pear" }, DataFiles.Column(reader.GetData(0), 0));
            Assert.Equal(2, reader.GetTableRowCount(0));
        }
    }
}
