/*
 * Gives a database API backed by a Jet .mdb file through OLE DB, for reading and writing tables,
 * rows, cells and schema. Every public method opens its own connection with Connect, builds one
 * SQL text or schema query, runs it through the command and adapter objects held in a shared
 * OleDbParams, disposes them, and closes with Disconnect. Connect must run first in every method,
 * because it re-creates the command, adapter and connection objects that the previous call
 * disposed. Backup_sql_table_to_mdb_files chains Delete_all_records and Add_row, so one backup
 * opens and closes a connection once for each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Server.API
{
    /// <summary>
    /// Jet implementation of DatabaseAPI. Table, column, id and value arguments are joined into the
    /// SQL text as given, so callers supply any brackets or quotes the SQL needs, except where a
    /// method adds them itself.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        #region Members

        /// <summary>
        /// Holds the live connection, commands and adapter. All methods share it, and each Connect
        /// replaces its contents.
        /// </summary>
        private OleDbParams ole_db_params;

        #endregion Members

        #region Constructor

        /// <summary>
        /// The OleDbParams starts with every field null, so the first Connect finds no connection
        /// to dispose.
        /// </summary>
        public AccessOleDbAPI()
        {
            ole_db_params = new OleDbParams();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Returns true only when the connection opened. On failure the exception goes to
        /// Manager.Catch_exception and the fresh, unopened objects stay in ole_db_params.
        /// </summary>
        public override bool Connect()
        {
            String roaming = Environment.GetEnvironmentVariable("APPDATA");

            // A connection still open from an outer call, as in Backup_sql_table_to_mdb_files, is
            // closed before it is replaced.
            ole_db_params.Connection?.Dispose();
            // New objects are needed on every call, because each public method disposes the
            // command and adapter it used before it returns.
            ole_db_params.Update_command = new OleDbCommand();
            ole_db_params.Data_adapter = new OleDbDataAdapter();
            ole_db_params.Select_command = new OleDbCommand();
            ole_db_params.Connection = new OleDbConnection();

            // The file is database_path, then a backslash, then database_initial with ".mdb"
            // added. The Jet workgroup file is read from Microsoft\Access\system.mdw under the
            // user's APPDATA folder.
            ole_db_params.Connection.ConnectionString =
                    "Provider=Microsoft.Jet.OLEDB.4.0;" +
                    "Data Source='" + database_path + @"\" + database_initial + ".mdb';" +
                    "Jet OLEDB:System database=" + roaming + @"\Microsoft\Access\system.mdw;";

            try
            {
                ole_db_params.Connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Connect");
                return false;
            }
        }

        /// <summary>
        /// Errors while closing are reported through Manager.Catch_exception and are not rethrown,
        /// so callers continue after a failed close.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                ole_db_params.Connection.Close();
                ole_db_params.Connection.Dispose();
            }
            catch (Exception ex) { Manager.Catch_exception(ex, "Disconnect"); }
        }

        /// <summary>
        /// cell_value and row_id go into the SQL unquoted. A text value must arrive already
        /// wrapped, as "'abc'", while a number can be passed as "5".
        /// </summary>
        public override void Update_cell_value(string table_name, string column_name, string cell_value, string column_id_name, string row_id)
        {
            Connect();

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + column_name + "=" + cell_value + 
                " WHERE " + column_id_name + "=" + row_id + " ;  ";

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();
            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Builds one UPDATE setting every listed column. cells_values must have at least as many
        /// entries as columns_names, and each value goes in raw, as in Update_cell_value.
        /// </summary>
        public override void Update_row(string table_name, string[] columns_names, string[] cells_values, string column_id_name, string row_id)
        {
            var set_string = string.Empty;
            uint i = 0;

            // For columns {"a","b"} and values {"1","'x'"} the loop builds "a = 1,b = 'x'," before
            // the trailing comma is cut. An empty column list leaves an empty string, and
            // Remove(-1) then throws ArgumentOutOfRangeException.
            foreach (string column in columns_names)
            {
                set_string += (column + " = " + cells_values[i] + ",");
                i += 1;
            }
            set_string = set_string.Remove(set_string.Length - 1); // remove last comma

            Connect();

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + set_string + " WHERE " + column_id_name + "=" + row_id + " ;  ";

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();
            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Deletes every row whose id column equals row_id. The DELETE text goes through the
        /// adapter's UpdateCommand, like the other write methods.
        /// </summary>
        public override void Remove(string table_name, string column_id_name, string row_id)
        {
            Connect();

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandText = "DELETE FROM " + table_name + "  WHERE " + column_id_name + " = " + row_id;

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Expects a name without brackets, because it adds them itself.
        /// Backup_sql_table_to_mdb_files strips brackets before calling it for this reason.
        /// </summary>
        public override void Delete_all_records(string table_name)
        {
            Connect();

            // when there is a space in the name of the table (table name is invalid), 
            // query in DataBase will not contain "[]"
            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            table_name = "[" + table_name + "]";
            ole_db_params.Update_command.CommandText = "DELETE FROM " + table_name;

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Runs "CREATE TABLE" with the name alone and no column list. Columns are added later
        /// through SQL_Server_create_column.
        /// </summary>
        public override void Add_table(string table_name)
        {
            Connect();

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandText = "CREATE TABLE " + table_name;

            ole_db_params.Update_command.ExecuteNonQuery();

            Disconnect();
        }

        /// <summary>
        /// Inserts one row using only the columns whose value is not empty, so the database gives
        /// skipped columns their defaults. columns and values are matched by index.
        /// </summary>
        public override void Add_row(string table_name, string[] columns, string[] values)
        {
            String columns_string = string.Empty;
            String values_string = string.Empty;

            Connect();

            for (int i = 0; i < columns.Count(); i++)
            {
                // Empty strings are skipped. A DBNull cell turned into text by the backup is also
                // empty, so null cells are never written.
                if (values[i] != string.Empty)
                {
                    // Boolean text becomes 1 or 0. The change is written back into the caller's
                    // values array.
                    if (values[i] == "True") values[i] = "1";
                    if (values[i] == "False") values[i] = "0";

                    columns_string += "[" + columns[i] + "],";
                    // Every value is sent as a quoted literal, with single quotes doubled. Columns
                    // {"Name","On","Note"} with values {"O'Neil","True",""} give "[Name],[On]" and
                    // "'O''Neil','1'".
                    values_string += "'" + values[i].Replace("'", "''") + "',";
                }
            }
            // If every value is empty, both strings stay empty and Remove(-1) throws before any
            // SQL runs.
            columns_string = columns_string.Remove(columns_string.Length - 1); // remove last comma
            values_string = values_string.Remove(values_string.Length - 1); // remove last comma

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandText = "INSERT INTO [" + table_name + "] ("+ columns_string + ") VALUES("+ values_string + ")";

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Returns the requested column from the first matching row as text. It returns "" when no
        /// row matches or the cell is DBNull.
        /// </summary>
        public override string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            Connect();

            DataSet data_set;
            DataTable data_table = new DataTable();

            ole_db_params.Select_command.Connection = ole_db_params.Connection;
            ole_db_params.Select_command.CommandText = "SELECT " + column_requested + " FROM " + 
                                                                    table_name + " WHERE " + column_id_name + " = " + row_id;
            ole_db_params.Data_adapter.SelectCommand = ole_db_params.Select_command;

            data_set = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            ole_db_params.Data_adapter.Fill(data_set);
            data_table = data_set.Tables[0];

            // The DataTable names the result column without brackets, so "[last update date]" is
            // cut to "last update date" before it is used to index the row.
            if (column_requested != string.Empty && column_requested.ToCharArray()[0] == '[')
            {
                column_requested = column_requested.Remove(0,1);
                column_requested = column_requested.Remove(column_requested.IndexOf("]"));
            }

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();

            if (data_table.Rows.Count == 0 || data_table.Rows[0][column_requested] == System.DBNull.Value)
                return "";
            else
                return data_table.Rows[0][column_requested].ToString();
        }

        /// <summary>
        /// Returns the largest value of the id column, found by sorting descending and taking the
        /// first row. On an empty table Rows[0] throws.
        /// </summary>
        public override string Get_identity(string table_name, string column_id_name)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            ole_db_params.Select_command.Connection = ole_db_params.Connection;
            ole_db_params.Select_command.CommandText = "SELECT TOP 1 " + column_id_name + " FROM " + table_name + " ORDER BY " + column_id_name + " DESC";
            ole_db_params.Data_adapter.SelectCommand = ole_db_params.Select_command;

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            ole_db_params.Data_adapter.Fill(data_set);
            data_table = data_set.Tables[0];

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            return data_table.Rows[0].ItemArray[0].ToString();
        }

        /// <summary>
        /// Reads the whole table. If Connect fails it returns an empty DataTable instead of
        /// throwing.
        /// </summary>
        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            if (Connect())
            {
                DataSet data_set = new DataSet();
                DataTable data_table = new DataTable();

                // Here the command and adapter are built directly on the open connection, which
                // replaces the ones Connect created.
                ole_db_params.Select_command = new OleDbCommand("SELECT * FROM " + table_name, ole_db_params.Connection);
                ole_db_params.Select_command.CommandType = CommandType.Text;

                ole_db_params.Data_adapter = new OleDbDataAdapter(ole_db_params.Select_command);
                ole_db_params.Data_adapter.Fill(data_set);
                data_table = data_set.Tables[0];

                ole_db_params.Select_command.Dispose();
                ole_db_params.Data_adapter.Dispose();
                data_set.Dispose();

                Disconnect();

                return data_table;
            }
            else
                return new DataTable();
        }

        /// <summary>
        /// Lists user table names from the OLE DB schema rowset. The restriction array fills only
        /// the table-type slot with "TABLE".
        /// </summary>
        public override string[] Get_all_tables_names()
        {
            Connect();

            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable();

            List<object> all_tables_names_list = new List<object>();

            // Jet has no sys.Tables: the provider's tables rowset lists the user tables.
            DataView tables = ole_db_params.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).DefaultView;
            // Drops sysdiagrams, any name starting with "Temp" and any name containing
            // "ReturnGrid" from the list.
            tables.RowFilter = "TABLE_NAME NOT IN ('sysdiagrams') AND TABLE_NAME NOT LIKE 'Temp%' AND TABLE_NAME NOT LIKE '%ReturnGrid%'";

            ((System.ComponentModel.ISupportInitialize)(dataSet)).BeginInit();
            dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            // Only the TABLE_NAME column of the filtered view is copied, so column 0 of each row
            // is the name read in the loop below.
            dataTable.Merge(tables.ToTable(false, "TABLE_NAME"));

            DataRowCollection rows = dataTable.Rows;

            int i = 0;
            foreach (DataRow dr in rows)
            {
                all_tables_names_list.Add(rows[i][0]);
                i++;
            }

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();

            // Each name is converted to a string. A result with no tables gives an empty array.
            return all_tables_names_list.Select(x => Convert.ToString(x)).ToArray();
        }

        /// <summary>
        /// Returns a one-column table of column names for table_name. A null name is sent to the
        /// provider as an empty restriction string.
        /// </summary>
        public override DataTable Get_all_column_names(string table_name)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            // Jet has no Information_schema: the provider's columns rowset, in column order.
            DataView columns = ole_db_params.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, table_name ?? string.Empty }).DefaultView;
            // Sorting by ORDINAL_POSITION returns the columns in table-definition order, not in
            // the provider's rowset order.
            columns.Sort = "ORDINAL_POSITION";

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            data_table = columns.ToTable(false, "COLUMN_NAME");
            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            return data_table;
        }

        /// <summary>
        /// Runs any SELECT text and returns the first result set that Fill produced.
        /// </summary>
        public override DataTable Send_query(string query_string)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            ole_db_params.Select_command.Connection = ole_db_params.Connection;
            // Allows the query up to 240 seconds before the provider times out.
            ole_db_params.Select_command.CommandTimeout = 240;
            ole_db_params.Select_command.CommandText = query_string;
            ole_db_params.Data_adapter.SelectCommand = ole_db_params.Select_command;

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            ole_db_params.Data_adapter.Fill(data_set);
            data_table = data_set.Tables[0];

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            return data_table;
        }

        /// <summary>
        /// Returns the DATA_TYPE code of one column as text, restricted by both table and column
        /// name. If no column matches, Rows[0] throws.
        /// </summary>
        public override string Get_column_type(string table_name, string column_id_name)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            // The OLE DB type code of the column, from the provider's columns rowset.
            DataView columns = ole_db_params.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, table_name ?? string.Empty, column_id_name ?? string.Empty }).DefaultView;

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            data_table = columns.ToTable(false, "DATA_TYPE");

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            if (data_table.Rows[0][0] == System.DBNull.Value)
                return "";
            else
                return data_table.Rows[0][0].ToString();
        }

        /// <summary>
        /// Returns one description string per column in ordinal order. A column with no description
        /// gives "", because DBNull converts to an empty string.
        /// </summary>
        public override string[] Get_columns_description(string table_name)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            // Jet has no sys views: the provider's columns rowset holds each column's description.
            DataView columns = ole_db_params.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, table_name ?? string.Empty }).DefaultView;
            columns.Sort = "ORDINAL_POSITION";

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            data_table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            data_table.Merge(columns.ToTable(false, "TABLE_NAME", "COLUMN_NAME", "DESCRIPTION"));

            DataRowCollection rows = data_table.Rows;
            string[] descriptions = new string[rows.Count];

            int i = 0;
            foreach (DataRow dr in rows)
            {
                // Index 2 is DESCRIPTION, the third column projected into data_table just above.
                var Description = rows[i][2];
                descriptions[i] = Description.ToString();
                i++;
            }

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            return descriptions;
        }

        /// <summary>
        /// Brackets are stripped and then added back, so "[Col]" and "Col" produce the same ALTER
        /// TABLE. The type defaults to Long Text.
        /// </summary>
        public override void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            column = column.Replace("[", "");
            column = column.Replace("]", "");
            table_name = table_name.Replace("[", "");
            table_name = table_name.Replace("]", "");
            // A name that is empty after stripping, such as "[]", adds nothing and never opens a
            // connection.
            if (column != string.Empty)
            {
                Connect();

                ole_db_params.Update_command.Connection = ole_db_params.Connection;
                ole_db_params.Update_command.CommandText = "ALTER TABLE [" + table_name + "] ADD [" + column + "] " + column_type;

                ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
                ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

                ole_db_params.Update_command.Dispose();
                ole_db_params.Data_adapter.Dispose();

                Disconnect();
            }
        }

        /// <summary>
        /// Runs any non-query SQL, such as an INSERT or ALTER, with the same 240-second timeout as
        /// Send_query.
        /// </summary>
        public override void Run_query(string query_string)
        {
            Connect();

            ole_db_params.Update_command.Connection = ole_db_params.Connection;
            ole_db_params.Update_command.CommandTimeout = 240;
            ole_db_params.Update_command.CommandText = query_string;

            ole_db_params.Data_adapter.UpdateCommand = ole_db_params.Update_command;
            ole_db_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            ole_db_params.Update_command.Dispose();
            ole_db_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// values_to_show is the number placed after TOP, passed as text, such as "50". Rows come
        /// back newest or highest first by column_to_order_by.
        /// </summary>
        public override DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            Connect();

            DataSet data_set = new DataSet();
            DataTable data_table = new DataTable();

            ole_db_params.Select_command.Connection = ole_db_params.Connection;
            ole_db_params.Select_command.CommandTimeout = 240;
            ole_db_params.Select_command.CommandText = "SELECT TOP " + values_to_show + " * FROM " + table_name + " ORDER BY " + column_to_order_by + " DESC";
            ole_db_params.Data_adapter.SelectCommand = ole_db_params.Select_command;

            ((System.ComponentModel.ISupportInitialize)(data_set)).BeginInit();
            ole_db_params.Data_adapter.Fill(data_set);
            data_table = data_set.Tables[0];

            ole_db_params.Select_command.Dispose();
            ole_db_params.Data_adapter.Dispose();
            data_set.Dispose();

            Disconnect();

            return data_table;
        }

        /// <summary>
        /// Returns the later of two times: the DateUpdate that Jet keeps for the table in
        /// MSysObjects, and the newest "last update date" stored in the table's rows.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            try
            {
                if (Connect())
                {
                    table_name = table_name.Replace("[", "").Replace("]", ""); // remove "[" and "]" from start and end

                    DataSet data_set = new DataSet();
                    DataTable data_table = new DataTable();
                    DateTime last_updated_date_time = new DateTime();

                    // The "?" placeholder is positional in OLE DB, so the parameter's name does
                    // not matter, only its order.
                    ole_db_params.Select_command = new OleDbCommand("SELECT MSysObjects.DateUpdate FROM MSysObjects WHERE(MSysObjects.Name = ?)", ole_db_params.Connection);
                    ole_db_params.Select_command.Parameters.AddWithValue("@table_name", table_name);
                    ole_db_params.Select_command.CommandType = CommandType.Text;
                    ole_db_params.Data_adapter = new OleDbDataAdapter(ole_db_params.Select_command);
                    ole_db_params.Data_adapter.Fill(data_set);

                    data_table = data_set.Tables[0];

                    // If the text does not parse, TryParse leaves DateTime.MinValue, so the other
                    // time wins in the Max below.
                    DateTime.TryParse(data_table.Rows[0]["DateUpdate"].ToString(), out DateTime last_updated_date_time_outside_change);


                    data_table = new DataTable();

                    // The latest row first; a table with no rows has only the outside change.
                    ole_db_params.Select_command = new OleDbCommand("SELECT * FROM [" + table_name + "] ORDER BY [last update date] DESC", ole_db_params.Connection);
                    ole_db_params.Select_command.CommandType = CommandType.Text;
                    ole_db_params.Data_adapter = new OleDbDataAdapter(ole_db_params.Select_command);
                    ole_db_params.Data_adapter.Fill(data_table);

                    DateTime last_updated_date_time_inside_change = new DateTime();
                    if (data_table.Rows.Count > 0)
                        DateTime.TryParse(data_table.Rows[0]["last update date"].ToString(), out last_updated_date_time_inside_change);

                    // Picks the later time. When both reads failed to parse, the result is
                    // DateTime.MinValue, the same value returned on error.
                    last_updated_date_time = new DateTime[] { last_updated_date_time_outside_change, last_updated_date_time_inside_change }.Max();

                    ole_db_params.Select_command.Dispose();
                    ole_db_params.Data_adapter.Dispose();
                    data_set.Dispose();

                    Disconnect();

                    return last_updated_date_time;
                }

                return new DateTime();
            }
            catch (Exception ex)
            {
                // Any failure, including a table missing from MSysObjects, is reported and gives
                // the default DateTime, and the connection is closed.
                Manager.Catch_exception(ex, "Get_last_updated_date_time");
                Disconnect();
                return new DateTime();
            }
        }

        /// <summary>
        /// Copies every row of data_table into table_name, optionally emptying the table first.
        /// Only columns with non-empty values are written for each row, as Add_row decides.
        /// </summary>
        public override void Backup_sql_table_to_mdb_files(DataTable data_table, string table_name, bool clear_records_before = false)
        {
            try
            {
                table_name = table_name.Replace("[", "").Replace("]", ""); // remove "[" and "]" from start and end
                // The connection opened here is disposed by the next method's own Connect, because
                // every called method opens and closes its own connection.
                Connect();

                if (clear_records_before) Delete_all_records(table_name);

                // Waits 300 ms after the optional delete before the inserts begin.
                Thread.Sleep(300);

                foreach (DataRow dr in data_table.Rows)
                {
                    // Column names come from data_table, so the target table must have columns
                    // with the same names. Cell values are turned into text, and DBNull becomes
                    // "".
                    Add_row(table_name, data_table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray(), dr.ItemArray.Where(x => x != null).Select(x => x.ToString()).ToArray());
                }

                Disconnect();
            }
            catch (Exception)
            {
                // The caller must know that the backup stopped partway.
                Disconnect();
                // Rethrowing with a bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion Public methods

        #region Helper class

        /// <summary>
        /// Bundles the four OLE DB objects that every method shares. Connect replaces all four, and
        /// each method disposes the command and adapter it used.
        /// </summary>
        public class OleDbParams
        {
            public OleDbCommand Select_command;
            public OleDbDataAdapter Data_adapter;
            public OleDbCommand Update_command;
            public OleDbConnection Connection;
        }

        #endregion Helper class
    }
}
