// Stand-in for the Microsoft Access Database Engine (the ACE and Jet OLE DB providers) behind
// System.Data.OleDb, which throws off Windows. A database source is kept as a SQLite database in its
// file; an Excel source is read with ExcelDataReader into an in-memory SQLite database, one table
// "<sheet>$" per sheet with text columns F1, F2, ... (HDR=NO, IMEX=1).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private string mConnectionString;

        public OleDbConnection(string connectionString)
        {
            mConnectionString = connectionString;
        }

        internal SQLiteConnection Connection { get; private set; }

        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = mConnectionString;
            string file = builder["Data Source"].ToString();
            object properties;
            // Only Data Source and Extended Properties are read, so the Provider keyword has no
            // effect here, unlike the real OleDbConnection, which loads the named provider.
            if (builder.TryGetValue("Extended Properties", out properties) && properties.ToString().IndexOf("Excel", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Connection = new SQLiteConnection("Data Source=:memory:");
                Connection.Open();
                CopySheets(file);
            }
            else
            {
                SQLiteConnectionStringBuilder sqlite = new SQLiteConnectionStringBuilder();
                sqlite.DataSource = file;
                Connection = new SQLiteConnection(sqlite.ConnectionString);
                Connection.Open();
            }
        }

        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }

        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Connection.BeginTransaction());
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable result = new DataTable();
            SQLiteCommand cmd = new SQLiteCommand(Connection);
            if (schema == OleDbSchemaGuid.Tables)
            {
                // Every table gets TABLE_TYPE 'TABLE' and the result has only these two columns.
                // The real provider returns more columns and gives system tables a type of their
                // own.
                cmd.CommandText = "select name as TABLE_NAME, 'TABLE' as TABLE_TYPE from sqlite_master where type = 'table' and name not like 'sqlite\\_%' escape '\\' order by name";
            }
            else
            {
                // Any schema other than Tables is answered as Columns, and only the table name in
                // restrictions[2] is used, unlike the real provider.
                result.Columns.Add("COLUMN_NAME", typeof(string));
                result.Columns.Add("ORDINAL_POSITION", typeof(int));
                cmd.CommandText = "select name as COLUMN_NAME, cid + 1 as ORDINAL_POSITION from pragma_table_info(?)";
                cmd.Parameters.Add(new SQLiteParameter { Value = restrictions[2] });
            }
            using (cmd)
            {
                new SQLiteDataAdapter(cmd).Fill(result);
            }
            return result;
        }

        private void CopySheets(string file)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using (FileStream stream = File.OpenRead(file))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    int count = Math.Max(1, reader.FieldCount);
                    List<string> columns = new List<string>();
                    List<string> marks = new List<string>();
                    for (int i = 1; i <= count; i++)
                    {
                        columns.Add("[F" + i + "] TEXT");
                        marks.Add("?");
                    }
                    string table = "[" + reader.Name.Replace("]", "]]") + "$]";
                    using (SQLiteCommand create = new SQLiteCommand("create table " + table + "(" + string.Join(",", columns) + ")", Connection))
                    {
                        create.ExecuteNonQuery();
                    }
                    using (SQLiteCommand insert = new SQLiteCommand("insert into " + table + " values(" + string.Join(",", marks) + ")", Connection))
                    {
                        for (int i = 0; i < count; i++)
                        {
                            insert.Parameters.Add(new SQLiteParameter());
                        }
                        while (reader.Read())
                        {
                            for (int i = 0; i < count; i++)
                            {
                                object value = i < reader.FieldCount ? reader.GetValue(i) : null;
                                insert.Parameters[i].Value = value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
                            }
                            insert.ExecuteNonQuery();
                        }
                    }
                }
                while (reader.NextResult());
            }
        }
    }
}
