// Stand-in for the Access engine's OLE DB command (see OleDbConnection.cs): runs the SQL as the
// code writes it on SQLite, which takes [name] and binds "?" parameters by position.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbCommand
    {
        public OleDbCommand(SqliteCommand command)
        {
            Command = command;
        }

        internal SqliteCommand Command { get; }

        public string CommandText
        {
            get { return Command.CommandText; }
            set { Command.CommandText = value; }
        }

        public SqliteParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }
    }
}
