// Stand-in for the Access engine's OLE DB data adapter (see OleDbConnection.cs).
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            return new SqliteDataAdapter(command.Command).Fill(dataSet);
        }
    }
}
