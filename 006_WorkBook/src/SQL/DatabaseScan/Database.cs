/*
 * Builds an in-memory model of a SQL Server database schema: tables, views, functions and
 * procedures, triggers, user-defined types, index-based and other constraints, and the
 * dependencies between objects. Objects come either from a DBML file, kept only when they exist in
 * the database, or from the catalog views, and most candidate names pass through the BeforeItemAdd
 * event, which can veto them. LoadDatabaseObjectsFromDatabase runs its steps in a fixed order:
 * objects, then triggers, then columns, then constraints, because triggers need their parent
 * tables and constraint loaders look up already loaded columns. Dependency loading then walks
 * referenced objects recursively and adds any new ones to the shared lists under locks. The
 * ordering methods then group views and functions into DependencyLevel values so that an object is
 * placed after the objects it depends on, with cycles collapsed into one level.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;

namespace WorkBook.SQL.DatabaseScan
{
    /// <summary>
    /// Holds the loaded schema. The four lists start empty in the constructor and are filled by the
    /// Load methods, which also append to them from parallel threads while resolving dependencies.
    /// </summary>
    public class Database : DatabaseObject
    {
        /// <summary>
        /// Reads through to the helper, so assigning a different Connection changes this value too.
        /// </summary>
        public string ConnectionString { get { return Connection.SqlConnectionString; } }

        /// <summary>
        /// The single helper every command in this class is created from; the parallel loaders all
        /// share it.
        /// </summary>
        public DatabaseHelper Connection { get; set; }

        public List<Table> Tables { get; set; }

        public List<Function> Functions { get; set; }

        public List<View> Views { get; set; }

        public List<UserDefinedType> UserDefinedTypes { get; set; }

        private ILog log = LogManager.GetLogger(typeof(Database));

        /// <summary>
        /// Set once in the constructor; when false, LoadDependenciesForObject skips the
        /// sp_MSdependencies query and relies on the other two sources.
        /// </summary>
        private bool sp_MSdependencies = false;

        /// <summary>
        /// Set once in the constructor; when false, the third, TRY/CATCH-wrapped dependency query
        /// is not run.
        /// </summary>
        private bool dm_sql_referenced_entities = false;

        /// <summary>
        /// Raised with each candidate name before an object is added; a handler returning false
        /// excludes that name. The constraint and dependency loaders raise it from parallel
        /// threads, so handlers can be called concurrently.
        /// </summary>
        public event ItemAddHandler BeforeItemAdd;

        public delegate bool ItemAddHandler(Object sender, string name);
        /// <summary>
        /// Returns true when nobody is subscribed. With several handlers, a multicast delegate
        /// returns only the last handler's result, so an earlier handler's false is overridden.
        /// </summary>
        bool OnBeforeItemAdd(string name)
        {
            if (BeforeItemAdd != null)
            {
                return BeforeItemAdd(this, name);
            }
            return true;
        }

        /// <summary>
        /// Creates the helper and queries the database immediately for two dependency sources, so
        /// the connection string must reach a live database at construction time.
        /// </summary>
        public Database(string connectionString)
        {
            Tables = new List<Table>();
            Functions = new List<Function>();
            Views = new List<View>();
            UserDefinedTypes = new List<UserDefinedType>();
            Connection = new DatabaseHelper(connectionString);
            this.sp_MSdependencies = SQLObjectExist("sp_MSdependencies");
            this.dm_sql_referenced_entities = SQLObjectExist("sys.dm_sql_referenced_entities");

            if (!sp_MSdependencies) log.WarnFormat("The dependancy object \"sp_MSdependencies\" does not EXIST!");
            if (!dm_sql_referenced_entities) log.WarnFormat("The dependancy object \"dm_sql_referenced_entities\" does not EXIST!");
        }

        /// <summary>
        /// One row per primary-key column of a user table, ordered by key_ordinal and exposed as
        /// Order. The loader reads the TableName, KeyName, ColumnName, Order, Filter and Include
        /// aliases by name and unboxes Order as a byte because key_ordinal is tinyint.
        /// </summary>
        const string SQLPrimaryKeys = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], key_ordinal AS [Order], ind.filter_definition AS Filter, indcol.is_included_column as [Include]
                                                FROM sys.indexes AS ind
                                                INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                                INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                                INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                                WHERE is_primary_key = 1 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'
                                                ORDER BY key_ordinal";

        /// <summary>
        /// Unique indexes that are not primary keys, including the ones that back UNIQUE
        /// constraints; is_unique_constraint is exposed as [Constraint] and becomes NotIndex. Order
        /// here is index_column_id, which is an int, unlike the primary-key query.
        /// </summary>
        const string SQLUnique = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], ind.filter_definition AS Filter, indcol.index_column_id as [Order], indcol.is_included_column as [Include], ind.is_unique_constraint AS [Constraint]
                                           FROM sys.indexes AS ind
                                           INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                           INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                           INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                           WHERE is_unique = 1 AND is_primary_key = 0 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'";

        /// <summary>
        /// Every non-unique index on a user table that is not a primary key, one row per key or
        /// included column, with the same column aliases as SQLUnique except [Constraint].
        /// </summary>
        const string SQLNonClustred = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], ind.filter_definition AS Filter, indcol.index_column_id as [Order], indcol.is_included_column as [Include]
                                                FROM sys.indexes AS ind
                                                INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                                INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                                INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                                WHERE is_unique = 0 AND is_primary_key = 0 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'";

        /// <summary>
        /// One row per default constraint, naming its table and column and giving the default
        /// expression as VALUE. It has no is_ms_shipped or table-type filter, so the loader drops
        /// rows whose table is not in Tables.
        /// </summary>
        const string SQLDefault = @"SELECT OBJECT_NAME(parent_object_id) AS TableName, 
                                            sys.columns.name AS ColumnName, 
                                            sys.default_constraints.name AS KeyName, 
                                            [definition] AS VALUE
                                            FROM sys.default_constraints
                                            INNER JOIN sys.columns ON sys.default_constraints.parent_object_id = sys.columns.object_id AND sys.default_constraints.parent_column_id = sys.columns.column_id";
        /// <summary>
        /// The alias Defintion is spelled exactly as LoadCheckConstraints reads it; the two must
        /// stay identical or the column lookup throws.
        /// </summary>
        const string SQLCheckConstraints = @"SELECT cc.name as Name, t.name as TableName, cc.definition as Defintion
                                                     FROM sys.check_constraints AS cc
                                                     INNER JOIN sys.tables AS t ON t.object_id = cc.parent_object_id";

        /// <summary>
        /// Adds tables, views and functions named in a DBML file. Each Table and Function element
        /// must pass the BeforeItemAdd filter and name an object that OBJECT_ID resolves; elements
        /// failing either check are skipped without a log entry. Columns are loaded in TableAdd,
        /// but no triggers or constraints are loaded on this path.
        /// </summary>
        public void LoadDatabaseObjectsFromDBML(string filename)
        {
            log.InfoFormat("Loading database objects from: {0}", filename);
            var doc = new XmlDocument();
            doc.Load(filename);

            // Table elements can stand for a table or a view; TableAdd decides which from
            // sys.objects.
            var nodeList = doc.GetElementsByTagName("Table");
            foreach (XmlNode node in nodeList)
                if (OnBeforeItemAdd(GetNameFromDBML(node)))
                    if (SQLObjectExist(GetNameFromDBML(node)))
                        TableAdd(node);


            var functionNodes = doc.GetElementsByTagName("Function");
            foreach (XmlNode node in functionNodes)
                if (OnBeforeItemAdd(GetNameFromDBML(node)))
                    if (SQLObjectExist(GetNameFromDBML(node)))
                        FunctionAdd(node);
        }

        /// <summary>
        /// Adds the table or view named by a DBML node, or reloads the columns of one already
        /// present. The lookup spans both lists, so a view named in a Table element is matched too,
        /// and SingleOrDefault throws if the name occurs more than once.
        /// </summary>
        void TableAdd(XmlNode xmlNode)
        {
            var name = DatabaseObject.GetNameFromDBML(xmlNode).Trim();
            if (string.IsNullOrEmpty(name)) return;

            // Union and the assignment of a View to t below both require View to derive from
            // Table.
            var t = Tables.Union(Views).AsParallel().SingleOrDefault(x => x.Name == name);
            if (t == null)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    object type;
                    using (var command = Connection.CreateSQLCommand())
                    {
                        command.CommandText = "SELECT [type] FROM sys.objects WHERE [name] = @name";
                        command.Parameters.AddWithValue("@name", name);
                        type = command.ExecuteScalar(); // U and V
                    }

                    // ExecuteScalar gives null when no row matches; casting null to string is
                    // allowed, so IsNullOrEmpty catches that case without an exception.
                    if (string.IsNullOrEmpty((string)type)) return; // return if view or table doens't exist

                    // sys.objects.type is char(2), so a table comes back as "U " with a trailing
                    // space; this Trim is what lets the comparisons with "U" and "V" match.
                    type = ((string)type).Trim();

                    // Any other type, such as a procedure, falls through both branches and adds
                    // nothing.
                    if ((string)type == "U")
                    {
                        t = new Table() { Name = name };
                        t.DependencyLevel = 0;
                        t.LoadColumns(Connection);
                        Tables.Add(t);
                        log.InfoFormat("Added table: {0}", t.Name);
                    }
                    if ((string)type == "V")
                    {
                        t = new View() { Name = name };
                        t.LoadColumns(Connection);
                        t.DependencyLevel = 0;
                        Views.Add(t as View);
                        log.InfoFormat("Added view: {0}", t.Name);
                    }


                }
            }
            else
            {
                // An entry already present keeps its DependencyLevel and triggers; only its
                // columns are loaded again.
                t.LoadColumns(Connection);
            }
        }

        /// <summary>
        /// Adds a function or procedure named in a DBML node, skipping names already in Functions.
        /// Its Type is read from sys.objects by name and is an empty string when no object matches.
        /// </summary>
        void FunctionAdd(XmlNode xmlNode)
        {
            var name = DatabaseObject.GetNameFromDBML(xmlNode).Trim();
            if (string.IsNullOrEmpty(name)) return;

            var f = Functions.AsParallel().SingleOrDefault(x => x.Name == name);
            if (f == null)
            {
                Functions.Add(new Function() { Name = name, DependencyLevel = 0, Type = GetDatabaseObjectType(name) });
                log.InfoFormat("Added function: {0}", name);
            }
        }

        /// <summary>
        /// Loads the full schema from the catalog views. The order of calls matters: triggers
        /// attach to tables and views found by the first query, and columns must be loaded before
        /// the constraint loaders, which look columns up with Single and throw when a column is
        /// missing.
        /// </summary>
        public void LoadDatabaseObjectsFromDatabase()
        {
            using (SqlCommand command = Connection.CreateSQLCommand())
            {
                // Only user objects of these six types are read; FN, P, TF and IF all fall to the
                // default branch and become Function entries carrying their trimmed type code.
                command.CommandText = "SELECT name, type FROM sys.objects WHERE is_ms_shipped = 0 AND type IN ('U', 'V', 'FN', 'P', 'TF', 'IF')";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var name = reader.GetString(0).Trim();
                        if (OnBeforeItemAdd(name))
                            switch (reader.GetString(1).Trim())
                            {
                                case "U":
                                    Tables.Add(new Table() { Name = name, DependencyLevel = 0 });
                                    log.InfoFormat("Added table: {0}", name);
                                    break;
                                case "V":
                                    Views.Add(new View() { Name = name, DependencyLevel = 0 });
                                    log.InfoFormat("Added view: {0}", name);
                                    break;
                                default:
                                    Functions.Add(new Function() { Name = name, Type = reader.GetString(1).Trim(), DependencyLevel = 0 });
                                    log.InfoFormat("Added function: {0}", name);
                                    break;
                            }
                    }
                }

                //Types
                command.CommandText = "SELECT name FROM sys.types WHERE is_user_defined = 1";
                // The same command is reused for the types query; this works because the first
                // reader has been disposed before the second ExecuteReader runs.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Type names are filtered and stored untrimmed, unlike the object names
                        // above.
                        if (OnBeforeItemAdd(reader.GetString(0)))
                            UserDefinedTypes.Add(new UserDefinedType() { Name = reader.GetString(0) });
                    }
                }
            }

            LoadTriggers();

            // Columns for all tables, then all views, load concurrently through the shared
            // Connection; both runs finish before the constraint loaders start.
            Tables.AsParallel().ForAll(x => x.LoadColumns(Connection));
            Views.AsParallel().ForAll(x => x.LoadColumns(Connection));
            LoadPrimaryKeyConstraints();
            LoadUniqueConstraints();
            LoadNonClustredConstraints();
            LoadDefaultsConstraints();
            LoadCheckConstraints();
        }

        /// <summary>
        /// Adds stored procedures listed in the dbo.Rep table that match the query's filters, as
        /// Function entries of type P. Each name costs one existence query, and names already in
        /// Functions are skipped. These names do not pass through BeforeItemAdd.
        /// </summary>
        public void LoadWorkBookReportStoredProcedures()
        {
            List<string> list = new List<string>();

            using (SqlCommand command = Connection.CreateSQLCommand())
            {
                command.CommandText = "SELECT DISTINCT RepStoredProcedure FROM dbo.Rep WHERE RepStoredProcedure IS NOT NULL AND IsPublic = 1 AND IsActive = 1 AND ReportEngine IN (3,1)";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }

            // Names that OBJECT_ID cannot resolve are dropped here.
            List<string> temp = list.Where(f => SQLObjectExist(f) == true).ToList();

            // The lookup compares the trimmed candidate with stored names, but the entry added
            // below keeps the name as read.
            foreach (var item in temp.Where(x => Functions.SingleOrDefault(y => y.Name == x.Trim()) == null))
            {
                Functions.Add(new Function() { Name = item, Type = "P", DependencyLevel = 0 });
            }
        }

        /// <summary>
        /// Loads all of the triggers in the database and links them to the tables
        /// </summary>
        /// <returns> Returns the numer of triggers that was loaded </returns>
        public int LoadTriggers()
        {
            // Reads triggers from the sysobjects view; OBJECT_NAME(parent_obj) gives the owning
            // table or view. A trigger whose parent is in neither Tables nor Views is skipped and
            // not counted.
            var triggerCount = 0;
            using (SqlCommand command = Connection.CreateSQLCommand())
            {
                command.CommandText = @"SELECT OBJECT_NAME(parent_obj) AS TableName, OBJECT_NAME(id) AS TriggerName, id AS TriggerId FROM sysobjects WHERE OBJECTPROPERTY(id, 'IsTrigger') =1 ";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The parent is matched by exact, case-sensitive name; SingleOrDefault
                        // throws if the name appears in both lists.
                        var table = Tables.Union(Views).SingleOrDefault(x => x.Name == reader["TableName"] as string);
                        if (table != null)
                        {
                            // The filter sees the trimmed trigger name, while the stored Name is
                            // the untrimmed value.
                            if (OnBeforeItemAdd((reader["TriggerName"] as string).Trim()))
                            {
                                // TriggerId is unboxed as int, matching the type of the sysobjects
                                // id column.
                                var trigger = new Trigger() { Name = (string)reader["TriggerName"], ObjectId = (int)reader["TriggerId"], DependencyLevel = 0, ParentTable = table };
                                table.Triggers.Add(trigger);
                                log.InfoFormat("Added trigger: {0}", trigger.Name);
                                triggerCount++;
                            }
                        }
                    }
                }
            }

            return triggerCount;
        }

        /// <summary>
        /// Builds PrimaryKeyConstraint objects from SQLPrimaryKeys. Rows are grouped by table, the
        /// groups run in parallel, and each group is walked serially by Order, so key columns are
        /// appended in key order. For example rows (T, PK_T, B, Order 2) and (T, PK_T, A, Order 1)
        /// yield one constraint whose Columns are A then B.
        /// </summary>
        public void LoadPrimaryKeyConstraints()
        {
            using (var command = Connection.CreateSQLCommand())
            {
                command.CommandText = SQLPrimaryKeys;
                using (var adapter = new SqlDataAdapter(command))
                {
                    using (DataTable dtTemp = new DataTable())
                    {
                        adapter.Fill(dtTemp);

                        // Grouping keeps all rows of a table on one worker, so the column lists of
                        // a constraint are never appended to from two threads in mixed order.
                        dtTemp.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows =>
                        {
                            foreach (DataRow row in tableRows.OrderBy(x => (byte)x["Order"]))
                            {
                                var tableName = (string)row["TableName"];
                                var columnName = (string)row["ColumnName"];
                                var keyName = (string)row["KeyName"];
                                // A NULL filter_definition arrives as DBNull, whose ToString is an
                                // empty string, so an unfiltered key gets FilterDefinition "".
                                var filter = (row["Filter"]).ToString();
                                var include = (bool)row["Include"];
                                // The filter is asked with the table name once per row, so vetoing
                                // a table drops all of its keys.
                                if (OnBeforeItemAdd(tableName))
                                {
                                    // Only Tables is searched; keys on tables that were not loaded
                                    // are dropped.
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null)
                                    {
                                        lock (table.Constraints)
                                        {
                                            // Find-or-create by name: the first row of a key
                                            // creates it and later rows add columns. The cast
                                            // throws if a different kind of constraint on the same
                                            // table already has this name.
                                            var constraint = (PrimaryKeyConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null)
                                            {
                                                constraint = new PrimaryKeyConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filter;
                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added primary key constraint: {0}", keyName);
                                            }

                                            if(include)
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            else
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Works like LoadPrimaryKeyConstraints for unique indexes and UNIQUE constraints. NotIndex
        /// and FilterDefinition are taken from the first row of each key, and included columns go
        /// to Includes rather than Columns.
        /// </summary>
        public void LoadUniqueConstraints()
        {
            using (var command = Connection.CreateSQLCommand())
            {
                command.CommandText = SQLUnique;
                using (var adapter = new SqlDataAdapter(command))
                {
                    using (DataTable dtTemp = new DataTable())
                    {
                        adapter.Fill(dtTemp);

                        dtTemp.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows =>
                        {
                            // Order is index_column_id here, an int, so key and included columns
                            // are visited in their position within the index.
                            foreach (DataRow row in tableRows.OrderBy(x => (int)x["Order"]))
                            {
                                var tableName = (string)row["TableName"];
                                var columnName = (string)row["ColumnName"];
                                var keyName = (string)row["KeyName"];
                                var filter = (row["Filter"]).ToString();
                                var include = (bool)row["Include"];
                                var notIndex = (bool)row["Constraint"];
                                if (OnBeforeItemAdd(tableName))
                                {
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null)
                                    {
                                        lock (table.Constraints)
                                        {
                                            var constraint = (UniqueConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null)
                                            {
                                                constraint = new UniqueConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filter;
                                                constraint.NotIndex = notIndex; 
                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added unique constraint: {0}", keyName);
                                            }

                                            if (include)
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            else
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for NonClustredConstraint objects built from SQLNonClustred. All three
        /// index loaders share one Constraints list per table, so key names must not collide across
        /// kinds or the casts throw.
        /// </summary>
        public void LoadNonClustredConstraints()
        {
            using (var command = Connection.CreateSQLCommand())
            {
                command.CommandText = SQLNonClustred;
                using (var adapter = new SqlDataAdapter(command))
                {
                    using (DataTable dtTemp = new DataTable())
                    {
                        adapter.Fill(dtTemp);

                        dtTemp.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows =>
                        {
                            foreach (DataRow row in tableRows.OrderBy(x => (int)x["Order"]))
                            {
                                var tableName = (string)row["TableName"];
                                var columnName = (string)row["ColumnName"];
                                var keyName = (string)row["KeyName"];
                                var filter = (row["Filter"]).ToString();
                                var include = (bool)row["Include"];
                                if (OnBeforeItemAdd(tableName))
                                {
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null)
                                    {
                                        lock (table.Constraints)
                                        {
                                            var constraint = (NonClustredConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null)
                                            {
                                                constraint = new NonClustredConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filter;
                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added NonClustred constraint: {0}", keyName);
                                            }

                                            if (include)
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            else
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Adds one DefaultConstraint per row with exactly one column. There is no find-by-name
        /// step, so calling this twice adds each default twice. Rows run in parallel without
        /// grouping, and the lock on the table's list keeps concurrent Adds for the same table
        /// apart.
        /// </summary>
        public void LoadDefaultsConstraints()
        {
            using (var command = Connection.CreateSQLCommand())
            {
                command.CommandText = SQLDefault;
                using (var adapter = new SqlDataAdapter(command))
                {
                    using (DataTable dtTemp = new DataTable())
                    {
                        adapter.Fill(dtTemp);

                        dtTemp.Rows.Cast<DataRow>().AsParallel().ForAll((row) => {

                            var tableName = (string)row["TableName"];
                            var columnName = (string)row["ColumnName"];
                            var keyName = (string)row["KeyName"];
                            // VALUE is the definition text exactly as stored by the server.
                            var value = (string)row["VALUE"];
                            if (OnBeforeItemAdd(tableName))
                            {
                                var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                if (table != null)
                                {
                                    lock (table.Constraints)
                                    {
                                        var constraint = new DefaultConstraint();
                                        constraint.Table = table;
                                        constraint.Name = keyName;
                                        constraint.Value = value;
                                        table.Constraints.Add(constraint);
                                        constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                        log.InfoFormat("Added default constraint: {0}", keyName);
                                    }
                                }
                            }
                        });
                    }
                }
            }
         }

        /// <summary>
        /// Adds one CheckConstraint per row holding the check expression text. No columns are
        /// attached because the query returns none, and like defaults, repeated calls add
        /// duplicates.
        /// </summary>
        public void LoadCheckConstraints()
        {
            using (var command = Connection.CreateSQLCommand())
            {
                command.CommandText = SQLCheckConstraints;
                using (var adapter = new SqlDataAdapter(command))
                {
                    using (DataTable dtTemp = new DataTable())
                    {
                        adapter.Fill(dtTemp);

                        dtTemp.Rows.Cast<DataRow>().AsParallel().ForAll((row) => {

                            var tableName = (string)row["TableName"];
                            var keyName = (string)row["Name"];
                            var value = (string)row["Defintion"];
                            if (OnBeforeItemAdd(tableName))
                            {
                                var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                if (table != null)
                                {
                                    lock (table.Constraints)
                                    {
                                        var constraint = new CheckConstraint();
                                        constraint.Table = table;
                                        constraint.Name = keyName;
                                        constraint.Check = value;
                                        table.Constraints.Add(constraint);
                                        log.InfoFormat("Added check constraint: {0}", keyName);
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Loads dependencies for all views, functions and triggers, then orders views and
        /// functions. The ToArray snapshot is taken first because LoadDependenciesForObject adds
        /// newly found views and functions to the same lists during the run; objects added that way
        /// are expanded by that method's own recursion.
        /// </summary>
        public void LoadDependenciesForObjects()
        {
            Views.Cast<DatabaseObject>().Union(Functions).Union(GetAllTriggers()).ToArray().AsParallel().ForAll(x => LoadDependenciesForObject(x)); //gets all dependancys

            OrderDependanciesForInlineFunctionsAndViews();

            // Set only after ordering, so later calls to either ordering method skip their own
            // dependency loading.
            hasLoadedDependancisForAllObjects = true;
        }

        bool hasLoadedDependancisForAllObjects = false;

        /// <summary>
        /// Appends the objects item depends on to item.Dependancys from up to three sources:
        /// sp_MSdependencies, sys.sql_expression_dependencies and sys.dm_sql_referenced_entities,
        /// the first and last only when the constructor found them. A referenced name not yet known
        /// is created and added to the shared list under that list's lock. New views and functions
        /// then have their own dependencies loaded, and since only objects created in this call
        /// recurse, each is expanded once by this recursion.
        /// </summary>
        public void LoadDependenciesForObject(DatabaseObject item)
        {
            log.InfoFormat("Loading dependancies for: {0}", item.Name);

            // Holds only objects created during this call; it drives the column loading and
            // recursion at the end.
            List<DatabaseObject> newObjects = new List<DatabaseObject>();

            using (var command = Connection.CreateSQLCommand())
            {
                // One parameter serves all three queries, since it is added before any CommandText
                // is set.
                command.Parameters.AddWithValue("@name", item.Name);

                if (sp_MSdependencies)
                {
                    command.CommandText = "EXEC sp_MSdependencies @Name, NULL, 1053183";

                    using (var reader = command.ExecuteReader())
                    {
                        // The procedure can return several result sets; each is classified by the
                        // name of its second column, and sets matching neither name are passed
                        // over without reading.
                        do
                        {
                            string secondColumnName = reader.GetName(1);

                            if (secondColumnName.Equals("oUDDTName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // In this result set the second column holds a user-defined type
                                // name; matching against existing types ignores case.
                                while (reader.Read())
                                {
                                    string objName = reader.GetString(1).Trim();
                                    if (OnBeforeItemAdd(objName))
                                    {
                                        lock (UserDefinedTypes)
                                        {
                                            UserDefinedType DependentObj = UserDefinedTypes.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if (DependentObj == null)
                                            {
                                                DependentObj = new UserDefinedType() { Name = objName };
                                                UserDefinedTypes.Add(DependentObj);
                                                newObjects.Add(DependentObj);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (secondColumnName.Equals("oObjName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                while (reader.Read())
                                {
                                    // The numeric code in the first column chooses the list: 1 and
                                    // 16 go to Functions, 4 to Views, 8 to Tables, and any other
                                    // code throws, which ends the whole load unless a caller
                                    // catches it.
                                    int id = reader.GetInt32(0);
                                    string objName = reader.GetString(1);
                                    DatabaseObject DependentObj = null;

                                    // A vetoed name leaves DependentObj null, so nothing is
                                    // recorded for it.
                                    if (OnBeforeItemAdd(objName))
                                    {

                                        switch (id)
                                        {
                                            case 1:
                                            case 16:
                                                lock (Functions)
                                                {
                                                    DependentObj = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));

                                                    if (DependentObj == null)
                                                    {
                                                        // The Type of a function created here comes from a
                                                        // separate sys.objects query, so it is the raw,
                                                        // untrimmed code or empty.
                                                        DependentObj = new Function() { Name = objName, Type = GetDatabaseObjectType(objName) };
                                                        Functions.Add(DependentObj as Function);
                                                        newObjects.Add(DependentObj);
                                                    }
                                                }
                                                break;
                                            case 4:
                                                lock (Views)
                                                {
                                                    DependentObj = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                                    if (DependentObj == null)
                                                    {
                                                        DependentObj = new View() { Name = objName };
                                                        Views.Add(DependentObj as View);
                                                        newObjects.Add(DependentObj);
                                                    }
                                                }
                                                break;
                                            case 8:
                                                lock (Tables)
                                                {
                                                    DependentObj = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));

                                                    if (DependentObj == null)
                                                    {
                                                        DependentObj = new Table() { Name = objName };
                                                        Tables.Add(DependentObj as Table);
                                                        newObjects.Add(DependentObj);
                                                    }
                                                }
                                                break;
                                            default:
                                                throw new NotImplementedException(string.Format("Not implemented type id: {0}", id));
                                        }
                                    }

                                    if (DependentObj != null)
                                    {
                                        item.Dependancys.Add(DependentObj);
                                    }
                                }
                            }
                        } while (reader.NextResult());
                    }
                }

                // Runs whether or not sp_MSdependencies exists. The referencing object is matched
                // by name alone, so same-named objects in different schemas all contribute.
                command.CommandText = @"SELECT DISTINCT referenced_entity_name AS Name, N.type AS Type
                                    FROM sys.all_objects as O 
                                    INNER JOIN sys.sql_expression_dependencies as SED 
                                    ON O.OBJECT_ID=SED.REFERENCING_ID 
                                    INNER JOIN sys.all_objects AS N
                                    ON N.object_id = SED.referenced_id
                                    WHERE O.name = @name";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string objName = reader.GetString(0).Trim();
                        string objType = reader.GetString(1).Trim();
                        DatabaseObject DependentObj = null;
                        if (OnBeforeItemAdd(objName))
                        {
                            // Only U, V, P, TF and FN are handled; any other referenced type on a
                            // name that passed the filter, IF included, throws
                            // NotImplementedException.
                            switch (objType)
                            {
                                case "U":
                                    lock (Tables)
                                    {
                                        DependentObj = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                        if (DependentObj == null)
                                        {
                                            DependentObj = new Table() { Name = objName };
                                            Tables.Add(DependentObj as Table);
                                            newObjects.Add(DependentObj);
                                        }
                                    }
                                    break;
                                case "V":
                                    lock (Views)
                                    {
                                        DependentObj = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                        if (DependentObj == null)
                                        {
                                            DependentObj = new View() { Name = objName };
                                            Views.Add((DependentObj as View));
                                            newObjects.Add(DependentObj);
                                        }
                                    }
                                    break;
                                case "P":
                                case "TF":
                                case "FN":
                                    lock (Functions)
                                    {
                                        DependentObj = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));

                                        if (DependentObj == null)
                                        {
                                            DependentObj = new Function() { Name = objName, Type = objType };
                                            Functions.Add((DependentObj as Function));
                                            newObjects.Add(DependentObj);
                                        }
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                        }

                        if (DependentObj != null)
                        {
                            item.Dependancys.Add(DependentObj);
                        }
                    }
                }

                if (dm_sql_referenced_entities)
                {
                    // The TRY/CATCH makes the batch return no rows when the function raises an
                    // error, instead of failing ExecuteReader. The name is qualified with the dbo
                    // schema, and each referenced name is joined back to sys.objects for its type.
                    command.CommandText = @"BEGIN TRY
	                                                      SELECT referenced_entity_name, type FROM sys.dm_sql_referenced_entities(N'dbo.' + @name,'OBJECT')
	                                                      INNER JOIN sys.objects ON object_id = OBJECT_ID(referenced_entity_name)
                                                          END TRY
                                                          BEGIN CATCH
                                                          END CATCH";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string objName = reader.GetString(0).Trim();
                            string objType = reader.GetString(1).Trim();
                            DatabaseObject DependentObj = null;
                            if (OnBeforeItemAdd(objName))
                            {
                                // Same dispatch as the previous query, with the same types handled
                                // and the same exception for others.
                                switch (objType)
                                {
                                    case "U":
                                        lock (Tables)
                                        {
                                            DependentObj = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if (DependentObj == null)
                                            {
                                                DependentObj = new Table() { Name = objName };
                                                Tables.Add(DependentObj as Table);
                                                newObjects.Add(DependentObj);
                                            }
                                        }
                                        break;
                                    case "V":
                                        lock (Views)
                                        {
                                            DependentObj = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if (DependentObj == null)
                                            {
                                                DependentObj = new View() { Name = objName };
                                                Views.Add(DependentObj as View);
                                                newObjects.Add(DependentObj);
                                            }
                                        }
                                        break;
                                    case "P":
                                    case "TF":
                                    case "FN":
                                        lock (Functions)
                                        {
                                            DependentObj = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));

                                            if (DependentObj == null)
                                            {
                                                DependentObj = new Function() { Name = objName, Type = objType };
                                                Functions.Add(DependentObj as Function);
                                                newObjects.Add(DependentObj);
                                            }
                                        }
                                        break;
                                    default:
                                        throw new NotImplementedException();
                                }
                            }

                            if (DependentObj != null)
                            {
                                item.Dependancys.Add(DependentObj);
                            }
                        }
                    }
                }
            }

            // Placeholder {1} receives the total number of dependencies and {0} the number newly
            // created.
            log.InfoFormat("Found Totalt: {1}, New: {0}", newObjects.Count, item.Dependancys.Count);

            // New tables and views get their columns loaded; casting a View to Table works because
            // View derives from Table.
            newObjects.Where(x => x is Table || x is View).ToList().ForEach(x => (x as Table).LoadColumns(Connection));
            // The exact runtime type is compared, so new views and functions are expanded while
            // new tables and user-defined types are not. This recursion runs serially on the
            // current thread.
            newObjects.Where(x => x.GetType() != typeof(Table) && x.GetType() != typeof(UserDefinedType)).ToList().ForEach(x => LoadDependenciesForObject(x));
        }

        /// <summary>
        /// Assigns DependencyLevel to views only, counting only dependencies on other views. Each
        /// pass gives the current level to every remaining view none of whose view dependencies is
        /// still unplaced. For example if V1 uses V2 and V2 uses no view, V2 gets level 0 and V1
        /// gets level 1.
        /// </summary>
        public void OrderViewDependencies()
        {
            if (!hasLoadedDependancisForAllObjects)
                Views.ToArray().AsParallel().ForAll(x => LoadDependenciesForObject(x));

            List<View> sortRemaning = Views.ToList();

            int depLevel = 0;

            while (sortRemaning.Count > 0)
            {
                log.InfoFormat("Sort view dependancy level: {0}", depLevel);

                List<View> processing = new List<View>();

                foreach (var dbObject in sortRemaning.ToArray())
                {
                    bool isFree = true;
                    // Contains uses the list's equality, so a dependency blocks a view only while
                    // that same object is still in sortRemaning.
                    foreach (var dependant in dbObject.Dependancys.Where(x => x.GetType() == typeof(View)))
                        if (sortRemaning.Contains(dependant))
                            isFree = false;

                    if (isFree)
                    {
                        dbObject.DependencyLevel = depLevel;
                        processing.Add(dbObject);

                        log.DebugFormat("Added: {0} To dep level: {1}", dbObject.Name, depLevel);
                    }
                }

                // Removal happens after the pass, so a view placed in this pass does not free
                // others within the same level.
                processing.ForEach(x => sortRemaning.Remove(x));

                depLevel++;
            }
        }

        /// <summary>
        /// Assigns levels to views and all functions together, counting dependencies on views or
        /// functions. Objects placed in one pass share a level; for example with function F using
        /// no other object, view A using F and view B using A, F gets 0, A gets 1 and B gets 2.
        /// Without a prior full load, only views and IF functions have their dependencies loaded
        /// here.
        /// </summary>
        public void OrderDependanciesForInlineFunctionsAndViews()
        {
            if (!hasLoadedDependancisForAllObjects)
            {
                Views.AsParallel().ForAll(x => LoadDependenciesForObject(x));

                Functions.Where(x => x.Type.Equals("IF", StringComparison.InvariantCultureIgnoreCase)).AsParallel().ForAll(x => LoadDependenciesForObject(x));
            }

            List<DatabaseObject> sortRemaning = new List<DatabaseObject>();
            // Every function is included, whatever its Type, so procedures and table-valued
            // functions receive levels too.
            sortRemaning.AddRange(Views);
            sortRemaning.AddRange(Functions);

            int depLevel = 0;

            while (sortRemaning.Count > 0)
            {
                log.InfoFormat("Sort database object dependancy level: {0}", depLevel);

                List<DatabaseObject> processing = new List<DatabaseObject>();

                foreach (var dbObject in sortRemaning.ToArray())
                {
                    bool isFree = true;
                    foreach (var dependant in dbObject.Dependancys.Where(x => (x.GetType() == typeof(View) || x.GetType() == typeof(Function)) && x.Name != dbObject.Name)) //recursive check to self if no return object exist
                        if (sortRemaning.Contains(dependant))
                            isFree = false;

                    if (isFree)
                    {
                        dbObject.DependencyLevel = depLevel;
                        processing.Add(dbObject);

                        log.DebugFormat("Added: {0} To dep level: {1}", dbObject.Name, depLevel);
                    }
                }

                // When a pass frees nothing, every remaining object waits on another remaining
                // one; all of them get the current level and are logged, so each pass removes at
                // least one object and the loop ends.
                if (processing.Count == 0)
                {
                    log.Warn("Found circular dependencies");
                    foreach (var remainingObject in sortRemaning)
                    {
                        log.WarnFormat("Circular dependacies: {0}", remainingObject.Name);
                        remainingObject.DependencyLevel = depLevel;
                        processing.Add(remainingObject);
                    }
                }

                processing.ForEach(x => sortRemaning.Remove(x));

                depLevel++;
            }
        }

        /// <summary>
        /// The counts reflect the current lists, including objects added while loading
        /// dependencies.
        /// </summary>
        public void LogDatabaseSummary()
        {
            log.InfoFormat("Loaded: {0} tables", Tables.Count);
            log.InfoFormat("Loaded: {0} views", Views.Count);
            log.InfoFormat("Loaded: {0} functions", Functions.Count);
            log.InfoFormat("Loaded: {0} triggers", GetAllTriggers().Count());
            log.InfoFormat("Loaded: {0} user defined types", UserDefinedTypes.Count);
        }

        /// <summary>
        /// Builds a new list on each call from the triggers of both tables and views; adding to the
        /// returned list does not attach a trigger to anything.
        /// </summary>
        public IEnumerable<Trigger> GetAllTriggers()
        {
            List<Trigger> triggers = new List<Trigger>();
            Tables.ForEach(x => triggers.AddRange(x.Triggers));
            Views.ForEach(x => triggers.AddRange(x.Triggers));

            return triggers;
        }

        /// <summary>
        /// Only Tables is searched, so constraints held by views are not returned.
        /// </summary>
        public IEnumerable<Constraint> GetAllConstraints()
        {
            List<Constraint> constraints = new List<Constraint>();
            Tables.ForEach(x => constraints.AddRange(x.Constraints));

            return constraints;
        }

        /// <summary>
        /// Returns the same set as GetAllConstraints minus every DefaultConstraint.
        /// </summary>
        public IEnumerable<Constraint> GetAllNoneDefaultConstraints()
        {
            List<Constraint> constraints = new List<Constraint>();
            Tables.ForEach(x => constraints.AddRange(x.Constraints.Where(y => !(y is DefaultConstraint))));

            return constraints;
        }

        /// <summary>
        /// Returns only DefaultConstraint entries, the complement of GetAllNoneDefaultConstraints.
        /// </summary>
        public IEnumerable<Constraint> GetAllDefaultConstraints()
        {
            List<Constraint> constraints = new List<Constraint>();
            Tables.ForEach(x => constraints.AddRange(x.Constraints.Where(y => (y is DefaultConstraint))));

            return constraints;
        }

        /// <summary>
        /// OBJECT_ID returns NULL for a name it cannot resolve, which ExecuteScalar delivers as
        /// DBNull; a null result is covered as well. The name follows SQL Server resolution rules,
        /// so an unqualified name is looked up in the caller's default schema.
        /// </summary>
        public bool SQLObjectExist(string name)
        {
            using (SqlCommand command = Connection.CreateSQLCommand())
            {
                command.CommandText = "SELECT OBJECT_ID(@name)";
                command.Parameters.AddWithValue("@name", name);
                var value = command.ExecuteScalar();
                return value != null && value != DBNull.Value;
            }
        }

        /// <summary>
        /// Sum of the five collections; triggers are counted through a freshly built GetAllTriggers
        /// list.
        /// </summary>
        public int GetDatabaseObjectCount()
        {
            return Tables.Count + Views.Count + Functions.Count + GetAllTriggers().Count() + UserDefinedTypes.Count;
        }

        /// <summary>
        /// Returns the raw char(2) type code of the first matching object, untrimmed, so
        /// single-letter codes keep a trailing space, for example "P ". The name is matched against
        /// sys.objects without regard to schema.
        /// </summary>
        public string GetDatabaseObjectType(string name)
        {
            using (SqlCommand command = Connection.CreateSQLCommand())
            {
                command.CommandText = "SELECT [type] FROM sys.objects WHERE [name] = @name";
                command.Parameters.AddWithValue("@name", name);
                var value = command.ExecuteScalar();

                // ExecuteScalar gives null when no row matches, and casting null to string is
                // allowed, so an unknown name returns string.Empty.
                if (string.IsNullOrEmpty((string)value))
                    return string.Empty;

                return (string)value;
            }

        }
    }
}
