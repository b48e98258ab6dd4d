// Stand-in for System.Data.OleDb off Windows, where Jet's OLE DB provider does not exist.
// It holds only the members that src/Card.cs calls and hands the SQL to SQLite through
// Microsoft.Data.Sqlite, on the existing file that the connection string's Data Source names;
// the provider and the password are ignored.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Connection { get; private set; }

        public OleDbConnection(string ConnectionString)
        {
            var Settings = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            // ReadWrite without Create: a missing file fails to open, as it does with Jet.
            this.Connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = (string)Settings["Data Source"],
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
        }

        public ConnectionState State
        {
            get { return this.Connection.State; }
        }

        public void Open() => this.Connection.Open();

        public void Close() => this.Connection.Close();

        public void Dispose() => this.Connection.Dispose();
    }

    public class OleDbCommand : IDisposable
    {
        internal SqliteCommand Command { get; private set; }

        public OleDbCommand(string CommandText, OleDbConnection Connection)
        {
            this.Command = new SqliteCommand(CommandText, Connection.Connection);
        }

        public CommandType CommandType { get; set; }

        public string CommandText
        {
            get { return this.Command.CommandText; }
            set { this.Command.CommandText = value; }
        }

        public int ExecuteNonQuery() => this.Command.ExecuteNonQuery();

        public void Dispose() => this.Command.Dispose();
    }

    public class OleDbDataAdapter
    {
        private OleDbCommand SelectCommand;

        public OleDbDataAdapter(OleDbCommand SelectCommand)
        {
            this.SelectCommand = SelectCommand;
        }

        public int Fill(DataTable Table)
        {
            using (var Reader = this.SelectCommand.Command.ExecuteReader())
            {
                Table.Load(Reader);
            }

            return Table.Rows.Count;
        }
    }
}
