// Stand-in for System.Data.OleDb's data adapter and data reader (see OleDbConnection): they fill a
// DataTable from, or read rows of, the SQLite database behind the connection.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            using (SQLiteCommand cmd = SelectCommand.CreateSQLiteCommand())
            {
                return new SQLiteDataAdapter(cmd).Fill(dataTable);
            }
        }
    }

    public class OleDbDataReader
    {
        private SQLiteDataReader mReader;

        internal OleDbDataReader(SQLiteDataReader reader)
        {
            mReader = reader;
        }

        public object this[string name]
        {
            get { return mReader[name]; }
        }

        public bool Read()
        {
            return mReader.Read();
        }
    }
}
