// Stand-in for SQL Server and the Jet OLE DB provider (not part of the library): the connection,
// command and data adapter classes that SqlAPI and AccessOleDbAPI call, handing on to SQLite
// through Mono.Data.Sqlite. The catalog views that the given SQL reads (sys.*,
// INFORMATION_SCHEMA.COLUMNS, MSysObjects) are filled from the SQLite schema before a query reads
// them, the T-SQL forms the given SQL uses are rewritten to SQLite's, and the last-update times
// are those of the last write to a table through this stand-in.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace StandIn.Data
{
    public abstract class BridgeConnection : IDisposable
    {
        /// <summary>
        /// The time of the last write to each table, by database file and table name.
        /// </summary>
        static readonly Dictionary<string, DateTime> last_writes = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public string ConnectionString { get; set; }
        internal SqliteConnection Sqlite;
        string database_file;

        /// <summary>
        /// The SQLite file of the database, and the folder of the databases beside it when a
        /// server plays in one.
        /// </summary>
        protected abstract string Database_file(out string server_folder);
        string server_folder;

        protected string Connection_value(string key)
        {
            foreach (string part in ConnectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(equals + 1).Trim().Trim('\'');
            }
            return string.Empty;
        }

        public void Open()
        {
            database_file = Database_file(out server_folder);
            Sqlite = new SqliteConnection("Data Source=" + database_file);
            Sqlite.Open();
            // SQL Server's catalog views on a server's connection, Jet's MSysObjects on a file's.
            Execute(server_folder != null ? "ATTACH DATABASE ':memory:' AS sys; ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA;" +
                "CREATE TABLE sys.databases (name TEXT); CREATE TABLE sys.tables (name TEXT, object_id INTEGER);" +
                "CREATE TABLE sys.objects (name TEXT, object_id INTEGER, type TEXT, modify_date TEXT);" +
                "CREATE TABLE sys.columns (object_id INTEGER, name TEXT, column_id INTEGER);" +
                "CREATE TABLE sys.extended_properties (major_id INTEGER, minor_id INTEGER, name TEXT, value TEXT);" +
                "CREATE TABLE sys.dm_db_index_usage_stats (object_id INTEGER, last_user_update TEXT);" +
                "CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_NAME TEXT, COLUMN_NAME TEXT, DATA_TYPE TEXT);"
                : "CREATE TEMP TABLE MSysObjects (Name TEXT, DateUpdate TEXT);");
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Close();
        }

        public void Dispose()
        {
            Close();
        }

        void Execute(string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, Sqlite))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@v" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fills the catalog views from the database's own schema.
        /// </summary>
        internal void Refresh_catalog()
        {
            if (server_folder == null)
                Execute("DELETE FROM MSysObjects;");
            else
            {
                Execute("DELETE FROM sys.databases; DELETE FROM sys.tables; DELETE FROM sys.objects; DELETE FROM sys.columns;" +
                    "DELETE FROM sys.dm_db_index_usage_stats; DELETE FROM INFORMATION_SCHEMA.COLUMNS;");
                foreach (string file in Directory.GetFiles(server_folder, "*.db"))
                    Execute("INSERT INTO sys.databases VALUES (@v0)", Path.GetFileNameWithoutExtension(file));
            }
            foreach (KeyValuePair<long, string> table in Tables())
            {
                object write_time = Write_time(table.Value), data_write_time = Write_time(table.Value + "|data");
                if (server_folder == null)
                {
                    Execute("INSERT INTO MSysObjects VALUES (@v0, @v1);", table.Value, write_time);
                    continue;
                }
                Execute("INSERT INTO sys.tables VALUES (@v0, @v1); INSERT INTO sys.objects VALUES (@v0, @v1, 'U', @v2);", table.Value, table.Key, write_time);
                // A table counts as used once rows are written to it; until then it has no usage row.
                if (data_write_time != DBNull.Value)
                    Execute("INSERT INTO sys.dm_db_index_usage_stats VALUES (@v0, @v1);", table.Key, data_write_time);
                Execute("INSERT INTO sys.columns SELECT @v1, name, cid + 1 FROM pragma_table_info(@v0);" +
                    "INSERT INTO INFORMATION_SCHEMA.COLUMNS SELECT @v0, name, lower(type) FROM pragma_table_info(@v0);", table.Value, table.Key);
            }
        }

        /// <summary>
        /// The tables of the database, by rowid and name.
        /// </summary>
        internal List<KeyValuePair<long, string>> Tables()
        {
            List<KeyValuePair<long, string>> tables = new List<KeyValuePair<long, string>>();
            using (SqliteCommand command = new SqliteCommand("SELECT rowid, name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", Sqlite))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    tables.Add(new KeyValuePair<long, string>(reader.GetInt64(0), reader.GetString(1)));
            }
            return tables;
        }

        object Write_time(string table)
        {
            DateTime last_write;
            return last_writes.TryGetValue(database_file + "|" + table, out last_write) ? (object)last_write.ToString("yyyy-MM-dd HH:mm:ss.fff") : DBNull.Value;
        }

        internal void Record_write(string sql)
        {
            Match target = Regex.Match(sql, @"^\s*(INSERT\s+INTO|UPDATE|DELETE\s+FROM|ALTER\s+TABLE|CREATE\s+TABLE)\s+\[?([^\]\s(]+)", RegexOptions.IgnoreCase);
            if (!target.Success)
                return;
            last_writes[database_file + "|" + target.Groups[2].Value] = DateTime.Now;
            if (!Regex.IsMatch(target.Groups[1].Value, "^(ALTER|CREATE)", RegexOptions.IgnoreCase))
                last_writes[database_file + "|" + target.Groups[2].Value + "|data"] = DateTime.Now;
        }
    }

    public class BridgeParameters
    {
        internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

        public object AddWithValue(string parameter_name, object value)
        {
            Values.Add(new KeyValuePair<string, object>(parameter_name, value ?? DBNull.Value));
            return value;
        }
    }

    public class BridgeCommand<TConnection> : IDisposable where TConnection : BridgeConnection
    {
        public TConnection Connection { get; set; }
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public BridgeParameters Parameters { get; } = new BridgeParameters();

        /// <summary>
        /// The statement in SQLite's words, with its parameters bound.
        /// </summary>
        internal SqliteCommand To_sqlite(string sql)
        {
            // Positional '?' parameters (outside quotes) take the names of the values in order.
            int position = 0;
            bool quoted = false;
            sql = string.Concat(sql.Select(c => { if (c == '\'') quoted = !quoted; return c == '?' && !quoted ? "@p" + position++ : c.ToString(); }));
            sql = Regex.Replace(sql, @"\[[^\]]*\]\.\[dbo\]\.", "");
            sql = Regex.Replace(sql, @"\(max\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(@\w+)\s*\+\s*'", "$1 || '");
            sql = Regex.Replace(sql, @"OBJECT_NAME\((\w+)\)", "(SELECT name FROM sys.objects WHERE object_id = $1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (Regex.IsMatch(sql, @"sys\]?\.|information_schema|msysobjects", RegexOptions.IgnoreCase))
                Connection.Refresh_catalog();

            SqliteCommand command = new SqliteCommand(sql, Connection.Sqlite);
            for (int i = 0; i < Parameters.Values.Count; i++)
                command.Parameters.AddWithValue(position > 0 ? "@p" + i : Parameters.Values[i].Key, Parameters.Values[i].Value);
            return command;
        }

        public int ExecuteNonQuery()
        {
            string sql = CommandText;
            Match if_not_exists = Regex.Match(sql, @"^\s*IF\s+NOT\s+EXISTS\s*\((.*)\)\s*BEGIN\s+(.*?)\s*END\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (if_not_exists.Success)
            {
                using (SqliteCommand condition = To_sqlite(if_not_exists.Groups[1].Value))
                {
                    if (condition.ExecuteScalar() != null)
                        return 0;
                }
                sql = if_not_exists.Groups[2].Value;
            }
            using (SqliteCommand command = To_sqlite(sql))
            {
                int rows = command.ExecuteNonQuery();
                Connection.Record_write(sql);
                return rows;
            }
        }

        public void Dispose() { }
    }

    public class BridgeDataAdapter<TCommand, TConnection> : IDisposable where TCommand : BridgeCommand<TConnection> where TConnection : BridgeConnection
    {
        public TCommand SelectCommand { get; set; }
        public TCommand UpdateCommand { get; set; }

        public int Fill(DataSet data_set)
        {
            using (SqliteCommand command = SelectCommand.To_sqlite(SelectCommand.CommandText))
                return new SqliteDataAdapter(command).Fill(data_set);
        }

        public int Fill(DataTable data_table)
        {
            using (SqliteCommand command = SelectCommand.To_sqlite(SelectCommand.CommandText))
                return new SqliteDataAdapter(command).Fill(data_table);
        }

        public void Dispose() { }
    }
}
