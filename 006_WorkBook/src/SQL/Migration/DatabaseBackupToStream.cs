/*
 * Writes a database backup as a zip archive into a stream the caller supplies.
 * StartMigration(Stream) opens the archive and sets SubClassWillDoTableData before it runs the
 * base migration. The Save overrides add numbered .sql script entries, and they add table data
 * serialized with protobuf under data/. An info.txt summary is added last, and then the archive is
 * closed. Every entry write locks on the shared zip stream, so each entry is finished before the
 * next one starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using log4net;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;

namespace WorkBook.SQL.Migration
{
    public class DatabaseBackupToStream : BaseMigration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseBackupToStream));

        /// <summary>
        /// This is null until StartMigration(Stream) runs. Every write locks on it, and locking on
        /// null throws ArgumentNullException, so the Save overrides need that call first.
        /// </summary>
        ZipOutputStream zip = null;
        /// <summary>
        /// A running counter is put in front of script entry names, so the names record the order
        /// in which the scripts were written.
        /// </summary>
        int codeNumber = 0;
        int tableNumber = 0;

        public void StartMigration(Stream stream)
        {
            DateTime backupstarted = DateTime.Now;
            zip = new ZipOutputStream(stream);
            SubClassWillDoTableData = true;
            // This calls the base implementation directly, so it bypasses the throwing override
            // below.
            base.StartMigration();

            // Start and finish times are formatted with the invariant culture; the server and
            // database details come from the source connection.
            string info = string.Format(CultureInfo.InvariantCulture, "Backup Started: {0}\n", backupstarted);
            info += string.Format(CultureInfo.InvariantCulture, "Backup Done: {0}\n", DateTime.Now);
            info += string.Format("Server Name: {0}\n", sourceDatabase.Connection.SqlConnection.DataSource);
            info += string.Format("Database Name: {0}\n", sourceDatabase.Connection.SqlConnection.Database);
            info += string.Format("SQL Server version: {0}\n", sourceDatabase.Connection.SqlConnection.ServerVersion);
            info += string.Format("Backup made from: {0}\n", Environment.MachineName);
            info += string.Format("Made by user: {1}\\{0}\n", Environment.UserName, Environment.UserDomainName);

            WriteData("info.txt", info);

            // Close writes the end of the archive, so info.txt has to be added before this call.
            zip.Close();
            log.Info("Closing file, backup done!");
        }
        public override void StartMigration()
        {
            // A backup needs a target stream, so the parameterless entry point is refused.
            throw new InvalidOperationException("The method is not valid for this class!");
        }
        /// <summary>
        /// Puts the next number in front of the name; for example, the third script named Orders
        /// becomes 3Orders.sql.
        /// </summary>
        private void WriteCode(string name, string sqlCode)
        {
            // Locking here keeps the increment and the write together; Monitor locks are
            // reentrant, so the inner lock in WriteData on the same object does not block.
            lock (zip)
            {
                codeNumber++;
                WriteData(codeNumber + name + ".sql", sqlCode);
            }
        }

        private void WriteData(string name, string content)
        {
            lock (zip)
            {
                // UTF-8 without a byte order mark keeps every character of the scripts and names.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
                ZipEntry entry = new ZipEntry(name);
                zip.PutNextEntry(entry);
                zip.Write(bytes, 0, bytes.Length);
                zip.CloseEntry();
            }          
        }

        /// <summary>
        /// Runs sqlCode again on a separate connection and serializes the reader straight into the
        /// entry data/&lt;name&gt;.data.
        /// </summary>
        protected override void SaveTableData(String name, DataTable table, String sqlCode)
        {
            // The lock is held for the whole query, so no other entry can start while this one is
            // half written.
            lock (zip)
            {
                tableNumber++;
                ZipEntry entry = new ZipEntry("data/" + name + ".data");
                zip.PutNextEntry(entry);

                using (var sql = new SqlConnection(SourceConnectionString))
                {
                    sql.Open();
                    using (var cmd = sql.CreateCommand())
                    {
                        cmd.CommandText = sqlCode;
                        // The very large timeout keeps long reads of big tables from being
                        // cancelled.
                        cmd.CommandTimeout = Int32.MaxValue;
                        using (var reader = cmd.ExecuteReader())
                        {
                            ProtoBuf.Data.DataSerializer.Serialize(zip, reader);
                        }
                    }
                }
                zip.CloseEntry();
            }
        }

        /// <summary>
        /// Every kind of script goes through WriteCode, so they all share one numbering sequence.
        /// </summary>
        protected override void SaveUserDefinedTableType(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveTable(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveTableConstraisNoneDefault(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveFunction(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveView(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveTrigger(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }

        protected override void SaveTableConstraisDefault(String name, String sqlCode)
        {
            WriteCode(name, sqlCode);
        }
    }
}
