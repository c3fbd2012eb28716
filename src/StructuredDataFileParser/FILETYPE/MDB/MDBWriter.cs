/*
 * Writes a DataTable into an Access .mdb file. It creates the file with ADOX when the file does
 * not exist and creates the target table when needed. It then inserts every row with positional
 * OleDb parameters, inside transactions of 5000 rows. Extra fields set through SetPlusField become
 * columns after the table's own and get the same value in every row, so SetPlusField must be
 * called before WriteFile for them to appear. Writing goes through the Jet 4.0 provider, while
 * CreateTable looks for the table through MDBReader, which opens the file with the ACE 12.0
 * provider.
 */
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices; 

namespace LorneMex.StructuredDataFileParser.FILETYPE.MDB
{
    public class MDBWriter:IFileWriter
    {
        /// <summary>
        /// 附加字段信息
        /// </summary>       
        Dictionary<string, string> mPlusFieldInfo;
        /// <summary>
        /// Optional progress callback; it receives the processed count, the total and a label.
        /// </summary>
        public ShowProgressHandler ShowProgressHandler { get; set; }
        public string WriteFile(string tablename,string fileName,DataTable table,string dir)
        {
            // The file goes into dir, with .mdb added to fileName; an existing file of that name
            // is opened and written into, not replaced.
            string filename = Path.Combine(dir, fileName + ".mdb");
            // An empty string is returned when the file or the table cannot be created, so callers
            // can tell a failure from a returned name.
            if (!CreateAccessDb(filename))
            {
                return "";
            }
            if (!CreateTable(filename, tablename, table))
            {
                return "";
            }
            // The column list is built once, from the DataTable's columns followed by the extra
            // field names; the values part is rebuilt for each row.
            string sql = "Insert Into [" + tablename + "](";
            foreach (DataColumn c in table.Columns)
            {
                sql += "[" + c.ColumnName + "],";
            }
            if (mPlusFieldInfo != null)
            {
                // Keys here and Values below enumerate the dictionary in the same order, which
                // keeps each extra value under its own column.
                foreach (string key in mPlusFieldInfo.Keys)
                {
                    sql += "[" + key + "],";                    
                }
            }
            sql = sql.TrimEnd(',') + ") Values(";
            //生成sql语句
            #region "插入数据"
            using System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(ConnectString(filename));
            conn.Open();
            // Rows are inserted inside a transaction that is committed and reopened every 5000
            // rows.
            OleDbTransaction tra = conn.BeginTransaction();
            using OleDbCommand cmd = conn.CreateCommand();
            StringBuilder sqlInsert = new StringBuilder("");
            int processed = 0;
            int total = table.Rows.Count;
            foreach (DataRow r in table.Rows)
            {
                sqlInsert.Clear();
                sqlInsert.Append(sql);
                // OleDb binds "?" placeholders by position, not by name, so parameters must be
                // added in the same order as the column list.
                cmd.Parameters.Clear();
                foreach (DataColumn c in table.Columns)
                {
                    object pv;
                    // Number columns are passed as typed values, and a null number is sent as
                    // DBNull.
                    if (c.DataType == typeof(Int16) || c.DataType == typeof(Int32) || c.DataType == typeof(Int64) || c.DataType == typeof(decimal) || c.DataType == typeof(double) || c.DataType == typeof(float))
                    {
                        if (r[c] == DBNull.Value)
                        {
                            pv = DBNull.Value;
                        }
                        else if (c.DataType == typeof(Int64))
                        {
                            // Int64 values are sent as decimal; CreateTable maps Int64 to an INT
                            // column.
                            pv = Convert.ToDecimal(r[c]);
                        }
                        else
                        {
                            pv = r[c];
                        }
                    }
                    else
                    {
                        // Every other type is sent as text: null becomes an empty string, and
                        // other values are trimmed and stripped of NUL characters.
                        pv = r[c] == DBNull.Value ? "" : r[c].ToString().Trim().Replace("\0", "");
                    }
                    sqlInsert.Append("?,");
                    cmd.Parameters.AddWithValue("?", pv);
                }
                if (mPlusFieldInfo != null)
                {
                    foreach (string value in mPlusFieldInfo.Values)
                    {
                        sqlInsert.Append("?");
                        sqlInsert.Append(",");
                        // A null extra value is written as an empty string.
                        cmd.Parameters.AddWithValue("?", value ?? "");
                    }
                }
                cmd.CommandText = sqlInsert.ToString().TrimEnd(',') + ")";
                cmd.Transaction = tra;
                cmd.ExecuteNonQuery();
                processed++;
                // With 12000 rows, commits happen after rows 5000, 10000 and 12000. A new
                // transaction opens after the first two only, since nothing is left after the
                // last.
                if (processed % 5000 == 0 || processed == total)
                {
                    tra.Commit();
                    if (processed < total)
                    {
                        tra = conn.BeginTransaction();
                    }
                    if (ShowProgressHandler != null)
                    {
                        // Progress is reported at commit points only, not for each row.
                        ShowProgressHandler(processed, total, "记录数");
                    }
                }
            }
            // This call repeats the final count when the last commit already reported it; with an
            // empty table it is the only report and shows 0 of 0.
            if (ShowProgressHandler != null)
            {
                ShowProgressHandler(processed, total, "记录数");
            }
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
            GC.Collect();
            #endregion
            // Only the file name with its extension is returned, not the full path inside dir.
            return fileName + ".mdb";
        }
        /// <summary>
        /// 设置附加字段数据
        /// </summary>
        /// <param name="fieldName">附加字段名称</param>
        /// <param name="fieldValue">附加字段的值</param>
        public void SetPlusField(string fieldName,string fieldValue)
        {
            // The dictionary is created on first use, so until this is called it stays null and no
            // extra columns are written.
            if (mPlusFieldInfo == null)
            {
                mPlusFieldInfo = new Dictionary<string, string>();
            }
            // A name already present keeps its first value, and a later call with the same name is
            // ignored.
            if(mPlusFieldInfo.ContainsKey(fieldName)==false)
            { mPlusFieldInfo.Add(fieldName, fieldValue); }
        }

