/*
 * Reads the data of an Access database file through OleDb and always works on the first user table
 * that GetFirstTableName finds, because no method uses its tableIndex argument to pick a table.
 * Each public call opens its own connection, so calls can come in any order and share only the
 * file name. GetFieldList reads column names from the schema. The two GetData overloads return all
 * rows or an inclusive row range. ReadData splits larger tables into 10000-row ranges and passes
 * each to a callback.
 */
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace LorneMex.StructuredDataFileParser.FILETYPE.MDB
{
    public class MDBReader : IFileReader
    {
        /// <summary>
        /// Path of the database file; it goes into the connection string of every connection this
        /// class opens.
        /// </summary>
        string mFileName;
        public MDBReader(string filename)
        {
            mFileName = filename;
        }
        /// <summary>
        /// 获取数据源表列表,如果返回:null表示数据源不支持列表
        /// </summary>
        /// <returns></returns>
        public override List<string> GetTableList()
        {
            return null;
        }

        /// <summary>
        /// 获取字段列名和查询用字段名
        /// </summary>
        /// <param name="tableIndex">表序号</param>
        /// <returns></returns>
        public override List<string> GetFieldList(int tableIndex)
        {
            // An empty list is returned when the file has no user table, and no schema query is
            // run.
            List<string> fieldname = new List<string>();
            string tablename = GetFirstTableName();
            if (string.IsNullOrEmpty(tablename))
            {
                return fieldname;
            }
            using (OleDbConnection oConn = new OleDbConnection(ConnectString(mFileName)))
            {
                oConn.Open();
                // The restriction array filters the column schema by table name only; the catalog,
                // schema and column positions are left open.
                DataTable oFieldNameList = oConn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tablename, null });
                // Schema rows are sorted by ORDINAL_POSITION, so the names come back in the
                // table's column order, the same order as the columns of Select *.
                DataRow[] drs = oFieldNameList.Select("1=1", "ORDINAL_POSITION ASC");

                foreach (DataRow dr in drs)
                {
                    string name = dr["COLUMN_NAME"].ToString();
                    fieldname.Add(name);
                }
                oConn.Close();
            }
            return fieldname;
        }
        /// <summary>
        /// 遍历所有数据
        /// </summary>       
        public override DataTable GetData(int tableIndex)
        {
            string tablename = GetFirstTableName();
            // The table name is wrapped in brackets so that names with spaces still form a valid
            // query.
            return GetData("Select * from [" + tablename + "]");
        }
        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            DataTable rst = new DataTable();
            string tablename = GetFirstTableName();
            // The "where 1=0" query returns no rows but yields an empty table with the source
            // columns and their types, which the loop below fills.
            rst = GetData("Select * from [" + tablename + "] where 1=0");
            int rowidx = 0;
            using (OleDbConnection conn = new OleDbConnection(ConnectString(mFileName)))
            {
                conn.Open();
                // A forward-only reader is used so that reading can stop once the range is passed,
                // without loading the rows after it.
                OleDbCommand cmd = new OleDbCommand("Select * from [" + tablename + "]", conn);
                OleDbDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {                    
                    // Both bounds are zero-based and inclusive: startRowIndex 10000 and
                    // endRowIndex 19999 copy the 10000 rows at positions 10000 to 19999.
                    if (rowidx >= startRowIndex && rowidx <= endRowIndex)
                    {
                        DataRow row = rst.NewRow();
                        foreach (DataColumn c in rst.Columns)
                        {
                            // Values are copied by column name, which works because the reader and
                            // the empty schema table both come from Select * on the same table.
                            row[c.ColumnName] = reader[c.ColumnName];
                        }
                        rst.Rows.Add(row);
                    }
                    rowidx++;
                    // Reading stops once endRowIndex has been copied; a range past the end of the
                    // table returns an empty table that still has its columns.
                    if (rowidx > endRowIndex)
                    {
                        break;
                    }
                }
                   
                conn.Close();
            }
            return rst;
        }

        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            // The argument 1 has no effect, since GetTableRowCount also reads the first table.
            int cnt = GetTableRowCount(1);
            // A table of up to 10000 rows is handed over in a single call marked as the last.
            if (cnt <= 10000)
            {
                callback(GetData(tableIndex), true);
            }
            else
            {
                int i = 0;
                // Full blocks are sent with false, then one more call with true covers the
                // remainder. For 25000 rows j is 2, so rows 0-9999 and 10000-19999 go out first
                // and the range 20000-29999 fetches the last 5000. For exactly 20000 rows the
                // final call gets an empty table.
                for (int j = cnt / 10000; i < j; i++)
                {
                    callback(GetData(0, i * 10000, i * 10000 + 9999), false);
                }
                callback(GetData(0, i * 10000, i * 10000 + 9999), true);
            }
        }

        private string ConnectString(string filename)
        {
            // The ACE 12.0 OleDb provider must be installed for these connections to open.
            return string.Format("provider=microsoft.ace.oledb.12.0;data source={0}", filename);
        }
        private DataTable GetData(string sql)
        {
            // Runs any query and returns its result set, opening and closing its own connection.
            DataTable rst = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(ConnectString(mFileName)))
            {
                conn.Open();
                OleDbDataAdapter oda = new OleDbDataAdapter(new OleDbCommand(sql, conn));
                oda.Fill(rst);
                conn.Close();
            }
            return rst;
        }
       
        public string GetFirstTableName()
        {
            string ret = "";
            using (OleDbConnection conn = new OleDbConnection(ConnectString(mFileName)))
            {
                conn.Open();
                var sheets = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });             
                // The first table in the schema rowset whose name starts with neither "~" nor
                // "MSys" is returned, or "" when there is none.
                foreach (DataRow r in sheets.Rows)
                {
                    ret = r["TABLE_NAME"].ToString();
                    if (ret.StartsWith("~") || ret.StartsWith("MSys"))
                    {
                        ret = "";
                        continue;
                    }
                    break;
                }
                conn.Close();
            }
            return ret;
        }

        public override int GetTableRowCount(int tableIndex)
        {
            string tablename = GetFirstTableName();
         
            DataTable oTable = GetData("Select count(*) as Cnt from [" + tablename + "]");
            if (oTable==null)
            {
                return 0;
            }
            // The first column of the single result row holds the count named Cnt.
            return Convert.ToInt32(oTable.Rows[0][0]);
        }
    }
}
