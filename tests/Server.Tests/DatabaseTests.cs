/*
 * Each test gets its own temporary folder, seeded by the constructor and deleted by Dispose. The
 * SQL database holds Robots with two rows, and the Access database holds an empty Robots table
 * with an extra "last update date" column. Every fact works only through the public SqlAPI and
 * AccessOleDbAPI calls, then checks what reads return. The expected ids follow from insertion
 * order: RS200 gets id 1 and RS100 gets id 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading;
using Server.API;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// SqlAPI and AccessOleDbAPI as a caller uses them, on the SQL Server and Jet stand-ins: a
    /// folder plays the server, SQLite files the databases.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. xUnit builds a new instance for each
        /// fact, so no two tests share a folder or its database files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "databases-" + Guid.NewGuid().ToString("N"));
        readonly SqlAPI sql;
        readonly AccessOleDbAPI access;

        public DatabaseTests()
        {
            Directory.CreateDirectory(folder);
            sql = new SqlAPI() { database_path = folder, database_initial = "Service", database_username = "tool", database_password = "secret" };
            sql.Run_query("CREATE TABLE Robots (id INTEGER PRIMARY KEY, serial varchar(max), model varchar(max))");
            sql.Add_row("Robots", new[] { "serial", "model" }, new[] { "RS200", "B" });
            sql.Add_row("Robots", new[] { "serial", "model" }, new[] { "RS100", "A" });
            access = new AccessOleDbAPI() { database_path = folder, database_initial = "Backup" };
            access.Add_table("Robots (id INTEGER, serial TEXT, model TEXT, [last update date] TEXT)");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reads one column by index as strings. A database null's DBNull.ToString() is empty,
        /// which is how a null cell compares equal to "".
        /// </summary>
        static string[] Column(DataTable table, int column)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        [Fact]
        public void Sql_rows_are_added_updated_read_by_value_and_removed()
        {
            // Id 2 is RS100 because it was added second. The bracketed column name must give the
            // same result as a plain one.
            Assert.Equal("RS100", sql.Get_value("Robots", "id", "2", "[serial]"));

            sql.Update_cell_value("Robots", "model", "C", "id", "2");
            sql.Update_row("Robots", new[] { "serial", "model" }, new[] { "RS201", "D" }, "id", "1");
            Assert.Equal("C", sql.Get_value("Robots", "id", "2", "model"));
            Assert.Equal("RS201", sql.Get_value("Robots", "id", "1", "serial"));

            sql.Remove("Robots", "id", "1");
            Assert.Equal(new[] { "2" }, Column(sql.Get_table("Robots"), 0));

            // An empty value is stored as a database null, read back as empty.
            sql.Add_row("Robots", new[] { "serial", "model" }, new[] { "RS300", "" });
            Assert.Equal("", sql.Get_value("Robots", "id", "3", "model"));
        }

        [Fact]
        public void Sql_table_is_read_sorted_its_top_values_and_identity()
        {
            // Sorting by model puts RS100 (model A) before RS200 (model B), the reverse of
            // insertion order.
            Assert.Equal(new[] { "RS100", "RS200" }, Column(sql.Get_table("Robots", new List<string>() { "model" }), 1));
            // Asking for the top 1 row by id is expected to return the highest id, 2, and not the
            // first row inserted.
            Assert.Equal(new[] { "2" }, Column(sql.Get_table_top_values("Robots", "1", "id"), 0));
            Assert.Equal("2", sql.Get_identity("Robots", "id"));
        }

        [Fact]
        public void Sql_catalog_lists_databases_tables_columns_types_and_descriptions()
        {
            // A name matches a prefix only from its start: "Serv" finds Service and "Other" finds
            // nothing.
            Assert.Equal(new[] { "Service" }, sql.Get_all_databases_names());
            Assert.Equal(new[] { "Service" }, sql.Get_all_databases_with_prefix("Serv"));
            Assert.Empty(sql.Get_all_databases_with_prefix("Other"));
            Assert.Equal(new[] { "Robots" }, sql.Get_all_tables_names());
            Assert.Equal(new[] { "id", "serial", "model" }, Column(sql.Get_all_column_names("Robots"), 0));
            // The column was declared varchar(max) but reads back as plain varchar.
            Assert.Equal("varchar", sql.Get_column_type("Robots", "serial"));
            // No description was ever set, so each of the three columns gives an empty string.
            Assert.Equal(new[] { "", "", "" }, sql.Get_columns_description("Robots"));
        }

        [Fact]
        public void Sql_column_is_created_once_when_asked_twice()
        {
            // The bracketed and plain forms name the same column, so the second call must not add
            // a duplicate.
            sql.SQL_Server_create_column("[Robots]", "[notes]");
            sql.SQL_Server_create_column("Robots", "notes");

            Assert.Equal(new[] { "id", "serial", "model", "notes" }, Column(sql.Get_all_column_names("Robots"), 0));
        }

        [Fact]
        public void Sql_query_is_sent_and_the_last_update_time_moves_after_a_write()
        {
            // Both seeded serials start with RS, so the count is 2.
            Assert.Equal(new[] { "2" }, Column(sql.Send_query("SELECT COUNT(*) FROM Robots WHERE serial LIKE 'RS%'"), 0));

            DateTime before = sql.Get_last_updated_date_time("[Robots]");
            // Write times are kept to milliseconds, so the pause makes the next write's time
            // strictly later than before.
            Thread.Sleep(20);
            sql.Add_row("Robots", new[] { "serial" }, new[] { "RS300" });
            Assert.True(sql.Get_last_updated_date_time("Robots") > before);

            // A table with no rows written yet has no usage row: its creation time counts.
            sql.Run_query("CREATE TABLE Notes (id INTEGER)");
            // The one-minute window allows for the time between creating Notes and checking it.
            Assert.InRange(sql.Get_last_updated_date_time("Notes"), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void Access_rows_tables_and_columns_work_on_the_mdb()
        {
            // Add_row takes raw values, including the quote in RS'2. The update calls below take
            // values already wrapped in quotes.
            access.Add_row("Robots", new[] { "id", "serial", "model", "last update date" }, new[] { "1", "RS1", "A", "2020-01-01" });
            access.Add_row("Robots", new[] { "id", "serial", "model" }, new[] { "2", "RS'2", "B" });
            access.Update_cell_value("Robots", "model", "'C'", "id", "1");
            access.Update_row("Robots", new[] { "serial" }, new[] { "'RS3'" }, "id", "2");
            Assert.Equal("C", access.Get_value("Robots", "id", "1", "[model]"));
            Assert.Equal("2", access.Get_identity("Robots", "id"));
            // Row 2's serial RS'2 was replaced by RS3, so the serials read RS1 then RS3.
            Assert.Equal(new[] { "RS1", "RS3" }, Column(access.Get_table("Robots"), 1));
            Assert.Equal(new[] { "2" }, Column(access.Get_table_top_values("Robots", "1", "id"), 0));
            Assert.Equal(new[] { "Robots" }, access.Get_all_tables_names());
            // TEXT matches none of the INT, LONG, COUNTER or DATE checks in Data_type, so it maps
            // to WChar.
            Assert.Equal(((int)OleDbType.WChar).ToString(), access.Get_column_type("Robots", "serial"));
            Assert.Equal(4, access.Get_columns_description("Robots").Length);

            access.SQL_Server_create_column("Robots", "notes");
            // The new column is appended after the four existing ones.
            Assert.Equal(new[] { "id", "serial", "model", "last update date", "notes" }, Column(access.Get_all_column_names("Robots"), 0));
            access.Run_query("DELETE FROM Robots WHERE id = 2");
            Assert.Equal(new[] { "1" }, Column(access.Send_query("SELECT COUNT(*) FROM Robots"), 0));
        }

        [Fact]
        public void Access_last_update_time_is_the_latest_of_the_table_change_and_its_rows()
        {
            // Creating the table in the constructor records a write, so a table with no rows still
            // has a recent time.
            DateTime created = access.Get_last_updated_date_time("Robots");
            Assert.InRange(created, DateTime.Now.AddMinutes(-1), DateTime.Now);

            Thread.Sleep(20);
            access.Add_row("Robots", new[] { "id", "last update date" }, new[] { "1", "2020-01-01" });
            Assert.True(access.Get_last_updated_date_time("[Robots]") > created);

            access.Add_row("Robots", new[] { "id", "last update date" }, new[] { "2", "2099-01-01" });
            // The row's 2099 date is later than any recorded write, so the latest value returned
            // is that date.
            Assert.Equal(new DateTime(2099, 1, 1), access.Get_last_updated_date_time("Robots"));
        }

        [Fact]
        public void Access_backs_up_a_sql_table_after_deleting_its_records()
        {
            // This row exists only in the mdb table. Passing true deletes it before the copy,
            // leaving RS200 and RS100 in SQL id order.
            access.Add_row("Robots", new[] { "id", "serial" }, new[] { "9", "OLD" });
            DataTable robots = sql.Get_table("Robots");
            // Adding "last update date" gives the SQL table the same columns as the mdb table.
            robots.Columns.Add("last update date");

            access.Backup_sql_table_to_mdb_files(robots, "[Robots]", true);

            Assert.Equal(new[] { "RS200", "RS100" }, Column(access.Get_table("Robots"), 1));

            // A row the mdb table can't take fails the backup.
            robots.Columns.Add("notes");
            robots.Rows[0]["notes"] = "new column";
            Assert.ThrowsAny<Exception>(() => access.Backup_sql_table_to_mdb_files(robots, "Robots"));
            // Delete_all_records empties the table even after the failed backup.
            access.Delete_all_records("Robots");
            Assert.Empty(access.Get_table("Robots").Rows);
        }

        [Fact]
        public void Connection_that_cannot_open_is_false_logged_and_gives_an_empty_table()
        {
            // This folder is never created, so neither connection can find its server or file.
            string missing = Path.Combine(folder, "missing");
            SqlAPI no_server = new SqlAPI() { database_path = missing, database_initial = "Service" };
            AccessOleDbAPI no_file = new AccessOleDbAPI() { database_path = missing, database_initial = "Backup" };

            Assert.False(no_server.Connect());
            Assert.False(no_file.Connect());
            Assert.Empty(no_server.Get_table("Robots").Columns);
            Assert.Empty(no_file.Get_table("Robots").Columns);
            // The failure is written to log.txt in the application's local folder, and the test
            // looks for a line naming the missing path.
            Assert.Contains(File.ReadAllLines(Manager.Application_local_folder_path + "log.txt"), line => line.Contains(missing));
        }
    }
}
