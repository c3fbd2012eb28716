/*
 * Reads a SQLite file through System.Data.SQLite, always working on the table whose name sorts
 * first in sqlite_master, whatever table index the caller passes. Each query goes through
 * GetSqliteDataTable, which opens a new connection, fills a DataTable and closes the connection,
 * so no connection state is kept between calls. QuoteName puts table and column names inside
 * square brackets before they go into SQL text. ReadData uses the row count to choose between one
 * callback with the whole table and a series of 10000-row pages read with LIMIT offset,count.
 */
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;

namespace LorneMex.StructuredDataFileParser.FILETYPE.DB
{
    /// <summary>
    /// sqlite数据库读取类
    /// </summary>
    public class DBReader : IFileReader
    {
        /// <summary>
        /// Path given to the constructor, used in the connection string of every query.
        /// </summary>
        private string mFileName = "";
        public DBReader(string filename)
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
        /// 获取表中的字段列表
        /// </summary>
        /// <param name="tableIndex">选择表索引号</param>
        /// <returns></returns>
        public override List<string> GetFieldList(int tableIndex)
        {
            List<string> result = new List<string>();

            // tableIndex is not used here; the field list always comes from the first table by
            // name.
            string tablename = GetFirstTableName();
            DataTable tableinfo = GetSqliteDataTable($@"PRAGMA table_info({QuoteName(tablename)})");

            foreach (DataRow row in tableinfo.Rows)
            {
                string name = row["name"].ToString();
                result.Add(name);
            }

            return result;
        }

        /// <summary>
        /// 从表中读取数据
        /// </summary>
        /// <param name="tableIndex">选择表索引号</param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex)
        {
            string tablename = GetFirstTableName();
            return GetSqliteDataTable($"Select * from {QuoteName(tablename)}");
        }

        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            string tablename = GetFirstTableName();
            // SQLite LIMIT offset,count makes the end index exclusive, so start 20000 and end
            // 30000 asks for rows 20000 to 29999.
            return GetSqliteDataTable("Select * from " + QuoteName(tablename) + $" limit {startRowIndex},{endRowIndex - startRowIndex}");
        }

        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            // The index passed here does not matter, because GetTableRowCount always counts the
            // first table.
            int cnt = GetTableRowCount(1);

            // Up to 10000 rows are delivered in a single call, with the last-chunk flag set.
            if (cnt <= 10000)
            {
                callback(GetData(tableIndex), true);
                return;
            }
            else
            {
                var readedCnt = 0;
                // Full pages are sent with the flag false; for 25000 rows this loop runs twice,
                // for offsets 0 and 10000.
                for (readedCnt = 0; readedCnt < (cnt / 10000); readedCnt++)
                {
                    callback(GetData(0, readedCnt * 10000,
                        readedCnt * 10000 + 10000), false);
                }
                // In that example the last call reads from offset 20000 and returns the remaining
                // 5000 rows with the flag true; when the count is an exact multiple of 10000, this
                // page is empty.
                callback(GetData(0, readedCnt * 10000,
                    readedCnt * 10000 + 10000), true);
            }
        }
        private string ConnectString(string filename)
        {
            return string.Format("Data Source={0};Version=3;", filename);
        }

        private static string QuoteName(string name)
        {
            // A closing bracket inside the name is doubled, so a]b becomes [a]]b]; null is treated
            // as an empty name.
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        private DataTable GetSqliteDataTable(string sql)
        {
            DataTable result = new DataTable();
            // The using block closes the connection even if Fill throws.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectString(mFileName)))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                adapter.Fill(result);
                conn.Close();
            }
            return result;
        }

        public string GetFirstTableName()
        {
            // The first name in alphabetical order is returned. On a file with no tables the result
            // is an empty string.
            DataTable tbs = GetSqliteDataTable("select name from sqlite_master where type='table' order by name;");
            string tablename = string.Empty;
            foreach (DataRow row in tbs.Rows)
            {
                tablename = row["name"].ToString();
                break;
            }
            return tablename;
        }

        public override int GetTableRowCount(int tableIndex)
        {
            string tablename = GetFirstTableName();
            DataTable cnt = GetSqliteDataTable($"Select count(*) as Cnt from {QuoteName(tablename)}");

            // count(*) returns exactly one row, and its first cell is read as the total.
            return cnt == null ? 0 : Convert.ToInt32(cnt.Rows[0][0]);
        }
    }
}
