using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorneMex.StructuredDataFileParser.CORE;

namespace LorneMex.Tests
{
    /// <summary>
    /// Small tables and checks shared by the reader and writer tests.
    /// </summary>
    public static class DataFiles
    {
        public static DataTable Fruit()
        {
            DataTable table = new DataTable();
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("qty", typeof(string));
            table.Rows.Add("apple", "3");
            table.Rows.Add("pear", "5");
            table.Rows.Add("plum", "7");
            return table;
        }

        public static List<string> Names(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList();
        }

        /// <summary>
        /// The row count of each batch that ReadData hands over, -1 for a batch not marked last.
        /// </summary>
        public static List<int> Batches(IFileReader reader)
        {
            List<int> batches = new List<int>();
            reader.ReadData(0, (rows, isOver) => batches.Add(isOver ? rows.Rows.Count : -1));
            return batches;
        }

        public static List<string> Column(DataTable table, int index)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[index].ToString()).ToList();
        }
    }
}