        private string ConnectString(string filename)
        {
            // Jet 4.0 is the provider used both to create the file through ADOX and to insert rows
            // into it.
            return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", filename);
        }
        /// <summary>
        /// 创建MDB文件
        /// </summary>
        /// <param name="filePath"></param>
        private bool CreateAccessDb(string filePath)
        {
            // The ADOX Catalog COM class is created from its class id, so it must be registered on
            // the machine.
            Type objClassType = Marshal.GetTypeFromCLSID(new Guid("00000602-0000-0010-8000-00AA006D2EA4"));
            ADOX.Catalog objADOXCat = (ADOX.Catalog)Activator.CreateInstance(objClassType);//创建或链接ADOX.Catalog实例
            // An existing file is left as it is and counts as success; only an error during
            // creation gives false.
            if (File.Exists(filePath) == false)
            {
                try
                {
                    objADOXCat.Create(ConnectString(filePath));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        private bool CreateTable(string mdbFile,string tableName, DataTable table)
        {
            // The reader is used only to look up the first table name.
            MDBReader reader = new MDBReader(mdbFile);
            // If a table of this name exists, it is reused without checking its columns. Otherwise
            // a new table is created next to any others.
            if (reader.GetFirstTableName() == tableName)
            { return true; }
            #region "创建表，表名字 ｜ 字段1 类型 | 字段2 类型 ....... "
            string sqlCreateTable = "create table [" + tableName + "](";
            foreach (DataColumn c in table.Columns)
            {
                // Every integer width becomes INT, and decimal, double and float become FLOAT.
                // Every other type, dates included, becomes TEXT, which matches how WriteFile
                // sends those values as strings.
                if (c.DataType == typeof(Int16) || c.DataType == typeof(Int32) || c.DataType == typeof(Int64))
                {
                    sqlCreateTable += "[" + c.ColumnName + "] INT,";
                }
                else if (c.DataType == typeof(decimal) || c.DataType == typeof(double) || c.DataType == typeof(float))
                {
                    sqlCreateTable += "[" + c.ColumnName + "] FLOAT,";
                }
                else
                {
                    sqlCreateTable += "[" + c.ColumnName + "] TEXT,";
                }
            }
            if (mPlusFieldInfo != null)
            {
                foreach (string c in mPlusFieldInfo.Keys)
                {                   
                    // Extra fields are always created as VARCHAR(255), since their values are
                    // strings.
                    sqlCreateTable += "[" + c + "] VARCHAR(255),";
                    
                }
            }
            sqlCreateTable = sqlCreateTable.TrimEnd(',') + ")";
            //需要用到Microsoft.Jet.OLEDB.4.0数据库访问类System.Data.OleDb.OleDbConnection
            try
            {
                using System.Data.OleDb.OleDbConnection cn = new System.Data.OleDb.OleDbConnection(ConnectString(mdbFile));
                cn.Open();
                using System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sqlCreateTable, cn);
                // The create statement runs only when no table of that name is listed in the
                // schema, so an existing table that is not the first one is also kept as it is.
                if (!cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows.Cast<DataRow>().Any(r => r["TABLE_NAME"].ToString() == tableName))
                    cmd.ExecuteNonQuery();
                cmd.Dispose();
                cn.Close();
                cn.Dispose();
                return true;
            }
            catch
            {
                // Any failure to open the file or to run the create statement gives false, and
                // WriteFile then returns an empty string.
                return false;
            }
            #endregion
        }
    }
}
