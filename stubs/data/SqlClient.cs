// Stand-in for SQL Server's client classes (not part of the library); see SqliteBridge.cs. The
// Data Source folder plays the server: each database is the SQLite file <Initial Catalog>.db in
// it, and a connection with no catalog reaches the server alone, to list its databases.
using System;
using System.IO;
using StandIn.Data;

namespace System.Data.SqlClient
{
    public class SqlConnection : BridgeConnection
    {
        protected override string Database_file(out string server_folder)
        {
            server_folder = Connection_value("Data Source");
            if (!Directory.Exists(server_folder))
                throw new InvalidOperationException("A network-related error occurred: the server '" + server_folder + "' was not found.");
            string catalog = Connection_value("Initial Catalog");
            return catalog == string.Empty ? ":memory:" : Path.Combine(server_folder, catalog + ".db");
        }
    }

    public class SqlCommand : BridgeCommand<SqlConnection> { }

    public class SqlDataAdapter : BridgeDataAdapter<SqlCommand, SqlConnection> { }

    public class SqlDataReader { }
}
