// Stand-in for the Access engine's schema names (see OleDbConnection.cs): only Tables is asked for.
namespace System.Data.OleDb
{
    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }
}
