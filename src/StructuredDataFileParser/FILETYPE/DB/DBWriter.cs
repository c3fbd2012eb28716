/*
 * Writes a DataTable into a SQLite file in the given directory, creating the file and a table when
 * needed. WriteFile first calls CreateSqliteDb and CreateTable, then builds one INSERT statement
 * per row with the values written as SQL literals. It runs these inserts inside transactions that
 * are committed every 50000 rows and after the last row. Extra fields registered through
 * SetPlusField become TEXT columns after the data columns and get the same constant value on every
 * row, so they must be set before WriteFile is called. Progress is reported through
 * ShowProgressHandler when it is set.
 */
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;

namespace LorneMex.StructuredDataFileParser.FILETYPE.DB
{   
    /// <summary>
    /// sqlite写文件
    /// </summary>
    public class DBWriter : IFileWriter
    {
        /// <summary>
        /// Maps each extra column name to a constant value; it stays null until SetPlusField is
        /// first called, and every null check then skips extra columns entirely.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> mPlusFieldInfo = null;
        public ShowProgressHandler ShowProgressHandler { get; set; }
        /// <summary>
        /// 将数据写到sqlite文件里
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="fileName">文件名</param>
        /// <param name="table">数据源</param>
        /// <param name="dir">存储目录</param>
        /// <returns></returns>
        public string WriteFile(string tablename, string fileName, DataTable table, string dir)
        {
            //创建数据库存储文件
            string dbFile = Path.Combine(dir, fileName + ".db");

            // A failing step makes the method return an empty string instead of a file name;
            // CreateSqliteDb returns true on both of its paths.
            if (!CreateSqliteDb(dbFile))
            {
                return "";
            }
            if (!CreateTable(dbFile, tablename, table))
            {
                return "";
            }

            // The column list is built once and shared by every row; for columns Id and Name with
            // one extra field Src, it ends as Insert Into [T]([Id],[Name],[Src]) Values(.
            string sqltxt = $"Insert Into {QuoteName(tablename)}(";

            foreach (DataColumn col in table.Columns)
            {
                sqltxt += QuoteName(col.ColumnName) + ",";
            }
            if (mPlusFieldInfo != null)
            {
                foreach (var key in mPlusFieldInfo.Keys)
                {
                    // Keys are enumerated in the same order as Values further down, which keeps
                    // each extra value in line with its column.
                    sqltxt += QuoteName(key) + ",";
                }
            }

            sqltxt = sqltxt.TrimEnd(',') + ") Values(";

            using SQLiteConnection conn = new SQLiteConnection(ConnectString(dbFile));
            conn.Open();

            // Inserts are grouped in a transaction that is committed in batches further down.
            SQLiteTransaction transaction = conn.BeginTransaction();

            using SQLiteCommand cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            StringBuilder strb = new StringBuilder("");
            int cnt = 0;
            int totalCnt = table.Rows.Count;
            string bufferStr = "";
            foreach (DataRow row in table.Rows)
            {
                strb.Clear();
                strb.Append(sqltxt);
                foreach (DataColumn col in table.Columns)
                {
                    // Numeric values are written unquoted in the invariant culture, and null
                    // becomes the SQL literal NULL.
                    if (col.DataType == typeof(Int16) || col.DataType == typeof(Int32) || col.DataType == typeof(Int64) || col.DataType == typeof(decimal) || col.DataType == typeof(double) || col.DataType == typeof(float))
                    {
                        // The invariant culture keeps a point as the decimal separator, so 1234.5
                        // is written as 1234.5 regardless of the current culture.
                        bufferStr = (row[col] == System.DBNull.Value) ? "NULL" : Convert.ToString(row[col], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Text and all other types are trimmed, single quotes are doubled and NUL
                        // characters are removed before quoting, so O'Neil becomes 'O''Neil'; a
                        // DBNull here is written as an empty string '' rather than NULL.
                        bufferStr = (row[col] == System.DBNull.Value) ? "" : row[col].ToString().Trim().Replace("'", "''").Replace("\0", "");
                        bufferStr = "'" + bufferStr + "'";
                    }
                    strb.Append(bufferStr + ",");
                }
                //追加额外的字段
                if (mPlusFieldInfo != null)
                {
                    foreach (var value in mPlusFieldInfo.Values)
                    {
                        // Extra values go in as quoted text, with null written as an empty string.
                        strb.Append("'" + (value ?? "").Replace("'", "''") + "'");
                        strb.Append(",");
                    }
                }

                // The trailing comma is dropped and the value list closed, giving one complete
                // INSERT per row.
                cmd.CommandText = strb.ToString().TrimEnd(',') + ")";
                cmd.ExecuteNonQuery();

                cnt++;

                // With 120000 rows, commits happen at 50000, 100000 and 120000; a new transaction
                // is opened only while rows remain. An empty table runs no insert and only reports
                // 0 of 0 after the loop.
                if (cnt % 50000 == 0 || cnt == totalCnt)
                {
                    transaction.Commit();
                    if (cnt < totalCnt)
                        transaction = conn.BeginTransaction();

                    ShowProgressHandler?.Invoke(cnt, totalCnt, "记录数");
                }
            }
            ShowProgressHandler?.Invoke(cnt, totalCnt, "记录数");

            cmd.Dispose();
            conn.Close();
            conn.Dispose();
            GC.Collect();
            // Only the file name with .db is returned, not the full path inside dir.
            return fileName + ".db";
        }
        /// <summary>
        /// 设置额外的字段信息
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public void SetPlusField(string fieldName,string fieldValue)
        {
            if (mPlusFieldInfo == null)
            {
                mPlusFieldInfo = new System.Collections.Generic.Dictionary<string, string>();
            }
            // The first value given for a name is kept, and later calls with the same name are
            // ignored.
            if (!mPlusFieldInfo.ContainsKey(fieldName))
            {
                mPlusFieldInfo.Add(fieldName, fieldValue);
            }
        }

        private string ConnectString(string filename)
        {
            return string.Format("Data Source={0};Version=3;PRAGMA synchronous = OFF;", filename);
        }

        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        private bool CreateSqliteDb(string filePath)
        {
            // An existing file is left untouched and reused.
            if (File.Exists(filePath))
            {
                return true;
            }
            // CreateFile makes an empty database file, which is then opened and closed once with a
            // connection.
            SQLiteConnection.CreateFile(filePath);
            SQLiteConnection conn = new SQLiteConnection(ConnectString(filePath));
            conn.Open();
            conn.Close();
            conn.Dispose();
            return true;
        }

        private bool CreateTable(string dbFile, string tableName, DataTable table)
        {
            // Only the table name that sorts first in the file is compared; a same-named table
            // that does not sort first falls through to create table if not exists, which also
            // leaves it as it is. An existing table's columns are not changed.
            DBReader reader = new DBReader(dbFile);
            // A table of this name that already exists is kept, and the rows are appended to it.
            if (reader.GetFirstTableName() == tableName)
            {
                return true;
            }
            string sqltxt = "create table if not exists " + QuoteName(tableName) + "(";
            foreach (DataColumn col in table.Columns)
            {
                // Integer types map to INTEGER, decimal, double and float map to REAL, and every
                // other type maps to TEXT.
                if (col.DataType == typeof(Int16) || col.DataType == typeof(Int32) || col.DataType == typeof(Int64))
                {
                    sqltxt += QuoteName(col.ColumnName) + " INTEGER,";
                }
                else if (col.DataType == typeof(decimal) || col.DataType == typeof(double) || col.DataType == typeof(float))
                {
                    sqltxt += QuoteName(col.ColumnName) + " REAL,";
                }
                else
                {
                    sqltxt += QuoteName(col.ColumnName) + " TEXT,";
                }
            }
            if (mPlusFieldInfo != null)
            {
                foreach (var key in mPlusFieldInfo.Keys)
                {
                    // Extra fields are always TEXT columns, placed after the data columns in the
                    // same order that the INSERT lists them.
                    sqltxt += QuoteName(key) + " TEXT,";
                }
            }
            sqltxt = sqltxt.TrimEnd(',') + ")";
            try
            {
                using SQLiteConnection conn = new SQLiteConnection(ConnectString(dbFile));
                conn.Open();
                using SQLiteCommand cmd = new SQLiteCommand(sqltxt, conn);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
                return true;
            }
            catch
            {
                // Any error while creating the table is reported as false, which makes WriteFile
                // return an empty string.
                return false;
            }
        }
    }
}
