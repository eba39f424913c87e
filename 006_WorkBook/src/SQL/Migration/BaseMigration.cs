/*
 * StartMigration loads a Database scan of the source, then hands each object's name and script to
 * a protected virtual Save hook. The hooks do nothing here, so a subclass decides where the
 * scripts go. Tables and types are scripted from catalog queries through ScriptTable, ScriptType
 * and ColumnType. Functions, views and triggers come from OBJECT_DEFINITION, and constraints from
 * their ScriptConstraint. Every query runs on a command from the scan's
 * DatabaseHelper.CreateSQLCommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using log4net;
using WorkBook.SQL.DatabaseScan;

namespace WorkBook.SQL.Migration
{
    /// <summary>
    /// Scans the source database and hands each object's script to the Save hooks in the order a
    /// restore needs: types, tables, table data, keys and indexes, functions and views by
    /// dependency level, triggers, defaults.
    /// </summary>
    public class BaseMigration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BaseMigration));

        public string SourceConnectionString { get; set; }

        /// <summary>
        /// Null until StartMigration runs.
        /// </summary>
        protected Database sourceDatabase;

        /// <summary>When set, SaveTableData gets no rows (null table), only the SELECT that reads them.</summary>
        protected bool SubClassWillDoTableData { get; set; }

        public virtual void StartMigration()
        {
            sourceDatabase = new Database(SourceConnectionString);
            sourceDatabase.LoadDatabaseObjectsFromDatabase();
            // Dependencies must be loaded before the DependencyLevel ordering used below.
            sourceDatabase.LoadDependenciesForObjects();
            sourceDatabase.LogDatabaseSummary();
            var db = sourceDatabase.Connection;

            foreach (var t in sourceDatabase.UserDefinedTypes) SaveUserDefinedTableType(t.Name, ScriptType(db, t.Name));
            foreach (var t in sourceDatabase.Tables) SaveTable(t.Name, ScriptTable(db, t.Name));
            foreach (var t in sourceDatabase.Tables)
            {
                string select = "SELECT * FROM [dbo]." + CodeGenerator.Quote(t.Name);
                // The subclass reads the rows itself from the SELECT, so nothing is loaded here.
                if (SubClassWillDoTableData) { SaveTableData(t.Name, null, select); continue; }
                using (var cmd = db.CreateSQLCommand())
                using (var adapter = new SqlDataAdapter(cmd))
                using (var data = new DataTable(t.Name))
                {
                    cmd.CommandText = select;
                    // Fill loads the whole table into memory before the hook sees it.
                    adapter.Fill(data);
                    SaveTableData(t.Name, data, select);
                }
            }
            foreach (var c in sourceDatabase.GetAllNoneDefaultConstraints()) SaveTableConstraisNoneDefault(c.Name, c.ScriptConstraint());
            // Functions and views are merged and saved lowest dependency level first, so each one
            // follows what it references. OrderBy is stable, so on equal levels functions stay
            // ahead of views.
            foreach (var o in sourceDatabase.Functions.Cast<DatabaseObject>().Concat(sourceDatabase.Views).OrderBy(x => x.DependencyLevel))
            {
                var code = Definition(db, o.Name);
                if (o is View) SaveView(o.Name, code); else SaveFunction(o.Name, code);
            }
            foreach (var t in sourceDatabase.GetAllTriggers()) SaveTrigger(t.Name, Definition(db, t.Name));
            // Default constraints come last, after every other object is saved.
            foreach (var c in sourceDatabase.GetAllDefaultConstraints()) SaveTableConstraisDefault(c.Name, c.ScriptConstraint());
            log.Info("Migration scan written");
        }

        static string Definition(DatabaseHelper db, string name)
        {
            using (var cmd = db.CreateSQLCommand())
            {
                cmd.CommandText = "SELECT OBJECT_DEFINITION(OBJECT_ID(@name))";
                cmd.Parameters.AddWithValue("@name", name);
                // OBJECT_DEFINITION returns NULL for an unknown name, and the cast then gives
                // null.
                return cmd.ExecuteScalar() as string;
            }
        }

        static string ColumnType(string type, object length, object precision, object scale)
        {
            switch (type.ToLowerInvariant())
            {
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    // A max_length of -1 means max, e.g. varchar with -1 becomes varchar(max).
                    int len = Convert.ToInt32(length);
                    return type + "(" + (len < 0 ? "max" : len.ToString()) + ")";
                case "decimal": case "numeric":
                    // E.g. decimal with precision 18 and scale 2 becomes decimal(18, 2).
                    return string.Format("{0}({1}, {2})", type, precision, scale);
                default:
                    return type;
            }
        }

        /// <summary>CREATE TABLE from the column catalog, with identity and nullability.</summary>
        static string ScriptTable(DatabaseHelper db, string name)
        {
            var cols = new List<string>();
            using (var cmd = db.CreateSQLCommand())
            {
                cmd.CommandText = @"SELECT c.name, t.name, c.max_length, c.precision, c.scale, c.is_nullable, c.is_identity,
                    IDENT_SEED(OBJECT_NAME(c.object_id)), IDENT_INCR(OBJECT_NAME(c.object_id))
                    FROM sys.columns c INNER JOIN sys.types t ON t.user_type_id = c.user_type_id
                    WHERE c.object_id = OBJECT_ID(@name) ORDER BY c.column_id";
                cmd.Parameters.AddWithValue("@name", name);
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        string type = rd.GetString(1);
                        object len = rd[2];
                        // nchar and nvarchar lengths are stored in bytes, so they are halved to
                        // characters: 100 becomes nvarchar(50). The -1 for max is left as it is.
                        if (type.StartsWith("n", StringComparison.OrdinalIgnoreCase) && (type.EndsWith("char", StringComparison.OrdinalIgnoreCase)) && Convert.ToInt32(len) > 0) len = Convert.ToInt32(len) / 2;
                        // A column is written as, e.g., [Id] int IDENTITY(1, 1) NOT NULL. The seed
                        // and increment come from the table's identity.
                        cols.Add(string.Format("{0} {1}{2} {3}", CodeGenerator.Quote(rd.GetString(0)), ColumnType(type, len, rd[3], rd[4]),
                            Convert.ToBoolean(rd[6]) ? string.Format(" IDENTITY({0}, {1})", rd[7], rd[8]) : "", Convert.ToBoolean(rd[5]) ? "NULL" : "NOT NULL"));
                    }
            }
            return string.Format("CREATE TABLE [dbo].{0} (\n    {1}\n)", CodeGenerator.Quote(name), string.Join(",\n    ", cols));
        }

        /// <summary>CREATE TYPE for a table type or an alias type.</summary>
        static string ScriptType(DatabaseHelper db, string name)
        {
            using (var cmd = db.CreateSQLCommand())
            {
                // b is the underlying system type. tt is non-null only for a table type.
                cmd.CommandText = @"SELECT tt.type_table_object_id, b.name, t.max_length, t.precision, t.scale, t.is_nullable
                    FROM sys.types t INNER JOIN sys.types b ON b.user_type_id = t.system_type_id
                    LEFT JOIN sys.table_types tt ON tt.user_type_id = t.user_type_id WHERE t.name = @name AND t.is_user_defined = 1";
                cmd.Parameters.AddWithValue("@name", name);
                using (var rd = cmd.ExecuteReader())
                {
                    // An unknown or non-user type yields null.
                    if (!rd.Read()) return null;
                    // An alias type returns here. A table type falls through to the column query.
                    if (rd.IsDBNull(0))
                        return string.Format("CREATE TYPE [dbo].{0} FROM {1} {2}", CodeGenerator.Quote(name), ColumnType(rd.GetString(1), rd[2], rd[3], rd[4]), Convert.ToBoolean(rd[5]) ? "NULL" : "NOT NULL");
                }
            }
            using (var cmd = db.CreateSQLCommand())
            {
                // Lists the table type's columns in declared order.
                cmd.CommandText = @"SELECT c.name, t.name, c.max_length, c.precision, c.scale, c.is_nullable FROM sys.table_types tt
                    INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id INNER JOIN sys.types t ON t.user_type_id = c.user_type_id
                    WHERE tt.name = @name ORDER BY c.column_id";
                cmd.Parameters.AddWithValue("@name", name);
                var cols = new List<string>();
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read())
                        cols.Add(string.Format("{0} {1} {2}", CodeGenerator.Quote(rd.GetString(0)), ColumnType(rd.GetString(1), rd[2], rd[3], rd[4]), Convert.ToBoolean(rd[5]) ? "NULL" : "NOT NULL"));
                return string.Format("CREATE TYPE [dbo].{0} AS TABLE (\n    {1}\n)", CodeGenerator.Quote(name), string.Join(",\n    ", cols));
            }
        }

        /// <summary>
        /// Each hook does nothing here. Overrides receive objects in the order StartMigration calls
        /// them.
        /// </summary>
        protected virtual void SaveUserDefinedTableType(String name, String sqlCode) { }
        protected virtual void SaveTable(String name, String sqlCode) { }
        protected virtual void SaveTableData(String name, DataTable table, String sqlCode) { }
        protected virtual void SaveTableConstraisNoneDefault(String name, String sqlCode) { }
        protected virtual void SaveFunction(String name, String sqlCode) { }
        protected virtual void SaveView(String name, String sqlCode) { }
        protected virtual void SaveTrigger(String name, String sqlCode) { }
        protected virtual void SaveTableConstraisDefault(String name, String sqlCode) { }
    }
}
