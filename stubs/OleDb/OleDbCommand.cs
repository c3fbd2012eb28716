// Stand-in for System.Data.OleDb's command (see OleDbConnection): runs the given SQL on the SQLite
// database behind the connection, with the '?' parameters bound by position.
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public class OleDbCommand : IDisposable
    {
        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbCommand(string cmdText, OleDbConnection connection) : this()
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        internal OleDbConnection Connection { get; set; }

        public OleDbTransaction Transaction { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand cmd = CreateSQLiteCommand())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(CreateSQLiteCommand().ExecuteReader());
        }

        /// <summary>
        /// Dispose is empty in this stub, while the real OleDbCommand releases its resources.
        /// </summary>
        public void Dispose()
        {
        }

        internal SQLiteCommand CreateSQLiteCommand()
        {
            SQLiteCommand cmd = new SQLiteCommand(CommandText, Connection.Connection);
            // Here a command with no Transaction still runs while its connection has a transaction
            // open, whereas the real OleDbCommand throws in that case.
            if (Transaction != null)
            {
                cmd.Transaction = Transaction.Transaction;
            }
            foreach (object value in Parameters.Values)
            {
                cmd.Parameters.Add(new SQLiteParameter { Value = value });
            }
            return cmd;
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values { get; } = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }

        public void Clear()
        {
            Values.Clear();
        }
    }

    public class OleDbTransaction
    {
        internal OleDbTransaction(SQLiteTransaction transaction)
        {
            Transaction = transaction;
        }

        internal SQLiteTransaction Transaction { get; private set; }

        public void Commit()
        {
            Transaction.Commit();
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }
}
