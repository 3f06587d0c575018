/*
 * Talks to SQL Server through ADO.NET for the DatabaseAPI base class. Each public method follows
 * one pattern: Connect builds and opens a fresh connection plus new command and adapter objects in
 * the shared SqlParams, the method points Select_command or Update_command at that connection,
 * runs one query or statement, disposes the command and adapter, then calls Disconnect. Because
 * Connect replaces the command objects, every command setup must come after it. Reads fill a
 * DataSet or DataTable, and writes use ExecuteNonQuery. Row and filter values mostly go in as @
 * parameters, while table and column names are joined into the SQL text.
 */
using Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;



namespace Server.API
{
    public class SqlAPI : DatabaseAPI
    {
        /// <summary>
        /// Bundles the ADO.NET objects that the methods share. Connect, Get_all_databases_names and
        /// Get_all_databases_with_prefix replace these members and every other method reuses them,
        /// so calls on one SqlAPI instance must not overlap.
        /// </summary>
        public class SqlParams
        {
            public SqlCommand Select_command;
            public SqlDataAdapter Data_adapter;
            public SqlCommand Update_command;
            public SqlConnection Connection;
            public SqlDataReader reader;

        }
        /// <summary>
        /// Holds one SqlParams per instance; its members stay null until Connect or a
        /// database-listing method fills them.
        /// </summary>
        SqlAPI.SqlParams sql_params;

        public SqlAPI()
        {
            sql_params = new SqlParams();

        }


        /// <summary>
        /// Creates a new connection and new command and adapter objects on each call, dropping
        /// those from the previous call, then opens the connection with the base-class database
        /// settings and a three-second connect timeout. Returns true once open; if Open throws, the
        /// exception goes to Manager.Catch_exception and false comes back. Only Get_table checks
        /// this result.
        /// </summary>
        public override bool Connect()
        {
            sql_params.Update_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();
            sql_params.Select_command = new SqlCommand();
            sql_params.Connection = new SqlConnection();


            // Initial Catalog selects the database to work in; the two database-listing methods
            // build the same string without it.
            sql_params.Connection.ConnectionString = "Initial Catalog= " + database_initial + ";Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";" +
                "Connection Timeout = 3;";

            try
            {
                sql_params.Connection.Open();
                return true;
            }
            catch (Exception ex)

            {
                Manager.Catch_exception(ex);
                return false;

            }

        }

