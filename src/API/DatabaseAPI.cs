/*
 * Defines what a database backend must provide: rows are addressed by table name, column names and
 * an id column with its value. Cells and ids travel as strings and query results as DataTable. A
 * subclass takes its connection settings from the four public fields, which the caller sets before
 * use, as Program does with database_path and database_initial.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Server.API
{
    /// <summary>
    /// A database the tool reads and writes. The connection comes from the public fields.
    /// </summary>
    public abstract class DatabaseAPI
    {
        public string database_path;
        public string database_initial;
        public string database_username;
        public string database_password;

        public abstract bool Connect();
        public abstract void Disconnect();
        public abstract void Update_cell_value(string table_name, string column_name, string cell_value, string column_id_name, string row_id);
        public abstract void Update_row(string table_name, string[] columns_names, string[] cells_values, string column_id_name, string row_id);
        public abstract void Remove(string table_name, string column_id_name, string row_id);
        public abstract void Add_row(string table_name, string[] columns, string[] values);
        public abstract string Get_value(string table_name, string column_id_name, string row_id, string column_requested);
        /// <summary>
        /// The identity comes back as a string, which Program passes straight back as the row_id of
        /// Get_value.
        /// </summary>
        public abstract string Get_identity(string table_name, string column_id_name);
        public abstract DataTable Get_table(string table_name, List<string> sort_by_columns_name = null);
        public abstract string[] Get_all_tables_names();
        public abstract DataTable Get_all_column_names(string table_name);
        public abstract DataTable Send_query(string query_string);
        public abstract string Get_column_type(string table_name, string column_id_name);
        public abstract string[] Get_columns_description(string table_name);
        public abstract void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text");
        public abstract void Run_query(string query_string);
        public abstract DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by);
        public abstract DateTime Get_last_updated_date_time(string table_name);

        /// <summary>
        /// These defaults do nothing or return null, so a backend without database listing, table
        /// creation or backup need not override them; callers of the listing methods must handle a
        /// null array.
        /// </summary>
        public virtual string[] Get_all_databases_names() { return null; }
        public virtual string[] Get_all_databases_with_prefix(string prefix) { return null; }
        public virtual void Delete_all_records(string table_name) { }
        public virtual void Add_table(string table_name) { }
        public virtual void Backup_sql_table_to_mdb_files(DataTable data_table, string table_name, bool clear_records_before = false) { }
    }
}
