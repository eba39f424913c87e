/*
 * Works on one Access database file through the Jet OLE DB provider, opening a fresh connection
 * from FileName for each operation. It edits the file's MSysObjects table directly, both to hide
 * tables and to replace them with ODBC links to a SQL Server database. It also copies the file's
 * user tables row by row into SQL Server through DatabaseHelper. SQLConnectionStringToAccess turns
 * a SQL Server connection string into the ODBC form those links store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using WorkBook.SQL;

namespace WorkBook.Access
{
    /// <summary>
    /// An Access (Jet) file: SQL through OleDb, table attributes and links in MSysObjects, and copying
    /// its tables into SQL Server.
    /// </summary>
    public class AccessHelper : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AccessHelper));

        public string FileName { get; private set; }

        public AccessHelper(string file)
        {
            FileName = file;
        }

        public OleDbConnection CreateConnection()
        {
            // The connection is opened before it is returned; the caller owns it and must dispose
            // it.
            var conn = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", FileName));
            conn.Open();
            return conn;
        }

        public int RunSqlCommandOnAccessDatabase(string sql)
        {
            // Each call opens and closes its own connection and returns the affected row count.
            using (var conn = CreateConnection())
            using (var cmd = new OleDbCommand(sql, conn))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Marks every non-system table and link hidden (Flags 8 in MSysObjects); false when that fails.</summary>
        public bool HideAllTables()
        {
            try
            {
                // The Flags = 0 condition limits the change to entries not already flagged; names
                // starting with MSys or ~ are left alone.
                RunSqlCommandOnAccessDatabase("UPDATE MSysObjects SET Flags = 8 WHERE Type IN (1, 4, 6) AND Flags = 0 AND Name NOT LIKE 'MSys%' AND Name NOT LIKE '~%'");
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Could not hide the tables of " + FileName, ex);
                // A failure is logged and reported as false instead of thrown.
                return false;
            }
        }

        /// <summary>Replaces the file's tables and links of the same names with one ODBC link (MSysObjects Type 4) per table and view of the SQL database.</summary>
        public void LinkAllWorkBookTables(string cs)
        {
            var names = new List<string>();
            using (var helper = new DatabaseHelper(cs))
            using (var cmd = helper.CreateSQLCommand())
            {
                // The SQL names are read first, on a separate connection, before the Access file
                // is touched.
                cmd.CommandText = "SELECT name FROM sys.objects WHERE type IN ('U', 'V') AND is_ms_shipped = 0 ORDER BY name";
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read()) names.Add(rd.GetString(0));
            }
            // Built once, so every link gets the same connect string.
            string connect = "ODBC;" + SQLConnectionStringToAccess(cs);
            using (var conn = CreateConnection())
                foreach (var name in names)
                {
                    // A new command per name keeps parameters from piling up across names. Inside
                    // it, parameters are positional: @Name serves the first two statements, and
                    // the INSERT adds Connect and ForeignName after it in placeholder order.
                    using (var cmd = new OleDbCommand("SELECT COUNT(*) FROM MSysObjects WHERE Name = ? AND Type = 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@Name", name);
                        // A local table of the same name is dropped before its link is written,
                        // with any ] doubled inside the bracketed name.
                        if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) new OleDbCommand("DROP TABLE [" + name.Replace("]", "]]") + "]", conn).ExecuteNonQuery();
                        // Old links of that name are removed too, so a rerun replaces them rather
                        // than duplicating them.
                        cmd.CommandText = "DELETE FROM MSysObjects WHERE Name = ? AND Type IN (4, 6)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "INSERT INTO MSysObjects (Name, Type, Flags, Connect, ForeignName) VALUES (?, 4, 0, ?, ?)";
                        cmd.Parameters.AddWithValue("@Connect", connect);
                        // The remote name uses the dbo schema, e.g. Orders links to dbo.Orders.
                        cmd.Parameters.AddWithValue("@ForeignName", "dbo." + name);
                        cmd.ExecuteNonQuery();
                    }
                    log.InfoFormat("Linked table: {0}", name);
                }
        }

        /// <summary>
        /// The ODBC form the front-end stores (server, database, trusted_connection or uid/pwd);
        /// Workbook.GetConnectionString reads it back. Null for an empty string.
        /// </summary>
        public static string SQLConnectionStringToAccess(string cs)
        {
            // A whitespace-only string also gives null.
            if (string.IsNullOrWhiteSpace(cs)) return null;
            var sql = new SqlConnectionStringBuilder(cs);
            // Example: Data Source=srv;Initial Catalog=wb;Integrated Security=True gives
            // DRIVER=SQL Server;SERVER=srv;DATABASE=wb;Trusted_Connection=Yes.
            var parts = new List<string> { "DRIVER=SQL Server", "SERVER=" + sql.DataSource, "DATABASE=" + sql.InitialCatalog };
            if (sql.IntegratedSecurity) parts.Add("Trusted_Connection=Yes");
            else
            {
                parts.Add("UID=" + sql.UserID);
                parts.Add("PWD=" + sql.Password);
            }
            return string.Join(";", parts);
        }

        public void CopyAllTabelsToSQLServer(string cs, bool createTables)
        {
            // Creates its own helper and disposes it afterwards.
            using (var helper = new DatabaseHelper(cs)) CopyAllTabelsToSQLServer(helper, createTables);
        }

        /// <summary>
        /// Copies every user table of the file into SQL Server, creating the tables when asked,
        /// otherwise replacing the rows of the existing ones. Runs in the helper's transaction when open.
        /// </summary>
        public void CopyAllTabelsToSQLServer(DatabaseHelper helper, bool createTables)
        {
            using (var conn = CreateConnection())
            {
                var tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" })
                    .Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]).Where(n => !n.StartsWith("MSys", StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var table in tables)
                {
                    log.InfoFormat("Copying table: {0}", table);
                    using (var read = new OleDbCommand("SELECT * FROM [" + table + "]", conn))
                    using (var rd = read.ExecuteReader())
                    {
                        // Column names, types, sizes and nullability come from the reader's
                        // schema, so the SQL table follows the Access columns in order.
                        var schema = rd.GetSchemaTable().Rows.Cast<DataRow>().ToList();
                        var cols = schema.Select(r => (string)r["ColumnName"]).ToList();
                        using (var cmd = helper.CreateSQLCommand())
                        {
                            // With createTables false, the table must already exist with matching
                            // columns, and its rows are deleted first.
                            cmd.CommandText = createTables
                                ? string.Format("CREATE TABLE {0} ({1})", CodeGenerator.Quote(table), string.Join(", ", schema.Select(r => CodeGenerator.Quote((string)r["ColumnName"]) + " " + SqlType((Type)r["DataType"], Convert.ToInt32(r["ColumnSize"])) + ((bool)r["AllowDBNull"] ? " NULL" : " NOT NULL"))))
                                : "DELETE FROM " + CodeGenerator.Quote(table);
                            cmd.ExecuteNonQuery();
                            // Placeholders follow column order: @p0 for the first column, @p1 for
                            // the second, and so on.
                            cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", CodeGenerator.Quote(table),
                                string.Join(", ", cols.Select(CodeGenerator.Quote)), string.Join(", ", cols.Select((c, i) => "@p" + i)));
                            // The Access reader stays open while each row is inserted through the
                            // SQL command.
                            while (rd.Read())
                            {
                                // Parameters are rebuilt for every row from the reader's values,
                                // in column order.
                                cmd.Parameters.Clear();
                                for (int i = 0; i < cols.Count; i++) cmd.Parameters.AddWithValue("@p" + i, rd.GetValue(i));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        static string SqlType(Type t, int size)
        {
            // Strings of 1 to 4000 characters keep their size, e.g. 255 gives nvarchar(255); a
            // size of 0 or above 4000 gives nvarchar(max).
            if (t == typeof(string)) return size > 0 && size <= 4000 ? "nvarchar(" + size + ")" : "nvarchar(max)";
            if (t == typeof(int)) return "int";
            if (t == typeof(short)) return "smallint";
            if (t == typeof(byte)) return "tinyint";
            if (t == typeof(long)) return "bigint";
            if (t == typeof(bool)) return "bit";
            if (t == typeof(DateTime)) return "datetime";
            if (t == typeof(decimal)) return "decimal(19, 4)";
            if (t == typeof(double)) return "float";
            if (t == typeof(float)) return "real";
            if (t == typeof(Guid)) return "uniqueidentifier";
            if (t == typeof(byte[])) return "varbinary(max)";
            // Any type not listed above maps to sql_variant.
            return "sql_variant";
        }

        public void Dispose()
        {
            // ReleaseObjectPool is static and not tied to this file; the instance holds no
            // connection of its own to close.
            OleDbConnection.ReleaseObjectPool();
        }
    }
}
