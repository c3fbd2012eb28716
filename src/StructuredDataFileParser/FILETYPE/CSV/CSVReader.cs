/*
 * Reads one CSV file into DataTables whose columns are all strings, parsing lines with
 * CsvFileReader. GetFieldList samples the first three lines, takes the first one CheckFieldValid
 * accepts as the header, and records where data begins in DataStartRowIndex and _HaveFieldNameRow.
 * GetData, ReadData and GetTableRowCount each call GetFieldList first, then reparse the whole file
 * and skip lines before that start index. The range form of GetData ignores headers and addresses
 * raw lines under generated names Column0, Column1 and so on.
 */
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.FILETYPE.TXT;
using System;
using System.Collections.Generic;
using System.Data;

namespace LorneMex.StructuredDataFileParser.FILETYPE.CSV
{
    /// <summary>
    /// CSV文件读取器
    /// </summary>
    public class CSVReader : IFileReader
    {
        /// <summary>
        /// Path reopened by every read; DataStartRowIndex below is the zero-based raw line where
        /// data begins, set by GetFieldList.
        /// </summary>
        private string mFileName;
        //数据读取有效行的起始行下标
        private int DataStartRowIndex = 1;
        /// <summary>
        /// 构造CSV文件读取器
        /// </summary>
        /// <param name="filename">CSV文件名</param>
        public CSVReader(string filename)
        {
            this.mFileName = filename;
        }

        /// <summary>
        /// 获取表格列表
        /// </summary>
        /// <returns></returns>
        public override List<string> GetTableList()
        {
            // Returns null instead of a list; callers must handle null.
            return null;
        }

        /// <summary>
        /// 获取字段列表
        /// </summary>
        /// <param name="tableIndex"></param>
        /// <returns></returns>
        public override List<string> GetFieldList(int tableIndex)
        {
            List<string> ret = new List<string>();
            //只取前3行数据查字段
            DataTable dt = GetData(tableIndex, 0, 2);
            int tmpRowIndex = 0;
            bool haveFieldName = false;
            foreach (DataRow row in dt.Rows)
            {
                ret.Clear();
                foreach (DataColumn col in dt.Columns)
                {
                    ret.Add(row[col].ToString());
                }
                if (CheckFieldValid == null)
                {
                    haveFieldName = true;
                    DataStartRowIndex = 1;
                    break;
                }
                if (CheckFieldValid(ret))
                {
                    haveFieldName = true;
                    DataStartRowIndex = tmpRowIndex + 1;
                    break;
                }
                ret.Clear();
                tmpRowIndex++;
            }
            //如果全部行都不是规范的
            if (!haveFieldName)
            {
                DataStartRowIndex=0;
                //没有有效的字段行，所有行都作为数据行，此处补一组字段名
                int idx = 0;
                foreach (DataColumn col in dt.Columns)
                {
                    ret.Add("Column" + idx.ToString());
                    idx++;
                }
            }
            _HaveFieldNameRow = haveFieldName;
            // An empty file or empty first line gives a sample with no columns, so the list is
            // empty, GetData returns an empty table, ReadData makes no callback and
            // GetTableRowCount returns 0.
            return StandardFieldName(ret);
        }

        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="tableIndex"></param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex)
        {
            DataTable dt = new DataTable();
            // GetFieldList has to run before reading because it sets DataStartRowIndex.
            var fields = GetFieldList(tableIndex);
            if (fields.Count > 0)
            {
                foreach (var item in fields)
                {
                    dt.Columns.Add(item, typeof(string));
                }
            }
            else
                return dt;
            using (CsvFileReader reader = new CsvFileReader(mFileName))
            {
                CsvRow row = new CsvRow();
                int rowIndex=0;
                // Reading ends at the first line ReadRow rejects, which includes an empty line, so
                // rows after a blank line are not loaded.
                while (reader.ReadRow(row))
                {
                    var columns = row.ToArray();
                    if (rowIndex>=DataStartRowIndex)
                        dt.Rows.Add(columns);
                    rowIndex++;
                }
            }
            GC.Collect();
            return dt;
        }

        /// <summary>
        /// 获取数据表指定数据行范围内的数据
        /// </summary>
        /// <param name="tableIndex">数据表数据下表</param>
        /// <param name="startRowIndex">开始行下标</param>
        /// <param name="endRowIndex">结束行下标</param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            // Columns come from the field count of the file's first line; startRowIndex and
            // endRowIndex are inclusive zero-based raw line numbers, header included, so 0 and 2
            // return up to three lines.
            DataTable dt = new DataTable();
            using (CsvFileReader reader = new CsvFileReader(mFileName))
            {
                CsvRow row = new CsvRow();
                int rowIndex = 0;
                while (reader.ReadRow(row))
                {
                    //添加列
                    if (rowIndex==0)
                    {
                        int colIndex = 0;
                        foreach (var item in row)
                        {
                            dt.Columns.Add("Column" + colIndex.ToString(), typeof(string));
                            colIndex++;
                        }
                    }
                    if (rowIndex>=startRowIndex && rowIndex<=endRowIndex)
                    {
                        var columns = row.ToArray();
                        dt.Rows.Add(columns);
                    }
                    else if(rowIndex>endRowIndex)
                    {
                        // Stops at the first line past the range instead of reading the rest of
                        // the file.
                        break;
                    }
                    rowIndex++;
                }
            }
            GC.Collect();
            return dt;
        }

        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            DataTable dt = new DataTable();
            var fields = GetFieldList(tableIndex);
            if (fields.Count > 0)
            {
                foreach (var item in fields)
                {
                    dt.Columns.Add(item, typeof(string));
                }
            }
            else
                return;
            using (CsvFileReader reader = new CsvFileReader(mFileName))
            {
                CsvRow row = new CsvRow();
                int rowIndex = 0;
                while (reader.ReadRow(row))
                {
                    var columns = row.ToArray();
                    if (rowIndex >= DataStartRowIndex)
                        dt.Rows.Add(columns);
                    // Every 10000 rows the same DataTable is passed with isOver false and then
                    // emptied, so the callback must copy any rows it keeps before returning.
                    if (dt.Rows.Count >= 10000)
                    {
                        callback(dt, false);
                        dt.Rows.Clear();
                    }
                    rowIndex++;
                }
            }

            if (dt.Columns.Count > 0)
            {
                // The final call with isOver true carries the rest: 25000 data rows give two
                // batches of 10000 and a last call with 5000, while exactly 20000 give a last call
                // with no rows.
                callback(dt, true);
                dt.Rows.Clear();
            }

            GC.Collect();
        }

        /// <summary>
        /// Counts lines from DataStartRowIndex on by reparsing the whole file, returning 0 when the
        /// field list is empty.
        /// </summary>
        public override int GetTableRowCount(int tableIndex)
        {
            var fields=GetFieldList(tableIndex);
            if (fields.Count == 0)
                return 0;
            int ret = 0;
            using (CsvFileReader reader = new CsvFileReader(mFileName))
            {
                CsvRow row = new CsvRow();
                int rowIndex = 0;
                while (reader.ReadRow(row))
                {
                    if (rowIndex >= DataStartRowIndex)
                    {
                        ret++;
                    }
                        
                    rowIndex++;
                }
            }
            GC.Collect();
            return ret;
        }
    }
}
