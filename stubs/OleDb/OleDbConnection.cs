// Stand-in for the Access engine (ACE OLE DB provider), not System.Data.OleDb: compiled into
// GalsaVan where the provider can't be had (not Windows). It hands the work to Mono.Data.Sqlite,
// so the file that "Data Source" names is an SQLite file standing in for the Access file.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        private SqliteConnection connection;

        public string ConnectionString { get; set; }

        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(connection.CreateCommand());
        }

        /// <summary>
        /// Lists the user tables in a TABLE_NAME column, sorted by name as the Access engine does.
        /// Only <see cref="OleDbSchemaGuid.Tables"/> is asked for; the restrictions are not used.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var command = CreateCommand();
            command.CommandText = "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' ORDER BY name";
            var table = new DataTable();
            new SqliteDataAdapter(command.Command).Fill(table);
            return table;
        }
    }
}
