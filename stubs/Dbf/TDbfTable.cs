// Stand-in for the dBASE reader that DBFReader was built against: reads a dBASE III/IV .dbf file
// (header, field descriptors, records) into a DataTable of trimmed strings. Deleted records are
// skipped.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Dbf
{
    public class TDbfTable
    {
        public TDbfTable(string fileName)
        {
            DbfFields = new List<TDbfField>();
            Table = new DataTable();
            byte[] data = File.ReadAllBytes(fileName);
            int recordCount = BitConverter.ToInt32(data, 4);
            int headerLength = BitConverter.ToUInt16(data, 8);
            int recordLength = BitConverter.ToUInt16(data, 10);
            for (int pos = 32; pos < headerLength && data[pos] != 0x0D; pos += 32)
            {
                string name = Encoding.Default.GetString(data, pos, 11).TrimEnd('\0').Trim();
                TDbfField field = new TDbfField(name, data[pos + 16]);
                DbfFields.Add(field);
                Table.Columns.Add(name, typeof(string));
            }
            for (int i = 0; i < recordCount; i++)
            {
                int pos = headerLength + i * recordLength;
                if (pos + recordLength > data.Length)
                {
                    break;
                }
                if (data[pos] == '*')
                {
                    continue;
                }
                DataRow row = Table.NewRow();
                pos++;
                for (int j = 0; j < DbfFields.Count; j++)
                {
                    row[j] = Encoding.Default.GetString(data, pos, DbfFields[j].Length).Trim();
                    pos += DbfFields[j].Length;
                }
                Table.Rows.Add(row);
            }
        }

        public List<TDbfField> DbfFields { get; private set; }

        public DataTable Table { get; private set; }
    }
}
