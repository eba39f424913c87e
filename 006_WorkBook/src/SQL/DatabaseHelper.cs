/*
 * Wraps one SQL Server database behind a shared connection, opened by the constructor, and
 * per-command pooled connections. The private helpers SharedCommand, Scalar and NonQuery run
 * parameterized SQL on the shared connection, joining any transaction begun through
 * BeginTransaction. CreateSQLCommand serves callers that need their own command. The public
 * methods build on these helpers to read and write build numbers, system variables and the close
 * flag, run GO-separated scripts, and create, back up, restore and drop databases. Dispose
 * releases the shared connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;

namespace WorkBook.SQL
{
    /// <summary>
    /// The names match the recovery_model_desc text in sys.databases, so GetRecoveryModel can parse
    /// them and SetRecoveryModel can write ToString() straight into ALTER DATABASE.
    /// </summary>
    public enum RecoveryModel { SIMPLE, FULL, BULK_LOGGED }

    /// <summary>
    /// sys.objects type codes for SQLObjectExist.
    /// </summary>
    public static class ObjectType
    {
        /// <summary>
        /// These are compared with sys.objects.type: U user table, V view, P procedure, FN scalar
        /// function, IF inline table function, TF table function, TR trigger.
        /// </summary>
        public const string U = "U", V = "V", P = "P", FN = "FN", IF = "IF", TF = "TF", TR = "TR";
    }

    /// <summary>
    /// One database: a shared connection (with its open transaction) for sequential work, and
    /// a pooled connection per command outside a transaction so commands may run in parallel.
    /// Build numbers live in wbVersion(BuildNo, BuildPatch), system variables in
    /// dbo.SysVal(Number, Name, Value) read through dbo.GetSysVal by name or number, the close
    /// flag in SysVal 'SystemIsClosed' read through dbo.SystemIsClosed().
    /// </summary>
    public class DatabaseHelper : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseHelper));
        /// <summary>
        /// Matches a line holding only GO, in any case, with optional spaces or tabs and an
        /// optional trailing -- comment. Multiline lets ^ and $ match at every line, and \r? covers
        /// CRLF. For example, "SELECT 1\r\nGO\r\nSELECT 2" splits into "SELECT 1\r\n" and "\nSELECT
        /// 2".
        /// </summary>
        private static readonly Regex goLine = new Regex(@"^[ \t]*GO[ \t]*(?:--.*)?\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        /// <summary>
        /// Set by BeginTransaction and cleared by ClearTransaction or CloseConnection. Commands
        /// made while it is open join it.
        /// </summary>
        private SqlTransaction transaction;

        public string SqlConnectionString { get; private set; }
        public SqlConnection SqlConnection { get; private set; }
        public string ServerName { get { return SqlConnection.DataSource; } }

        public DatabaseHelper(string cs)
        {
            SqlConnectionString = cs;
            SqlConnection = new SqlConnection(cs);
            // The connection opens at once, so a bad connection string or an unreachable server
            // throws from the constructor.
            OpenConnection();
        }

        public void OpenConnection()
        {
            if (SqlConnection.State != ConnectionState.Open) SqlConnection.Open();
        }

        /// <summary>Closes the shared connection and clears its pool so the database is left free.</summary>
        public void CloseConnection()
        {
            transaction = null;
            SqlConnection.Close();
            // Clearing the pool drops pooled physical connections with this connection string, so
            // none keep a session in the database.
            SqlConnection.ClearPool(SqlConnection);
        }

        public SqlTransaction BeginTransaction()
        {
            OpenConnection();
            // The caller commits or rolls back. After either, the transaction's Connection is
            // null, so IsTransactionOpen turns false even without ClearTransaction.
            return transaction = SqlConnection.BeginTransaction();
        }

        public void ClearTransaction() { transaction = null; }

        public bool IsTransactionOpen() { return transaction != null && transaction.Connection != null; }

        /// <summary>
        /// Inside an open transaction the command joins it on the shared connection; otherwise it
        /// gets its own connection, closed when the command is disposed.
        /// </summary>
        public SqlCommand CreateSQLCommand()
        {
            // A CommandTimeout of 0 means no time limit. This path shares the caller's transaction
            // rather than opening a connection.
            if (IsTransactionOpen()) return new SqlCommand { Connection = SqlConnection, Transaction = transaction, CommandTimeout = 0 };
            var cb = new SqlConnectionStringBuilder(SqlConnectionString);
            // Copies the shared connection's current database, so a database switched on it (for
            // example by a USE batch) carries over to the new connection.
            if (SqlConnection.State == ConnectionState.Open) cb.InitialCatalog = SqlConnection.Database;
            var conn = new SqlConnection(cb.ConnectionString);
            conn.Open();
            var cmd = conn.CreateCommand();
            cmd.CommandTimeout = 0;
            // Ties the private connection's lifetime to the command. Disposing the command is the
            // only thing that closes it.
            cmd.Disposed += (s, e) => conn.Dispose();
            return cmd;
        }

        private SqlCommand SharedCommand(string sql, params object[] nameValues)
        {
            OpenConnection();
            var cmd = new SqlCommand(sql, SqlConnection) { CommandTimeout = 0 };
            if (IsTransactionOpen()) cmd.Transaction = transaction;
            // nameValues alternate name and value, e.g. ("@a", 1, "@b", null). A null value is
            // sent as DBNull, and an unpaired trailing element is ignored.
            for (int i = 0; i + 1 < nameValues.Length; i += 2) cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return cmd;
        }

        private object Scalar(string sql, params object[] nameValues)
        {
            // A SQL NULL comes back as a C# null, so callers can use as or ??.
            using (var cmd = SharedCommand(sql, nameValues)) { var v = cmd.ExecuteScalar(); return v == DBNull.Value ? null : v; }
        }

        private int NonQuery(string sql, params object[] nameValues)
        {
            using (var cmd = SharedCommand(sql, nameValues)) return cmd.ExecuteNonQuery();
        }

        public static bool IsStringColumn(string dbType)
        {
            if (string.IsNullOrEmpty(dbType)) return false;
            // Drops the length and case before comparing, so " NVARCHAR(50)" becomes "nvarchar"
            // and counts as a string column.
            var t = dbType.Trim().Split('(')[0].ToLowerInvariant();
            return new[] { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname", "xml" }.Contains(t);
        }

        /// <summary>Runs a script; with splitOnGo each batch between GO lines runs on its own.</summary>
        public void RunSQLCode(string sql, bool splitOnGo = true)
        {
            // Blank batches are skipped, and a null script runs nothing. Each batch runs through
            // NonQuery, so it joins an open transaction.
            var batches = splitOnGo ? goLine.Split(sql ?? string.Empty) : new[] { sql };
            foreach (var batch in batches.Where(x => !string.IsNullOrWhiteSpace(x)))
                NonQuery(batch);
        }

        public object RunSQLCodeScalar(string sql) { return Scalar(sql); }

        public T RunSQLCodeScalar<T>(string sql)
        {
            var v = Scalar(sql);
            // A NULL result gives default(T). Otherwise the value is converted, e.g. a bigint
            // scalar read as int.
            return v == null ? default(T) : (T)Convert.ChangeType(v, typeof(T));
        }

        public int GetDatabaseBuildNo()
        {
            // An empty wbVersion table yields build 0.
            return Convert.ToInt32(Scalar("SELECT ISNULL(MAX(BuildNo), 0) FROM wbVersion"));
        }

        public int GetDatabaseBuildPatchNo()
        {
            // Reads the patch of the highest build only. It is 0 when the table is empty.
            return Convert.ToInt32(Scalar("SELECT ISNULL(MAX(BuildPatch), 0) FROM wbVersion WHERE BuildNo = (SELECT MAX(BuildNo) FROM wbVersion)"));
        }

        public void AddBuild(int buildNo)
        {
            // Each new build starts at patch 0, which SetBuildPatch later raises.
            NonQuery("INSERT INTO wbVersion (BuildNo, BuildPatch) VALUES (@BuildNo, 0)", "@BuildNo", buildNo);
        }

        public void SetBuildPatch(int buildNo, int buildPatch)
        {
            NonQuery("UPDATE wbVersion SET BuildPatch = @BuildPatch WHERE BuildNo = @BuildNo", "@BuildPatch", buildPatch, "@BuildNo", buildNo);
        }

        /// <summary>System variable ProductionDatabase set to 1 or true marks production.</summary>
        public bool IsProcutionDatabase()
        {
            var v = GetSysVariable("ProductionDatabase");
            // Any other value, or a missing variable (null), means not production.
            return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
        }

        public string GetSysVariable(string id)
        {
            // A result that is not a string, including NULL, comes back as null.
            return Scalar("SELECT dbo.GetSysVal(@id)", "@id", id) as string;
        }

        /// <summary>Updates the row matching name or number; a new row takes the number when id is one, else the next number with id as name.</summary>
        public void SetSysVariable(string id, string value)
        {
            // An existing row matches by name or by its number as text. An insert happens only
            // when no row was updated. For example, id "7" inserts Number 7, Name "7", while id
            // "Foo" inserts the current maximum Number plus one.
            if (NonQuery("UPDATE dbo.SysVal SET Value = @value WHERE Name = @id OR CAST(Number AS nvarchar(255)) = @id", "@value", value, "@id", id) == 0)
                NonQuery(int.TryParse(id, out int number) ? "INSERT INTO dbo.SysVal (Number, Name, Value) VALUES (@number, @id, @value)"
                    : "INSERT INTO dbo.SysVal (Number, Name, Value) SELECT ISNULL(MAX(Number), 0) + 1, @id, @value FROM dbo.SysVal", "@number", number, "@id", id, "@value", value);
        }

        /// <summary>Clients close while dbo.SystemIsClosed() is true (SysVal 'SystemIsClosed' = '1').</summary>
        public bool CloseSystem
        {
            // A NULL from the function reads as not closed.
            get { return Convert.ToBoolean(Scalar("SELECT dbo.SystemIsClosed()") ?? false); }
            set { SetSysVariable("SystemIsClosed", value ? "1" : "0"); }
        }

        public bool SQLObjectExist(string name, string type)
        {
            // COUNT(*) returns int, so the pattern match succeeds whenever the query runs.
            return Scalar("SELECT COUNT(*) FROM sys.objects WHERE name = @name AND type = @type", "@name", name, "@type", type) is int n && n > 0;
        }

        public bool CreateDatabase(string name, string collation, ref Exception ex)
        {
            try
            {
                // The collation is appended unquoted, so only word characters are accepted. The
                // database name is bracket-quoted instead.
                if (!string.IsNullOrEmpty(collation) && !Regex.IsMatch(collation, @"^\w+$")) throw new ArgumentException("Invalid collation: " + collation);
                NonQuery("CREATE DATABASE " + Quote(name) + (string.IsNullOrEmpty(collation) ? "" : " COLLATE " + collation));
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and handed back through ex rather than thrown.
                log.Error("Could not create database " + name, e);
                ex = e;
                return false;
            }
        }

        public string GetCollation(string database)
        {
            return Scalar("SELECT CONVERT(nvarchar(128), DATABASEPROPERTYEX(@db, 'Collation'))", "@db", database) as string;
        }

        public RecoveryModel GetRecoveryModel()
        {
            var v = Scalar("SELECT recovery_model_desc FROM sys.databases WHERE name = DB_NAME()") as string;
            // With no row, SIMPLE is returned. Enum.Parse ignores case.
            return v == null ? RecoveryModel.SIMPLE : (RecoveryModel)Enum.Parse(typeof(RecoveryModel), v.Trim(), true);
        }

        public void SetRecoveryModel(RecoveryModel model)
        {
            // Runs as dynamic SQL so the database name comes from DB_NAME(), quoted by QUOTENAME,
            // and the model from a parameter. This always changes the connection's current
            // database.
            NonQuery("DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(DB_NAME()) + N' SET RECOVERY ' + @model; EXEC (@sql)", "@model", model.ToString());
        }

        /// <summary>Drops a database after closing its other sessions; false when it fails.</summary>
        public bool DropDatabase(string name)
        {
            try
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE ends other sessions and rolls back their
                // work before the drop. A database that does not exist is skipped and still
                // reports true.
                NonQuery("IF DB_ID(@db) IS NOT NULL BEGIN DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@db) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + QUOTENAME(@db); EXEC (@sql) END", "@db", name);
                return true;
            }
            catch (Exception e)
            {
                log.Error("Could not drop database " + name, e);
                return false;
            }
        }

        /// <summary>Full copy-only backup of the current database into the server's default folder; returns the file name.</summary>
        public string BackupDatabase()
        {
            // The name follows <database>_yyyyMMddHHmmss.bak and uses the client's local clock.
            var file = string.Format("{0}_{1:yyyyMMddHHmmss}.bak", SqlConnection.Database, DateTime.Now);
            // The path is resolved on the server. COPY_ONLY keeps the backup out of the normal
            // backup sequence, and INIT overwrites any backup sets already in the file.
            NonQuery("DECLARE @dir nvarchar(4000) = CONVERT(nvarchar(4000), SERVERPROPERTY('InstanceDefaultBackupPath')); " +
                "DECLARE @path nvarchar(4000) = CASE WHEN @dir IS NULL THEN @file ELSE @dir + N'\\' + @file END; " +
                "BACKUP DATABASE @db TO DISK = @path WITH COPY_ONLY, INIT", "@db", SqlConnection.Database, "@file", file);
            return file;
        }

        public void RestoreDatabase(string name, string backupName, bool replace)
        {
            // A backupName containing a backslash is used as a full path. Otherwise it is looked
            // up in the server's default backup folder, as BackupDatabase writes it.
            NonQuery("DECLARE @dir nvarchar(4000) = CONVERT(nvarchar(4000), SERVERPROPERTY('InstanceDefaultBackupPath')); " +
                "DECLARE @path nvarchar(4000) = CASE WHEN @dir IS NULL OR @file LIKE '%\\%' THEN @file ELSE @dir + N'\\' + @file END; " +
                (replace ? "RESTORE DATABASE @db FROM DISK = @path WITH REPLACE" : "RESTORE DATABASE @db FROM DISK = @path"), "@db", name, "@file", backupName);
        }

        public void ExecuteStoredProcedure(string name)
        {
            // name is the procedure's name. It runs without parameters on the shared connection.
            using (var cmd = SharedCommand(name)) { cmd.CommandType = CommandType.StoredProcedure; cmd.ExecuteNonQuery(); }
        }

        public static void LogSqlExecptionErrors(SqlException ex, ILog logger)
        {
            // Logs every error the exception carries, not only the first.
            foreach (SqlError e in ex.Errors)
                logger.ErrorFormat("SQL error {0} (class {1}, state {2}) in {3} line {4}: {5}", e.Number, e.Class, e.State, e.Procedure, e.LineNumber, e.Message);
        }

        /// <summary>
        /// Same quoting as CodeGenerator.Quote.
        /// </summary>
        private static string Quote(string name) { return "[" + name.Replace("]", "]]") + "]"; }

        public void Dispose()
        {
            SqlConnection.Dispose();
        }
    }
}
