// Stands in for the System.Data.OleDb provider with the Jet 4.0 engine (Access .mdb/.mde files), which
// Mono lacks: compiled into part 006, these types shadow the framework's. An ".mdb" is an SQLite file
// (Mono.Data.Sqlite); the Access SQL the part sends is translated (positional ? and @name parameters,
// "double-quoted" and #date# literals, DELETE *, TOP n, COUNTER), Access column types (LONG, YESNO,
// DATETIME, MEMO, ...) come back as the CLR types Jet gives. MSysObjects is kept as a real table
// (Name, Type 1 local / 4 ODBC link / 5 query, Flags 8 hidden, Connect, ForeignName), synced with the
// file's tables whenever a command names it or a schema is read; linked tables are rows of Type 4.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Empty = 0, SmallInt = 2, Integer = 3, Single = 4, Double = 5, Currency = 6, Date = 7, BSTR = 8, IDispatch = 9,
        Error = 10, Boolean = 11, Variant = 12, IUnknown = 13, Decimal = 14, TinyInt = 16, UnsignedTinyInt = 17,
        UnsignedSmallInt = 18, UnsignedInt = 19, BigInt = 20, UnsignedBigInt = 21, Filetime = 64, Guid = 72, Binary = 128,
        Char = 129, WChar = 130, Numeric = 131, DBDate = 133, DBTime = 134, DBTimeStamp = 135, PropVariant = 138,
        VarNumeric = 139, VarChar = 200, LongVarChar = 201, VarWChar = 202, LongVarWChar = 203, VarBinary = 204, LongVarBinary = 205
    }

    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Primary_Keys = new Guid("c8b5223c-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception inner = null) : base(message, inner) { }
    }

    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder() { }
        public OleDbConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }
        string Get(string key) { object v; return TryGetValue(key, out v) ? Convert.ToString(v) : string.Empty; }
        public string Provider { get { return Get("Provider"); } set { this["Provider"] = value; } }
        public string DataSource { get { return Get("Data Source"); } set { this["Data Source"] = value; } }
        public string FileName { get { return Get("File Name"); } set { this["File Name"] = value; } }
    }

    public sealed class OleDbConnection : DbConnection
    {
        string connectionString = string.Empty;
        internal SqliteConnection Inner;
        internal OleDbTransaction Tx;

        public OleDbConnection() { }
        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get { return connectionString; } set { connectionString = value ?? string.Empty; } }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return new OleDbConnectionStringBuilder(connectionString).DataSource.Trim(); } }
        public string Provider { get { return new OleDbConnectionStringBuilder(connectionString).Provider; } }
        public override string ServerVersion { get { return "04.00.0000"; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; } }

        public override void Open()
        {
            if (Inner != null) throw new InvalidOperationException("The connection is already open.");
            // The Provider key of the connection string is never read, so any provider name, or
            // none, opens the file. The real OleDbConnection throws ArgumentException when no
            // provider is given and otherwise loads the named provider.
            string path = DataSource;
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            if (path.Length == 0 || !File.Exists(path)) throw new OleDbException(string.Format("Could not find file '{0}'.", path));
            var c = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=30");
            c.Open();
            Inner = c;
        }

        public override void Close()
        {
            if (Inner == null) return;
            if (Tx != null) Tx.Dispose();
            Inner.Dispose();
            Inner = null;
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
        /// <summary>
        /// This body is empty because there is no provider pool here, whereas the real method
        /// releases the pooled provider objects.
        /// </summary>
        public static void ReleaseObjectPool() { }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        public new OleDbTransaction BeginTransaction() { return (OleDbTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted); }
        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) { return (OleDbTransaction)BeginDbTransaction(isolationLevel); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Inner == null) throw new InvalidOperationException("The connection is not open.");
            if (Tx != null) throw new InvalidOperationException("A transaction is already open.");
            return Tx = new OleDbTransaction(this, Inner.BeginTransaction(), isolationLevel);
        }
        public new OleDbCommand CreateCommand() { return new OleDbCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        /// <summary>
        /// MSysObjects is an ordinary table here, so SQL may write it (linked tables are inserted
        /// as Type 4 rows), whereas Jet keeps its system table read-only to user SQL.
        /// </summary>
        internal void SyncCatalog()
        {
            Run("CREATE TABLE IF NOT EXISTS MSysObjects (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT(255) NOT NULL, Type SHORT NOT NULL, " +
                "Flags LONG NOT NULL DEFAULT 0, Connect MEMO, ForeignName TEXT(255), [Database] TEXT(255), DateCreate DATETIME, DateUpdate DATETIME)");
            Run("DELETE FROM MSysObjects WHERE Type IN (1, 5) AND Name NOT IN (SELECT name FROM sqlite_master WHERE type IN ('table', 'view'))");
            Run("INSERT INTO MSysObjects (Name, Type, Flags, DateCreate, DateUpdate) SELECT name, CASE type WHEN 'view' THEN 5 ELSE 1 END, " +
                "CASE WHEN name LIKE 'MSys%' THEN -2147483648 ELSE 0 END, datetime('now', 'localtime'), datetime('now', 'localtime') FROM sqlite_master " +
                "WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT IN (SELECT Name FROM MSysObjects WHERE Type IN (1, 5))");
        }

        void Run(string sql)
        {
            using (var c = new SqliteCommand(sql, Inner)) { if (Tx != null) c.Transaction = Tx.Inner; c.ExecuteNonQuery(); }
        }

        DataTable Query(string sql)
        {
            var t = new DataTable();
            using (var c = new OleDbCommand(sql, this, Tx))
            using (var r = c.ExecuteReader()) t.Load(r);
            return t;
        }

        // Jet's schema rowsets: Tables (TABLE, VIEW, SYSTEM TABLE, PASS-THROUGH for ODBC links), Columns, Primary_Keys.
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (Inner == null) throw new InvalidOperationException("The connection is not open.");
            Func<int, string> restriction = i => restrictions != null && restrictions.Length > i && restrictions[i] != null && !(restrictions[i] is DBNull) ? restrictions[i].ToString() : null;
            SyncCatalog();
            var objects = Query("SELECT Name, Type, Flags, DateCreate, DateUpdate FROM MSysObjects WHERE Type IN (1, 4, 5, 6) ORDER BY Name");
            if (schema == OleDbSchemaGuid.Tables)
            {
                var t = new DataTable("Tables");
                foreach (var n in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE", "DESCRIPTION" }) t.Columns.Add(n, typeof(string));
                t.Columns.Add("TABLE_GUID", typeof(Guid)); t.Columns.Add("TABLE_PROPID", typeof(long));
                t.Columns.Add("DATE_CREATED", typeof(DateTime)); t.Columns.Add("DATE_MODIFIED", typeof(DateTime));
                foreach (DataRow o in objects.Rows)
                {
                    int type = (short)o["Type"];
                    string tableType = type == 5 ? "VIEW" : type == 4 ? "PASS-THROUGH" : type == 6 ? "LINK" : (int)o["Flags"] < 0 ? "SYSTEM TABLE" : "TABLE";
                    string name = (string)o["Name"];
                    if ((restriction(2) != null && !string.Equals(restriction(2), name, StringComparison.OrdinalIgnoreCase)) || (restriction(3) != null && restriction(3) != tableType)) continue;
                    var row = t.NewRow();
                    row["TABLE_NAME"] = name; row["TABLE_TYPE"] = tableType; row["DATE_CREATED"] = o["DateCreate"]; row["DATE_MODIFIED"] = o["DateUpdate"];
                    t.Rows.Add(row);
                }
                return t;
            }
            // Only the Tables, Columns and Primary_Keys rowsets exist in this stub, and any other
            // schema GUID throws. The real provider answers the many other rowsets Jet supports.
            if (schema != OleDbSchemaGuid.Columns && schema != OleDbSchemaGuid.Primary_Keys) throw new ArgumentException("Schema not supported by the stand-in: " + schema);
            bool keys = schema == OleDbSchemaGuid.Primary_Keys;
            var result = new DataTable(keys ? "Primary_Keys" : "Columns");
            foreach (var n in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" }) result.Columns.Add(n, typeof(string));
            if (keys) { result.Columns.Add("ORDINAL", typeof(long)); result.Columns.Add("PK_NAME", typeof(string)); }
            else
            {
                result.Columns.Add("ORDINAL_POSITION", typeof(long)); result.Columns.Add("COLUMN_HASDEFAULT", typeof(bool)); result.Columns.Add("COLUMN_DEFAULT", typeof(string));
                result.Columns.Add("IS_NULLABLE", typeof(bool)); result.Columns.Add("DATA_TYPE", typeof(int)); result.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
                result.Columns.Add("NUMERIC_PRECISION", typeof(int)); result.Columns.Add("NUMERIC_SCALE", typeof(short));
            }
            foreach (DataRow o in objects.Rows)
            {
                string name = (string)o["Name"];
                if ((short)o["Type"] == 4 || (restriction(2) != null && !string.Equals(restriction(2), name, StringComparison.OrdinalIgnoreCase))) continue;
                using (var c = new SqliteCommand("PRAGMA table_info(\"" + name.Replace("\"", "\"\"") + "\")", Inner))
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        string column = r.GetString(1), decl = r.IsDBNull(2) ? string.Empty : r.GetString(2);
                        if (restriction(3) != null && !string.Equals(restriction(3), column, StringComparison.OrdinalIgnoreCase)) continue;
                        var row = result.NewRow();
                        row["TABLE_NAME"] = name; row["COLUMN_NAME"] = column;
                        if (keys)
                        {
                            int pk = Convert.ToInt32(r.GetValue(5));
                            if (pk == 0) continue;
                            // Every key is reported under the fixed name PrimaryKey, whereas Jet
                            // reports the actual name of the key's index.
                            row["ORDINAL"] = pk; row["PK_NAME"] = "PrimaryKey";
                        }
                        else
                        {
                            var type = JetTypes.Of(decl);
                            row["ORDINAL_POSITION"] = Convert.ToInt64(r.GetValue(0)) + 1;
                            row["COLUMN_HASDEFAULT"] = !r.IsDBNull(4); row["COLUMN_DEFAULT"] = r.GetValue(4);
                            row["IS_NULLABLE"] = Convert.ToInt32(r.GetValue(3)) == 0 && Convert.ToInt32(r.GetValue(5)) == 0;
                            row["DATA_TYPE"] = (int)type.OleDbType;
                            if (type.Type == typeof(string)) row["CHARACTER_MAXIMUM_LENGTH"] = type.Size(decl);
                        }
                        result.Rows.Add(row);
                    }
            }
            return result;
        }

        /// <summary>
        /// With no argument this asks for MetaDataCollections, which the switch below does not
        /// know, so it throws ArgumentException. The real connection returns the table of available
        /// collections.
        /// </summary>
        public override DataTable GetSchema() { return GetSchema("MetaDataCollections"); }
        public override DataTable GetSchema(string collectionName) { return GetSchema(collectionName, null); }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            switch ((collectionName ?? string.Empty).ToUpperInvariant())
            {
                case "TABLES": return GetOleDbSchemaTable(OleDbSchemaGuid.Tables, restrictionValues);
                case "COLUMNS": return GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictionValues);
                // Indexes is answered with the primary-key rowset only, so other indexes and
                // unique constraints never appear, unlike the real Indexes collection, which lists
                // every index.
                case "INDEXES": return GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, restrictionValues);
                default: throw new ArgumentException("Schema collection not supported by the stand-in: " + collectionName);
            }
        }
    }

    public sealed class OleDbTransaction : DbTransaction
    {
        readonly OleDbConnection connection;
        readonly IsolationLevel level;
        internal SqliteTransaction Inner;
        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner, IsolationLevel level) { this.connection = connection; Inner = inner; this.level = level; }
        public new OleDbConnection Connection { get { return connection; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return level; } }
        public override void Commit() { End().Commit(); }
        public override void Rollback() { End().Rollback(); }
        SqliteTransaction End()
        {
            if (Inner == null) throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            var t = Inner; Inner = null; connection.Tx = null; return t;
        }
        protected override void Dispose(bool disposing) { if (disposing && Inner != null) Rollback(); base.Dispose(disposing); }
    }

    public sealed class OleDbParameter : DbParameter
    {
        OleDbType type = OleDbType.VarWChar;
        public OleDbParameter() { }
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
        public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; OleDbType = dataType; }
        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType) { Size = size; }
        public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn) : this(name, dataType, size) { SourceColumn = srcColumn; }
        /// <summary>
        /// OleDbType and DbType are stored independently, so setting one leaves the other
        /// unchanged, whereas the real parameter keeps them in step. None of them, nor Size,
        /// Precision or Scale, affects binding, because Build converts only Value by its runtime
        /// type.
        /// </summary>
        public OleDbType OleDbType { get { return type; } set { type = value; } }
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public new byte Precision { get; set; }
        public new byte Scale { get; set; }
        public override void ResetDbType() { DbType = DbType.String; type = OleDbType.VarWChar; }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<OleDbParameter> items = new List<OleDbParameter>();
        public new OleDbParameter this[int index] { get { return items[index]; } set { items[index] = value; } }
        public new OleDbParameter this[string name] { get { return (OleDbParameter)GetParameter(name); } set { SetParameter(name, value); } }
        public OleDbParameter Add(OleDbParameter value) { items.Add(value); return value; }
        public OleDbParameter Add(string name, OleDbType type) { return Add(new OleDbParameter(name, type)); }
        public OleDbParameter Add(string name, OleDbType type, int size) { return Add(new OleDbParameter(name, type, size)); }
        public OleDbParameter Add(string name, OleDbType type, int size, string sourceColumn) { return Add(new OleDbParameter(name, type, size, sourceColumn)); }
        public OleDbParameter AddWithValue(string name, object value) { return Add(new OleDbParameter(name, value)); }
        public override int Add(object value) { items.Add((OleDbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (OleDbParameter p in values) items.Add(p); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as OleDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override int Count { get { return items.Count; } }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException(parameterName);
            return items[i];
        }
        public override int IndexOf(object value) { return items.IndexOf(value as OleDbParameter); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { items.Insert(index, (OleDbParameter)value); }
        public override void Remove(object value) { items.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (OleDbParameter)value; }
        public override object SyncRoot { get { return items; } }
    }

    public sealed class OleDbCommand : DbCommand
    {
        OleDbConnection connection;
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { }
        public OleDbCommand(string cmdText) { CommandText = cmdText; }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; this.connection = connection; }
        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
        public new OleDbParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        public new OleDbTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>
        /// Cancel does nothing here, so a running command cannot be stopped. CommandTimeout is
        /// likewise stored but never passed to the SQLite command, unlike the real command, which
        /// applies both.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
        public new OleDbParameter CreateParameter() { return new OleDbParameter(); }

        SqliteCommand Build(string what)
        {
            if (connection == null || connection.Inner == null) throw new InvalidOperationException(what + " requires an open and available Connection.");
            // StoredProcedure is handled like TableDirect: CommandText becomes a bracketed name
            // under SELECT *, and no parameters are bound. Jet would instead execute the saved
            // query of that name with its parameters.
            string text = CommandType == CommandType.Text ? CommandText : "SELECT * FROM [" + CommandText + "]";
            if (Regex.IsMatch(text ?? string.Empty, @"\bMSysObjects\b", RegexOptions.IgnoreCase)) connection.SyncCatalog();
            List<string> slots;
            var c = new SqliteCommand(JetSql.Translate(text, out slots), connection.Inner);
            // The connection's open transaction is joined whatever the command's Transaction
            // property holds. The real provider throws InvalidOperationException when the
            // connection has a pending transaction that the command's Transaction does not name.
            if (connection.Tx != null) c.Transaction = connection.Tx.Inner;
            var names = slots.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (names.Count > parameters.Count) throw new OleDbException("No value given for one or more required parameters.");
            for (int i = 0; i < names.Count; i++) c.Parameters.Add(new SqliteParameter("@p" + i, JetTypes.ToStore(parameters[i].Value)));
            return c;
        }

        static T Wrap<T>(Func<T> f)
        {
            try { return f(); }
            catch (SqliteException e) { throw new OleDbException(e.Message, e); }
        }

        public override int ExecuteNonQuery() { return Wrap(() => { using (var c = Build("ExecuteNonQuery")) return c.ExecuteNonQuery(); }); }
        public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            // Only a SqliteException raised while executing becomes OleDbException. One raised
            // later during Read escapes unwrapped, unlike the real reader, which reports provider
            // errors as OleDbException.
            return Wrap(() => { using (var c = Build("ExecuteReader")) return new OleDbDataReader(c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null); });
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
        public override object ExecuteScalar()
        {
            using (var r = ExecuteReader()) return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }
    }

    public sealed class OleDbDataReader : DbDataReader
    {
        readonly SqliteDataReader inner;
        readonly OleDbConnection closeWith;
        readonly JetTypes[] types;

        internal OleDbDataReader(SqliteDataReader inner, OleDbConnection closeWith)
        {
            this.inner = inner; this.closeWith = closeWith;
            types = Enumerable.Range(0, inner.FieldCount).Select(i => JetTypes.Of(inner.GetDataTypeName(i))).ToArray();
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return false; }
        public override void Close() { inner.Close(); if (closeWith != null) closeWith.Close(); }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++) if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
        public override string GetDataTypeName(int ordinal) { return "DBTYPE_" + types[ordinal].OleDbType.ToString().ToUpperInvariant(); }
        public override Type GetFieldType(int ordinal) { return types[ordinal].Type ?? typeof(object); }
        public override object GetValue(int ordinal) { return types[ordinal].FromStore(inner.IsDBNull(ordinal) ? DBNull.Value : inner.GetValue(ordinal)); }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return (bool)GetValue(ordinal); }
        public override byte GetByte(int ordinal) { return (byte)GetValue(ordinal); }
        public override char GetChar(int ordinal) { return GetString(ordinal)[0]; }
        public override DateTime GetDateTime(int ordinal) { return (DateTime)GetValue(ordinal); }
        public override decimal GetDecimal(int ordinal) { return (decimal)GetValue(ordinal); }
        public override double GetDouble(int ordinal) { return (double)GetValue(ordinal); }
        public override float GetFloat(int ordinal) { return (float)GetValue(ordinal); }
        public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public override short GetInt16(int ordinal) { return (short)GetValue(ordinal); }
        public override int GetInt32(int ordinal) { return (int)GetValue(ordinal); }
        public override long GetInt64(int ordinal) { return (long)GetValue(ordinal); }
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return Copy((byte[])GetValue(ordinal), dataOffset, buffer, bufferOffset, length); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return Copy(GetString(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length); }
        static long Copy<T>(T[] data, long offset, T[] buffer, int bufferOffset, int length)
        {
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - offset));
            Array.Copy(data, offset, buffer, bufferOffset, n);
            return n;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override DataTable GetSchemaTable()
        {
            var t = inner.GetSchemaTable();
            foreach (DataRow row in t.Rows)
            {
                int i = Convert.ToInt32(row["ColumnOrdinal"]);
                row["DataType"] = GetFieldType(i);
                row["ProviderType"] = (int)types[i].OleDbType;
                if (types[i].Type == typeof(string)) row["ColumnSize"] = types[i].Size(inner.GetDataTypeName(i));
            }
            return t;
        }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(OleDbCommand selectCommand) { SelectCommand = selectCommand; }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) : this(new OleDbCommand(selectCommandText, selectConnection)) { }
        public OleDbDataAdapter(string selectCommandText, string selectConnectionString) : this(selectCommandText, new OleDbConnection(selectConnectionString)) { }
        public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
        public new OleDbCommand InsertCommand { get { return (OleDbCommand)base.InsertCommand; } set { base.InsertCommand = value; } }
        public new OleDbCommand UpdateCommand { get { return (OleDbCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
        public new OleDbCommand DeleteCommand { get { return (OleDbCommand)base.DeleteCommand; } set { base.DeleteCommand = value; } }
    }

    // Access column types by declared name: the CLR type Jet returns and how values are stored in SQLite
    // (dates as "yyyy-MM-dd HH:mm:ss" text, Yes/No as 0/1, GUIDs as text).
    sealed class JetTypes
    {
        public Type Type;
        public OleDbType OleDbType;
        static readonly Dictionary<string, JetTypes> byName = new Dictionary<string, JetTypes>(StringComparer.OrdinalIgnoreCase);
        static readonly JetTypes untyped = new JetTypes { OleDbType = OleDbType.Variant };

        static JetTypes()
        {
            Action<Type, OleDbType, string> add = (t, o, names) => { foreach (var n in names.Split(' ')) byName[n] = new JetTypes { Type = t, OleDbType = o }; };
            add(typeof(string), OleDbType.WChar, "TEXT VARCHAR CHAR NVARCHAR NCHAR CHARACTER STRING ALPHANUMERIC");
            add(typeof(string), OleDbType.LongVarWChar, "MEMO LONGTEXT LONGCHAR NOTE NTEXT HYPERLINK");
            add(typeof(int), OleDbType.Integer, "LONG INT INTEGER INTEGER4 COUNTER AUTOINCREMENT");
            add(typeof(short), OleDbType.SmallInt, "SHORT SMALLINT INTEGER2");
            add(typeof(byte), OleDbType.UnsignedTinyInt, "BYTE TINYINT INTEGER1");
            add(typeof(long), OleDbType.BigInt, "BIGINT");
            add(typeof(bool), OleDbType.Boolean, "BIT YESNO LOGICAL LOGICAL1 BOOLEAN BOOL");
            add(typeof(DateTime), OleDbType.Date, "DATETIME DATE TIME TIMESTAMP");
            add(typeof(decimal), OleDbType.Currency, "CURRENCY MONEY");
            add(typeof(decimal), OleDbType.Numeric, "DECIMAL NUMERIC DEC");
            add(typeof(double), OleDbType.Double, "DOUBLE FLOAT FLOAT8 NUMBER");
            add(typeof(float), OleDbType.Single, "REAL SINGLE FLOAT4 IEEESINGLE");
            add(typeof(Guid), OleDbType.Guid, "GUID UNIQUEIDENTIFIER");
            add(typeof(byte[]), OleDbType.LongVarBinary, "BINARY VARBINARY LONGBINARY OLEOBJECT GENERAL IMAGE BLOB");
        }

        public static JetTypes Of(string declared)
        {
            var m = Regex.Match(declared ?? string.Empty, @"^\s*(\w+)");
            JetTypes t;
            return m.Success && byName.TryGetValue(m.Groups[1].Value, out t) ? t : untyped;
        }

        public long Size(string declared)
        {
            if (OleDbType == OleDbType.LongVarWChar) return 536870910;
            var m = Regex.Match(declared ?? string.Empty, @"\(\s*(\d+)");
            return m.Success ? long.Parse(m.Groups[1].Value) : 255;
        }

        public object FromStore(object v)
        {
            if (v is DBNull) return v;
            var inv = CultureInfo.InvariantCulture;
            if (Type == null) return v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue ? (object)(int)(long)v : v;
            if (Type == typeof(bool)) return v is string ? ((string)v == "1" || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) || (string)v == "-1") : Convert.ToBoolean(v, inv);
            if (Type == typeof(DateTime)) return v is DateTime ? v : v is string ? DateTime.Parse((string)v, inv) : DateTime.FromOADate(Convert.ToDouble(v, inv));
            if (Type == typeof(Guid)) return v is Guid ? v : v is byte[] ? new Guid((byte[])v) : new Guid(v.ToString());
            if (Type == typeof(byte[])) return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
            if (Type == typeof(string)) return v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, inv);
            return Convert.ChangeType(v, Type, inv);
        }

        public static object ToStore(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(((DateTime)v).Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is Guid || v is char) return v.ToString();
            if (v is Enum) return Convert.ToInt64(v);
            // Decimals, Currency included, are stored as double, so values with more than about 15
            // significant digits come back rounded. Jet keeps Currency as an exact fixed-point
            // number with four decimals.
            if (v is decimal) return (double)(decimal)v;
            return v;
        }
    }

    // Access SQL to SQLite: literals and [names] are kept apart; ? and @name become @p0.. in order of
    // first appearance (Jet binds positionally).
    static class JetSql
    {
        public static string Translate(string sql, out List<string> slots)
        {
            slots = new List<string>();
            var output = new StringBuilder();
            var code = new StringBuilder();
            Action flush = () => { output.Append(Rewrite(code.ToString())); code.Clear(); };
            for (int i = 0; i < sql.Length; i++)
            {
                char ch = sql[i];
                if (ch == '\'' || ch == '"')
                {
                    flush();
                    var s = new StringBuilder();
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == ch) { if (i + 1 < sql.Length && sql[i + 1] == ch) i++; else break; }
                        s.Append(sql[i]);
                    }
                    output.Append('\'').Append(s.ToString().Replace("'", "''")).Append('\'');
                }
                else if (ch == '[')
                {
                    int end = sql.IndexOf(']', i);
                    if (end < 0) end = sql.Length - 1;
                    code.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (ch == '#' && Regex.IsMatch(sql.Substring(i), @"^#[\d/\-: .apmAPM]+#"))
                {
                    int end = sql.IndexOf('#', i + 1);
                    var d = DateTime.Parse(sql.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture);
                    flush();
                    output.Append('\'').Append(JetTypes.ToStore(d)).Append('\'');
                    i = end;
                }
                else if (string.Compare(sql, i, "@@IDENTITY", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    code.Append("last_insert_rowid()");
                    i += 9;
                }
                else if (ch == '?' || (ch == '@' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_')))
                {
                    string name = "?" + slots.Count;
                    if (ch == '@') { int j = i + 1; while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++; name = sql.Substring(i, j - i); i = j - 1; }
                    int index = slots.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) { slots.Add(name); index = slots.Count - 1; }
                    code.Append("@p").Append(index);
                }
                else code.Append(ch);
            }
            flush();
            string result = output.ToString();
            var top = Regex.Match(result, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            // LIMIT cuts at exactly n rows, whereas Jet's TOP n also returns the rows tied with
            // the last one under ORDER BY. For example, TOP 2 over scores 9, 8, 8 gives two rows
            // here but three in Jet.
            if (top.Success) result = top.Groups[1].Value + result.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            return result;
        }

        static string Rewrite(string code)
        {
            code = Regex.Replace(code, @"\bDELETE\s+(\w+\.)?\*\s+FROM\b", "DELETE FROM", RegexOptions.IgnoreCase);
            // Any seed and increment given to COUNTER are dropped, so numbering starts at 1 and
            // steps by 1, unlike Jet, which honours COUNTER(seed, increment).
            return Regex.Replace(code, @"\b(?:COUNTER|AUTOINCREMENT)(\s*\(\s*\d+\s*,\s*\d+\s*\))?(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        }
    }
}