        /// <summary>
        /// Closes and disposes the current connection. Any exception, including one from a
        /// connection that was never created, goes to Manager.Catch_exception and is not rethrown.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                sql_params.Connection.Close();
                sql_params.Connection.Dispose();
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex);
            }
        }

        /// <summary>
        /// Sets one column to cell_value in every row whose column_id_name equals row_id; a null
        /// for either value becomes SQL NULL through DBNull.Value. The affected row count is
        /// discarded, so finding no matching row is not an error.
        /// </summary>
        public override void Update_cell_value(string table_name, string column_name, string cell_value, string column_id_name, string row_id)
        {
            Connect();


            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + column_name + "=@cell_value WHERE " + column_id_name + "=@row_id ;  ";
            sql_params.Update_command.Parameters.AddWithValue("@cell_value", (object)cell_value ?? DBNull.Value);
            sql_params.Update_command.Parameters.AddWithValue("@row_id", (object)row_id ?? DBNull.Value);
            // The adapter only holds the command here; ExecuteNonQuery runs it directly, so no
            // DataTable is involved.
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            // Disposing is fine here because the next Connect creates new command and adapter
            // objects.
            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();

            Disconnect();
        }

        public override void Update_row(string table_name, string[] columns_names, string[] cells_values, string column_id_name, string row_id)
        {
            // Form column names
            string column_names_string = string.Empty;

            uint i = 0;


            foreach (string str in columns_names)
            {
                // For columns A and B this builds "A = @value0,B = @value1,"; the trailing comma
                // is cut below.
                column_names_string += str + " = @value" + i + ",";
                ++i;
            }

            // Drops the last comma. An empty columns_names leaves an empty string, so Remove(-1)
            // throws ArgumentOutOfRangeException before any connection opens.
            column_names_string = column_names_string.Remove(column_names_string.Length - 1);


            // Connect has to come before the parameters are added, because it replaces
            // Update_command with a new one.
            Connect();

            // Update values

            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "UPDATE " + table_name + " SET " + column_names_string + " WHERE " + column_id_name + "=@row_id ;  ";
            // cells_values is read by the same index, so it needs at least as many entries as
            // columns_names; extra values are ignored and a null becomes SQL NULL.
            for (int j = 0; j < columns_names.Length; ++j)
                sql_params.Update_command.Parameters.AddWithValue("@value" + j, (object)cells_values[j] ?? DBNull.Value);
            sql_params.Update_command.Parameters.AddWithValue("@row_id", (object)row_id ?? DBNull.Value);
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();

            Disconnect();
        }

        /// <summary>
        /// Deletes every row whose column_id_name equals row_id; when none match, nothing happens
        /// and no error is raised.
        /// </summary>
        public override void Remove(string table_name, string column_id_name, string row_id)
        {

            Connect();

            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "DELETE FROM " + table_name + "  WHERE " + column_id_name + " = @row_id";
            sql_params.Update_command.Parameters.AddWithValue("@row_id", (object)row_id ?? DBNull.Value);
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();

            Disconnect();

        }

        public override void Add_row(string table_name, string[] columns, string[] values)
        {
            // Format columns
            string column_string = string.Empty;
            string value_string = string.Empty;
            // Brackets are stripped first so that a name passed as [T] does not end up as [[T]] in
            // the INSERT text.
            table_name = table_name.Replace("[", "").Replace("]", "");

            // Connect runs before the value loop because that loop adds parameters to
            // Update_command, which Connect replaces.
            Connect();

            foreach (string item in columns)
            {
                column_string += "[" + item + "],";
            }

            int value_index = 0;
            foreach (string item in values)
            {
                string parameter_name = "@value" + value_index;
                // An empty string is stored as SQL NULL, while a null item is sent as an empty
                // string; values {"5", "", null} become '5', NULL and ''.
                if (item == string.Empty)
                    sql_params.Update_command.Parameters.AddWithValue(parameter_name, DBNull.Value);
                else
                    sql_params.Update_command.Parameters.AddWithValue(parameter_name, item ?? string.Empty);
                value_string += parameter_name + ",";
                ++value_index;
            }

            // Both lists lose their trailing comma here; an empty columns or values array makes
            // Remove(-1) throw. The two counts are not compared, so a mismatch is only rejected by
            // the server.
            column_string = column_string.Remove(column_string.Length - 1);
            value_string = value_string.Remove(value_string.Length - 1);


            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandText = "INSERT INTO [" + table_name + "] (" + column_string + ") VALUES(" + value_string + ")";
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();
        }

        /// <summary>
        /// Returns the requested column of the first row whose column_id_name equals row_id, as a
        /// string. It returns an empty string when no row matches or the value is NULL.
        /// </summary>
        public override string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            Connect();

            DataSet dataset;
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT " + column_requested + " FROM " + table_name + " WHERE " + column_id_name + " = @row_id";
            sql_params.Select_command.Parameters.AddWithValue("@row_id", (object)row_id ?? DBNull.Value);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            dataset = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];


            // The SQL used column_requested as given, but DataTable columns are named without
            // brackets. So "[Serial No]" is cut to "Serial No": the first character is removed,
            // then everything from the first ']' onward.
            if (column_requested != string.Empty && column_requested.ToCharArray()[0] == '[')
            {
                column_requested = column_requested.Remove(0, 1);
                column_requested = column_requested.Remove(column_requested.IndexOf("]"));

            }

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();


            // Only the first row is read, even if several rows match.
            if (dt.Rows.Count == 0 || dt.Rows[0][column_requested] == DBNull.Value)
                return "";
            else
                return dt.Rows[0][column_requested].ToString();

        }

        /// <summary>
        /// Returns the largest value of column_id_name in the table, as a string, by sorting
        /// descending and taking the top row. An empty table has no Rows[0], so the final line
        /// throws.
        /// </summary>
        public override string Get_identity(string table_name, string column_id_name)
        {
            Connect();
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT TOP 1 " + column_id_name + " FROM " + table_name + " ORDER BY " + column_id_name + " DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];


            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();


            return dt.Rows[0].ItemArray[0].ToString();
        }

        /// <summary>
        /// Lists the user databases on the server. It opens its own connection without an Initial
        /// Catalog instead of calling Connect, and returns null if that open fails, after passing
        /// the exception to Manager.Catch_exception.
        /// </summary>
        public override string[] Get_all_databases_names()
        {
            sql_params.Connection = new SqlConnection();

            sql_params.Connection.ConnectionString = "Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";";

            try
            {
                sql_params.Connection.Open();
            }
            catch (Exception ex)

            {
                Manager.Catch_exception(ex);
                return null;


            }




            sql_params.Select_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();
            sql_params.Select_command.Connection = sql_params.Connection;
            // The four system databases master, tempdb, model and msdb are filtered out.
            sql_params.Select_command.CommandText = "SELECT * FROM sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb')";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            var dataset = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            var dt = new DataTable();
            dt.Locale = CultureInfo.InvariantCulture;

            sql_params.Data_adapter.Fill(dt);


            List<Object> all_databases_names_list = new List<object>();

            DataRowCollection dr_collection = dt.Rows;

            int j = 0;
            foreach (DataRow dr in dr_collection)
            {

                // Index j walks the rows in step with the foreach; column 0 of sys.databases is
                // the database name.
                all_databases_names_list.Add(dr_collection[j][0]);
                ++j;
            }

            string[] all_databases_names = all_databases_names_list.Select(name => name.ToString()).ToArray();


            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();


            return all_databases_names;
        }

        /// <summary>
        /// Returns the whole table, optionally sorted ascending by the listed columns. When Connect
        /// fails it returns an empty DataTable with no columns.
        /// </summary>
        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            if (Connect())
            {
                DataSet dataset = new DataSet();
                DataTable dt = new DataTable();


                string order_by_string = string.Empty;
                if (sort_by_columns_name != null && sort_by_columns_name.Count > 0)
                {
                    order_by_string += " ORDER BY ";
                    foreach (string item in sort_by_columns_name)
                    {
                        // Each sort column is bracketed, so {"Date", "Id"} gives " ORDER BY
                        // [Date],[Id]" once the trailing comma is cut. A null or empty list adds
                        // no ORDER BY.
                        order_by_string += "[" + item + "],";
                    }

                    order_by_string = order_by_string.Remove(order_by_string.Count() - 1);
                }


                sql_params.Select_command.Connection = sql_params.Connection;
                sql_params.Select_command.CommandText = "SELECT * FROM " + table_name + order_by_string;
                sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
                ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

                sql_params.Data_adapter.Fill(dataset);
                dt = dataset.Tables[0];


                sql_params.Select_command.Dispose();
                sql_params.Data_adapter.Dispose();
                dataset.Dispose();
                Disconnect();
                return dt;
            }
            return new DataTable();

        }

        /// <summary>
        /// Returns the names of the user tables in the current database as strings.
        /// </summary>
        public override string[] Get_all_tables_names()
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();
            List<Object> all_tables_names_list = new List<object>();


            sql_params.Select_command.Connection = sql_params.Connection;
            // Skips sysdiagrams, any table whose name starts with Temp, and any table whose name
            // contains ReturnGrid.
            sql_params.Select_command.CommandText = "SELECT * FROM sys.Tables WHERE name NOT IN ('sysdiagrams') AND name NOT LIKE 'Temp%' AND name NOT LIKE '%ReturnGrid%'" ;
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            dt.Locale = CultureInfo.InvariantCulture;

            sql_params.Data_adapter.Fill(dt);


            DataRowCollection dr_collection = dt.Rows;

            int j = 0;
            foreach (DataRow dr in dr_collection)
            {
                // Column 0 of sys.tables is the table name.
                all_tables_names_list.Add(dr_collection[j][0]);
                ++j;
            }

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();



            return all_tables_names_list.Select(name => name.ToString()).ToArray();
        }

        /// <summary>
        /// Returns a DataTable with a single column_name column and one row per column of
        /// table_name. The name is matched as a plain value, so it must be passed without brackets;
        /// null is sent as an empty string and yields no rows.
        /// </summary>
        public override DataTable Get_all_column_names(string table_name)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "select [column_name] from Information_schema.columns WHERE [TABLE_NAME] = @table_name";
            sql_params.Select_command.Parameters.AddWithValue("@table_name", table_name ?? string.Empty);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();


            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();
            return dt;
        }

        /// <summary>
        /// Runs any SQL text with a 240-second command timeout and returns the first result set. A
        /// statement that returns no result set leaves the DataSet without tables, so Tables[0]
        /// throws.
        /// </summary>
        public override DataTable Send_query(string query_string)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandTimeout = 240;
            sql_params.Select_command.CommandText = query_string;
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();


            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();
            return dt;
        }

        /// <summary>
        /// Returns the DATA_TYPE text of one column of table_name, such as varchar or int. Here
        /// column_id_name is simply the column to look up.
        /// </summary>
        public override string Get_column_type(string table_name, string column_id_name)
        {
            Connect();
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandText = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table_name AND COLUMN_NAME = @column_name";
            sql_params.Select_command.Parameters.AddWithValue("@table_name", table_name ?? string.Empty);
            sql_params.Select_command.Parameters.AddWithValue("@column_name", column_id_name ?? string.Empty);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];


            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();


            // When no such column exists there is no Rows[0], and this line throws.
            if (dt.Rows[0][0] == DBNull.Value)
                return "";
            else
                return dt.Rows[0][0].ToString();

        }

        /// <summary>
        /// Returns the MS_Description extended property of each column of table_name, in the row
        /// order the server returns. Columns that have no description give an empty string.
        /// </summary>
        public override string[] Get_columns_description(string table_name)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();



            sql_params.Select_command.Connection = sql_params.Connection;
            // The table name becomes the alias of the first result column, with any ']' doubled so
            // the bracketed alias stays valid: a]b becomes [a]]b].
            sql_params.Select_command.CommandText = " select st.name [" + table_name.Replace("]", "]]") + "], sc.name [Column], sep.value [Description] FROM sys.tables st inner join sys.columns sc on st.object_id = sc.object_id left join sys.extended_properties sep on st.object_id = sep.major_id and sc.column_id = sep.minor_id and sep.name = 'MS_Description' WHERE st.name = @table_name";
            sql_params.Select_command.Parameters.AddWithValue("@table_name", table_name);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            dt.Locale = CultureInfo.InvariantCulture;
            sql_params.Data_adapter.Fill(dt);


            List<object> description_list = new List<object>();

            DataRowCollection dr_collection = dt.Rows;

            int j = 0;
            string[] all_databases_description = new string[dr_collection.Count];
            foreach (DataRow dr in dr_collection)
            {
                // Column 2 is Description. For columns without the property the left join yields
                // DBNull, whose ToString is an empty string.
                object description = dr_collection[j][2];
                all_databases_description[j] = description.ToString();

                ++j;
            }


            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();


            return all_databases_description;
        }

        /// <summary>
        /// Lists the databases whose names start with prefix, using its own connection without an
        /// Initial Catalog. It returns null if that connection cannot open.
        /// </summary>
        public override string[] Get_all_databases_with_prefix(string prefix)
        {
            sql_params.Connection = new SqlConnection();

            sql_params.Connection.ConnectionString = "Password=" + database_password + ";User ID=" + database_username + ";Data Source=" + database_path + ";";

            try
            {
                sql_params.Connection.Open();
            }
            catch (Exception ex)

            {
                Manager.Catch_exception(ex);
                return null;


            }




            sql_params.Select_command = new SqlCommand();
            sql_params.Data_adapter = new SqlDataAdapter();
            sql_params.Select_command.Connection = sql_params.Connection;
            // The prefix goes through LIKE, so the prefix Test matches Test and Test2, and any %
            // or _ in it acts as a wildcard. A null prefix becomes an empty string and matches
            // every database, system ones included.
            sql_params.Select_command.CommandText = "SELECT * FROM sys.databases WHERE name LIKE @prefix + '%'";
            sql_params.Select_command.Parameters.AddWithValue("@prefix", prefix ?? string.Empty);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;

            var dataset = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();

            var dt = new DataTable();
            dt.Locale = CultureInfo.InvariantCulture;

            sql_params.Data_adapter.Fill(dt);


            List<Object> all_databases_names_list = new List<object>();

            DataRowCollection dr_collection = dt.Rows;

            int j = 0;
            foreach (DataRow dr in dr_collection)
            {

                all_databases_names_list.Add(dr_collection[j][0]);
                ++j;
            }

            string[] all_databases_names = all_databases_names_list.Select(name => name.ToString()).ToArray();


            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            Disconnect();


            return all_databases_names;
        }

        /// <summary>
        /// Adds a varchar(max) column named column to table_name in the database_initial database,
        /// unless a column of that name already exists. Repeated calls therefore leave the table
        /// unchanged after the first.
        /// </summary>
        public override void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            // Brackets are removed from both names because the statement below adds its own and
            // the existence check compares the bare names as values.
            column = column.Replace("[", "");
            column = column.Replace("]", "");
            table_name = table_name.Replace("[", "");
            table_name = table_name.Replace("]", "");


            // An empty column name, including one made only of brackets, skips the work and opens
            // no connection.
            if (column != string.Empty)
            {
                Connect();

                sql_params.Update_command.Connection = sql_params.Connection;
                StringBuilder sb = new StringBuilder();
                // IF NOT EXISTS makes the ALTER TABLE run only when INFORMATION_SCHEMA.COLUMNS has
                // no row for this table and column.
                sb.Append("IF NOT EXISTS(SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table_name");
                sb.Append(" AND COLUMN_NAME = @column");
                sb.Append(") BEGIN ALTER TABLE [");
                sb.Append(database_initial);
                sb.Append("].[dbo].[");
                sb.Append(table_name);
                sb.Append("] ADD [");
                sb.Append(column);
                sb.Append("] varchar(max) ");
                sb.Append("END");
                sql_params.Update_command.CommandText = sb.ToString();
                sql_params.Update_command.Parameters.AddWithValue("@table_name", table_name);
                sql_params.Update_command.Parameters.AddWithValue("@column", column);

                sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
                sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

                sql_params.Update_command.Dispose();
                sql_params.Data_adapter.Dispose();
                Disconnect();

            }


        }

        /// <summary>
        /// Executes SQL text that returns nothing to the caller, with a 240-second command timeout.
        /// Errors from the server are not caught here.
        /// </summary>
        public override void Run_query(string query_string)
        {
            Connect();

            sql_params.Update_command.Connection = sql_params.Connection;
            sql_params.Update_command.CommandTimeout = 240;
            sql_params.Update_command.CommandText = query_string;
            sql_params.Data_adapter.UpdateCommand = sql_params.Update_command;
            sql_params.Data_adapter.UpdateCommand.ExecuteNonQuery();

            sql_params.Update_command.Dispose();
            sql_params.Data_adapter.Dispose();

            Disconnect();

        }

        /// <summary>
        /// Returns the first values_to_show rows ordered descending by column_to_order_by.
        /// values_to_show is placed in the SQL text, so "10" gives SELECT TOP 10 * FROM T ORDER BY
        /// C DESC.
        /// </summary>
        public override DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            Connect();

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandTimeout = 240;
            sql_params.Select_command.CommandText = "SELECT TOP " + values_to_show + " * FROM " + table_name + " ORDER BY " + column_to_order_by + " DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();


            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];

            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();
            return dt;
        }

        /// <summary>
        /// Returns the later of two dates: the object's modify_date in sys.objects and its most
        /// recent last_user_update in sys.dm_db_index_usage_stats.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            Connect();
            // Brackets are stripped because the name is compared as a value against
            // sys.objects.name.
            table_name = table_name.Replace("[", "").Replace("]", "");

            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            sql_params.Select_command.Connection = sql_params.Connection;
            sql_params.Select_command.CommandTimeout = 240;
            // Type U is a user table and type P a stored procedure. The object must exist, since
            // Rows[0] is read without a check.
            sql_params.Select_command.CommandText = "select * from sys.objects where (type = 'U' or type = 'P') and name = @table_name";
            sql_params.Select_command.Parameters.AddWithValue("@table_name", table_name);
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();


            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];

            DateTime modify_date;
            // A value that fails to parse leaves modify_date at DateTime.MinValue.
            DateTime.TryParse(dt.Rows[0]["modify_date"].ToString(), out modify_date);

            int object_id;

            int.TryParse(dt.Rows[0]["object_id"].ToString(), out object_id);



            // The second query fills the same DataSet, so its rows are appended to the table that
            // already holds the sys.objects row. object_id is an int and is put straight into the
            // text.
            sql_params.Select_command.CommandText = "SELECT OBJECT_NAME(OBJECT_ID) AS DatabaseName, last_user_update,*" +
                "FROM sys.dm_db_index_usage_stats " +
                "WHERE object_id =" + object_id + " Order by[sys].dm_db_index_usage_stats.last_user_update DESC";
            sql_params.Data_adapter.SelectCommand = sql_params.Select_command;
            ((System.ComponentModel.ISupportInitialize)(dataset)).BeginInit();


            sql_params.Data_adapter.Fill(dataset);
            dt = dataset.Tables[0];

            // Stays DateTime.MinValue when there is no usage row or last_user_update is NULL,
            // because DBNull gives an empty string and TryParse fails. Rows[1] is the newest usage
            // row because of the DESC order.
            DateTime last_user_date = new DateTime();

            // The usage rows follow the sys.objects row; a table not used since the server started has none.
            if (dt.Rows.Count > 1)
                DateTime.TryParse(dt.Rows[1]["last_user_update"].ToString(), out last_user_date);

            // Picks the later date, so a table with no usage row returns its modify_date.
            var max_date = new DateTime[2] { modify_date, last_user_date }.Max();



            sql_params.Select_command.Dispose();
            sql_params.Data_adapter.Dispose();
            dataset.Dispose();
            Disconnect();

            return max_date;
        }
    }
}
