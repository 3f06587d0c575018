// Stand-in for the OLE DB classes with the Jet provider (not part of the library); see
// SqliteBridge.cs. The .mdb file of the Data Source (backslashes as the code writes them) is the
// SQLite file. Jet's catalog is MSysObjects and the provider's schema rowsets (tables, columns).
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using StandIn.Data;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid(), Columns = Guid.NewGuid();
    }

    public class OleDbConnection : BridgeConnection
    {
        protected override string Database_file(out string server_folder)
        {
            server_folder = null;
            return Connection_value("Data Source").Replace('\\', '/');
        }

        /// <summary>
        /// The tables rowset or the columns rowset; each restriction that is not null (catalog,
        /// schema, table name, then table type or column name) keeps the rows that match it.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            bool tables = schema == OleDbSchemaGuid.Tables;
            DataTable rowset = new DataTable();
            foreach (string column in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", tables ? "TABLE_TYPE" : "COLUMN_NAME" })
                rowset.Columns.Add(column);
            if (!tables)
            {
                rowset.Columns.Add("ORDINAL_POSITION", typeof(long));
                rowset.Columns.Add("DATA_TYPE", typeof(int));
                rowset.Columns.Add("DESCRIPTION");
            }
            foreach (KeyValuePair<long, string> table in Tables())
            {
                if (tables)
                {
                    rowset.Rows.Add(null, null, table.Value, "TABLE");
                    continue;
                }
                using (SqliteCommand command = new SqliteCommand("SELECT name, cid + 1, upper(type) FROM pragma_table_info(@table)", Sqlite))
                {
                    command.Parameters.AddWithValue("@table", table.Value);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            rowset.Rows.Add(null, null, table.Value, reader.GetString(0), reader.GetInt64(1), Data_type(reader.GetString(2)), null);
                    }
                }
            }
            for (int i = 0; i < restrictions.Length; i++)
            {
                foreach (DataRow row in rowset.Rows.Cast<DataRow>().Where(row => restrictions[i] != null && !string.Equals(restrictions[i] as string, row[i] as string, StringComparison.OrdinalIgnoreCase)).ToList())
                    rowset.Rows.Remove(row);
            }
            return rowset;
        }

        /// <summary>
        /// The OLE DB type of a declared column type: whole numbers, dates, else text.
        /// </summary>
        static int Data_type(string declared)
        {
            if (declared.StartsWith("INT") || declared == "LONG" || declared == "COUNTER")
                return (int)OleDbType.Integer;
            return (int)(declared.StartsWith("DATE") ? OleDbType.Date : OleDbType.WChar);
        }
    }

    public class OleDbCommand : BridgeCommand<OleDbConnection>
    {
        public OleDbCommand() { }

        public OleDbCommand(string command_text, OleDbConnection connection)
        {
            CommandText = command_text;
            Connection = connection;
        }
    }

    public class OleDbDataAdapter : BridgeDataAdapter<OleDbCommand, OleDbConnection>
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(OleDbCommand select_command)
        {
            SelectCommand = select_command;
        }
    }
}
