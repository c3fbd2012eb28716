/*
 * Reads a dBase DBF file into a DataTable through TDbfTable, loading the whole file on every call.
 * GetData can turn the first data row into column names when the CheckFieldValid check rejects the
 * field names stored in the file but accepts that first row. GetFieldList, GetTableRowCount and
 * the range overload are all built on GetData, so each one repeats the full read and the same
 * header detection. The table index is not used to pick a table.
 */
using Dbf;
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;

namespace LorneMex.StructuredDataFileParser.FILETYPE.DBF
{
    /// <summary>
    /// dbf数据文件读取
    /// </summary>
    public class DBFReader : IFileReader
    {
        private string mFileName = "";
        /// <summary>
        /// Set to 1 when the first row has been taken as the header.
        /// </summary>
        private int DataStartRowIndex;
        public DBFReader(string filename)
        {
            mFileName = filename;
        }
        /// <summary>
        /// 获取表名列表
        /// </summary>
        /// <returns></returns>
        public override List<string> GetTableList()
        {
            // Table listing is not provided, so callers get null.
            return null;
        }

        /// <summary>
        /// 获取第index张表中的字段列表
        /// </summary>
        /// <param name="tableIndex">选择表索引号</param>
        /// <returns></returns>
        public override List<string> GetFieldList(int tableIndex)
        {
            List<string> result = new List<string>();
            // Column names are read after any header promotion in GetData, so they may be the
            // first row's values rather than the stored field names.
            var table = GetData(0);
            foreach (DataColumn col in table.Columns)
            {
                result.Add(col.ColumnName);
            }
            table.Dispose();
            return result;
        }

        /// <summary>
        /// Both null and DBNull map to an empty string, so blank cells can be tested with Trim
        /// without a null check.
        /// </summary>
        private string ConvertToString(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj == DBNull.Value)
            {
                return "";
            }
            return obj.ToString();
        }

        /// <summary>
        /// 从表中读取数据
        /// </summary>
        /// <param name="tableIndex">选择表索引号</param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex)
        {
            TDbfTable mytable = new TDbfTable(mFileName);
            
            List<string> fieldlist = new List<string>();
            foreach(TDbfField field in mytable.DbfFields)
            {
                fieldlist.Add(field.GetFieldName());
            }

            // Header detection runs only when a check is set, the stored names fail it and there
            // is at least one row to look at.
            if (
                CheckFieldValid != null &&
                CheckFieldValid(fieldlist) == false &&
                mytable.Table.Rows.Count > 0
                )
            {
                //判断第一行是不是列
                List<string> rowlist = new List<string>();
                foreach(DataColumn col in mytable.Table.Columns)
                {
                    rowlist.Add(ConvertToString(mytable.Table.Rows[0][col]));
                }
                // The first row's cell values, taken in column order, are tested with the same
                // check as the stored names.
                if (CheckFieldValid(rowlist))
                {
                    DataStartRowIndex = 1;
                    // Walking the columns from last to first lets RemoveAt drop a column without
                    // shifting the indexes still to be visited.
                    for (int i = (mytable.Table.Columns.Count - 1); i >= 0; i--)
                    {
                        if (mytable.Table.Columns.Count > i)
                        {
                            string value = ConvertToString(mytable.Table.Rows[0][mytable.Table.Columns[i]]);

                            // A blank cell or a lone ! in the first row drops that column; for
                            // first-row values Id, empty and Name, the middle column is removed
                            // and the others are renamed Id and Name.
                            if (
                                string.IsNullOrEmpty(value.Trim()) || 
                                value.Trim() == "!")
                            {
                                //删除列
                                mytable.Table.Columns.RemoveAt(i);
                            }
                            else
                            {
                                mytable.Table.Columns[i].ColumnName = value.Trim();
                            }
                        }
                    }
                    // The header row is removed so it is not returned as data.
                    mytable.Table.Rows.RemoveAt(0);
                }
            }

            return mytable.Table;
        }

        /// <summary>
        /// 获取指定范围内的数据
        /// </summary>
        /// <param name="tableIndex"></param>
        /// <param name="startRowIndex"></param>
        /// <param name="endRowIndex"></param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex,int startRowIndex,int endRowIndex)
        {
            DataTable table = GetData(tableIndex);
            DataTable newtable = table.Clone();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Both ends are inclusive, so start 0 and end 9 copy 10 rows into the clone, which
                // has the same columns and no rows.
                if (i >= startRowIndex && i <= endRowIndex)
                {
                    newtable.ImportRow(table.Rows[i]);
                }
            }
            // The full table's rows are cleared once the range has been copied.
            table.Clear();
            return newtable;
        }
        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            // The whole file is delivered in one callback, flagged as the last chunk.
            callback(GetData(tableIndex), true);
        }

        public override int GetTableRowCount(int tableIndex)
        {
            DataTable table = GetData(0);
            if (table == null)
                return 0;
            // The count is taken after header promotion, so a promoted header row is not counted.
            int cnt = table.Rows.Count;
            table.Dispose();
            return cnt;
        }
    }
}
