/*
 * Integration tests for the database scanner, the comparer, constraint scripting, the zipped
 * backup and the bcp wrapper. They run against two real databases on the SQL Server reached
 * through Server. ScanDatabases builds both databases once from one script, the second with four
 * objects dropped. xUnit shares that fixture across all DatabaseTests through IClassFixture and
 * drops both databases when the class finishes. Scans load objects and then their dependencies
 * before any assertion. The compare test depends on the exact difference between the two
 * databases. The bcp test rewrites rows in the partial database, and the DBML test briefly adds a
 * schema to the full one.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using WorkBook.SQL;
using WorkBook.SQL.DatabaseScan;
using WorkBook.SQL.Migration;
using WorkBook.Wrapper;
using Xunit;

namespace WorkBook.Tests
{
    /// <summary>Two databases made from data/ScanDatabase.sql on the SQL Server stand-in; the second lacks a table, a view, a function and the trigger.</summary>
    public sealed class ScanDatabases : IDisposable
    {
        /// <summary>
        /// The WORKBOOK_TEST_SERVER variable overrides this, and the default points to a loopback
        /// server on port 14330. An Initial Catalog is appended to the string for each database.
        /// </summary>
        public static readonly string Server = Environment.GetEnvironmentVariable("WORKBOOK_TEST_SERVER") ?? "Data Source=127.0.0.1,14330;User ID=x;Password=x";
        /// <summary>
        /// Each holds a complete connection string including Initial Catalog, not a bare database
        /// name.
        /// </summary>
        public readonly string Full, Partial;

        /// <summary>
        /// Walks from the test binary folder up through each parent and returns the first combined
        /// path that exists as a file or a directory. This way the data and stub folders are found
        /// from any build output depth. Reaching the root without a match throws
        /// FileNotFoundException.
        /// </summary>
        public static string Find(string relative)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, relative)) || Directory.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
            throw new FileNotFoundException(relative);
        }

        public ScanDatabases()
        {
            var script = File.ReadAllText(Find("tests/WorkBook.Tests/data/ScanDatabase.sql"));
            Full = Create(script);
            // The drops run as further GO-separated batches after the shared script, removing the
            // function before the view and the trigger before the table. These four objects are
            // exactly what the compare test expects to be missing.
            Partial = Create(script + "\nGO\nDROP FUNCTION dbo.BigCustomers\nGO\nDROP VIEW dbo.CustomerTotals\nGO\nDROP TRIGGER dbo.TR_Orders_Audit\nGO\nDROP TABLE dbo.AuditLog");
        }

        static string Create(string script)
        {
            // Each database gets a fresh random name, wbscan followed by ten hex digits, which
            // keeps parallel or leftover runs apart.
            var name = "wbscan" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Exception ex = null;
            // Creation goes through master, and the exception that CreateDatabase fills in becomes
            // the assertion message.
            using (var master = new DatabaseHelper(Server + ";Initial Catalog=master")) Assert.True(master.CreateDatabase(name, null, ref ex), ex?.Message);
            using (var db = new DatabaseHelper(Server + ";Initial Catalog=" + name)) db.RunSQLCode(script);
            return Server + ";Initial Catalog=" + name;
        }

        public void Dispose()
        {
            // Pooled connections opened by the tests would keep both databases in use, and SQL
            // Server refuses to drop a database that still has open connections.
            SqlConnection.ClearAllPools();
            using (var master = new DatabaseHelper(Server + ";Initial Catalog=master"))
                foreach (var cs in new[] { Full, Partial }) master.DropDatabase(new SqlConnectionStringBuilder(cs).InitialCatalog);
        }
    }

    /// <summary>
    /// xUnit creates one ScanDatabases for all tests in this class, so changes one test makes to
    /// the databases are visible to the others.
    /// </summary>
    public class DatabaseTests : IClassFixture<ScanDatabases>
    {
        readonly ScanDatabases dbs;
        public DatabaseTests(ScanDatabases dbs) { this.dbs = dbs; }

        /// <summary>
        /// Dependencies are loaded only after all objects are present. Tests that read
        /// DependencyLevel or Dependancys need both calls in this order.
        /// </summary>
        static Database Scan(string cs)
        {
            var db = new Database(cs);
            db.LoadDatabaseObjectsFromDatabase();
            db.LoadDependenciesForObjects();
            return db;
        }

        [Fact]
        public void ScanFindsEveryKindOfObjectAndOrdersDependencies()
        {
            var db = Scan(dbs.Full);
            // Full holds three tables, two views, four functions with type codes P, IF, TF and FN,
            // one user-defined type and one trigger.
            Assert.Equal(new[] { "AuditLog", "Customer", "Orders" }, db.Tables.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "ActiveCustomers", "CustomerTotals" }, db.Views.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "AddOrder:P", "BigCustomers:IF", "LargeOrders:TF", "OrderCount:FN" }, db.Functions.Select(x => x.Name + ":" + x.Type).OrderBy(x => x));
            Assert.Equal("CustomerCode", db.UserDefinedTypes.Single().Name);
            var trigger = db.GetAllTriggers().Single();
            Assert.Equal("TR_Orders_Audit:Orders", trigger.Name + ":" + trigger.ParentTable.Name);
            // A trigger on a view (INSTEAD OF, which the stand-in cannot create) is attached to the view as LoadTriggers does.
            var view = db.Views.Single(x => x.Name == "ActiveCustomers");
            int count = db.GetDatabaseObjectCount();
            // Adding to a view's Triggers list is enough for GetAllTriggers and
            // GetDatabaseObjectCount to include it, each counting it once.
            view.Triggers.Add(new Trigger { Name = "TR_ActiveCustomers_Insert", ParentTable = view });
            Assert.Equal(new[] { "TR_ActiveCustomers_Insert", "TR_Orders_Audit" }, db.GetAllTriggers().Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(count + 1, db.GetDatabaseObjectCount());
            var customer = db.Tables.Single(x => x.Name == "Customer");
            Assert.Equal(new[] { "CustomerId", "Code", "Name", "Email", "Active", "Credit" }, customer.Columns.Select(x => x.Name));
            // Names are sorted ordinally. The index kind is spelled NonClustredConstraint, as the
            // type is named.
            Assert.Equal(new[] { "CK_Customer_Credit:CheckConstraint", "DF_Customer_Active:DefaultConstraint", "DF_Customer_Credit:DefaultConstraint", "IX_Customer_Name:NonClustredConstraint",
                "PK_Customer:PrimaryKeyConstraint", "UQ_Customer_Code:UniqueConstraint", "UX_Customer_Email:UniqueConstraint" },
                customer.Constraints.Select(x => x.Name + ":" + x.GetType().Name).OrderBy(x => x, StringComparer.Ordinal));
            var index = customer.Constraints.Single(x => x.Name == "IX_Customer_Name");
            // IX_Customer_Name keys on Name alone, includes Email, and carries a filter on the
            // Active column.
            Assert.Equal("Name|Email", index.Columns.Single().Name + "|" + index.Includes.Single().Name);
            Assert.Contains("active", index.FilterDefinition, StringComparison.OrdinalIgnoreCase);
            // The unique constraint has NotIndex true, while the unique index UX_Customer_Email
            // has it false. The scripting test shows that the first becomes ALTER TABLE and the
            // second CREATE INDEX.
            Assert.True(((UniqueConstraint)customer.Constraints.Single(x => x.Name == "UQ_Customer_Code")).NotIndex);
            Assert.False(((UniqueConstraint)customer.Constraints.Single(x => x.Name == "UX_Customer_Email")).NotIndex);
            var level = db.Views.Cast<DatabaseObject>().Concat(db.Functions).ToDictionary(x => x.Name, x => x.DependencyLevel);
            // Levels must rise along the chain ActiveCustomers, CustomerTotals, BigCustomers, and
            // the joined dictionary serves as the failure message.
            Assert.True(level["ActiveCustomers"] < level["CustomerTotals"] && level["CustomerTotals"] < level["BigCustomers"], string.Join(", ", level));
            // Tables appear among a view's dependencies too, not only other views.
            Assert.Contains(db.Views.Single(x => x.Name == "CustomerTotals").Dependancys, x => x.Name == "Orders");
        }

        [Fact]
        public void ScanSkipsVetoedNames()
        {
            var db = new Database(dbs.Full);
            // The handler returns false to veto a name. Vetoing Orders also leaves no triggers,
            // since the only trigger in Full sits on Orders.
            db.BeforeItemAdd += (s, name) => name != "Orders";
            db.LoadDatabaseObjectsFromDatabase();
            Assert.DoesNotContain(db.Tables, x => x.Name == "Orders");
            Assert.Empty(db.GetAllTriggers());
        }

        [Fact]
        public void DbmlLoadKeepsOnlyObjectsThatExist()
        {
            var file = Path.GetTempFileName();
            // The DBML lists dbo.Customer with one column, dbo.ActiveCustomers entered as a table,
            // the OrderCount function, and two names that do not exist.
            File.WriteAllText(file, "<Database xmlns=\"http://schemas.microsoft.com/linqtosql/dbml/2007\"><Table Name=\"dbo.Customer\"><Type><Column Name=\"Name\" DbType=\"NVarChar(100)\" /></Type></Table>" +
                "<Table Name=\"dbo.ActiveCustomers\" /><Table Name=\"dbo.Gone\" /><Function Name=\"dbo.OrderCount\" /><Function Name=\"dbo.Missing\" /></Database>");
            var db = new Database(dbs.Full);
            // A two-column archive.Customer is added, so that a match by bare name would pick the
            // wrong table. The finally block removes it even when loading throws, because the
            // fixture database is shared.
            using (var sql = new DatabaseHelper(dbs.Full)) sql.RunSQLCode("CREATE SCHEMA archive\nGO\nCREATE TABLE archive.Customer (CustomerId int NOT NULL, Closed datetime NULL)");
            try { db.LoadDatabaseObjectsFromDBML(file); }
            finally { using (var sql = new DatabaseHelper(dbs.Full)) sql.RunSQLCode("DROP TABLE archive.Customer\nGO\nDROP SCHEMA archive"); }
            // Customer keeps its six database columns rather than the single DBML column.
            // ActiveCustomers is filed as a view, and Gone and Missing are left out.
            Assert.Equal("Customer:6", string.Join(",", db.Tables.Select(x => x.Name + ":" + x.Columns.Count)));
            Assert.Equal("ActiveCustomers", db.Views.Single().Name);
            Assert.Equal("OrderCount:FN", string.Join(",", db.Functions.Select(x => x.Name + ":" + x.Type)));
        }

        [Fact]
        public void CompareReportsExactlyTheMissingObjects()
        {
            var from = Scan(dbs.Full);
            var to = Scan(dbs.Partial);
            var output = new MemoryStream();
            // The two-second span and the extra lines are passed in, and the report is read back
            // as UTF-8.
            DatabaseCompare.CompareAndWriteResult(from, to, output, TimeSpan.FromSeconds(2), new List<string> { "extra line" });
            var report = System.Text.Encoding.UTF8.GetString(output.ToArray());
            Assert.Contains("extra line", report);
            // Full has 11 objects: 3 tables, 2 views, 4 functions, 1 user-defined type and 1
            // trigger. Partial is missing 4 of them, one of each dropped kind.
            Assert.Contains("Total objects: 11", report);
            Assert.Contains("Total missing: 4", report);
            // The header and the list are written with the platform newline, so the expected text
            // is converted before matching.
            Assert.Contains("-----------------------> Missing tables 1: (Table name)\r\nAuditLog\r\n".Replace("\r\n", Environment.NewLine), report);
            Assert.Contains("CustomerTotals" + Environment.NewLine, report);
            // Functions are listed with their type code, and triggers with their parent table.
            Assert.Contains("BigCustomers - IF", report);
            Assert.Contains("TR_Orders_Audit - Orders", report);
            Assert.Contains("Missing: 0 User defined types", report);
        }

        [Fact]
        public void ConstraintScriptsOfEachKind()
        {
            // Each constraint scripts itself. Key and default constraints become ALTER TABLE
            // statements and indexes become CREATE INDEX; filter and check text is compared as the
            // server returns it.
            var c = Scan(dbs.Full).Tables.Single(x => x.Name == "Customer").Constraints.ToDictionary(x => x.Name, x => x.ScriptConstraint());
            Assert.Equal("ALTER TABLE [dbo].[Customer] ADD CONSTRAINT [PK_Customer] PRIMARY KEY CLUSTERED ([CustomerId])", c["PK_Customer"]);
            Assert.Equal("ALTER TABLE [dbo].[Customer] ADD CONSTRAINT [UQ_Customer_Code] UNIQUE NONCLUSTERED ([Code])", c["UQ_Customer_Code"]);
            Assert.Equal("CREATE UNIQUE NONCLUSTERED INDEX [UX_Customer_Email] ON [dbo].[Customer] ([Email]) WHERE (email IS NOT NULL)", c["UX_Customer_Email"]);
            Assert.Equal("CREATE NONCLUSTERED INDEX [IX_Customer_Name] ON [dbo].[Customer] ([Name]) INCLUDE ([Email]) WHERE (active = (1))", c["IX_Customer_Name"]);
            Assert.Equal("ALTER TABLE [dbo].[Customer] ADD CONSTRAINT [DF_Customer_Active] DEFAULT (1) FOR [Active]", c["DF_Customer_Active"]);
            Assert.Equal("ALTER TABLE [dbo].[Customer] WITH NOCHECK ADD CONSTRAINT [CK_Customer_Credit] CHECK ((credit >= (0)))", c["CK_Customer_Credit"]);
        }

        [Fact]
        public void BackupWritesScriptsDataAndInfoIntoZip()
        {
            var output = new MemoryStream();
            // The backup writes one zip to the stream, containing numbered .sql scripts,
            // data/<table>.data entries and info.txt.
            new DatabaseBackupToStream { SourceConnectionString = dbs.Full }.StartMigration(output);
            var entries = new Dictionary<string, byte[]>();
            using (var zip = new ZipInputStream(new MemoryStream(output.ToArray())))
                for (ZipEntry e; (e = zip.GetNextEntry()) != null;)
                {
                    var ms = new MemoryStream(); zip.CopyTo(ms); entries[e.Name] = ms.ToArray();
                }
            string Text(string name) => System.Text.Encoding.Default.GetString(entries[name]);
            // Script order comes from the leading digits of each .sql entry name, and int.Parse
            // requires every such entry to start with a number. The names are then kept in that
            // order with the digits stripped.
            var order = entries.Keys.Where(x => x.EndsWith(".sql")).OrderBy(x => int.Parse(new string(x.TakeWhile(char.IsDigit).ToArray()))).Select(x => x.TrimStart("0123456789".ToCharArray())).ToList();
            string Script(string name) => Text(entries.Keys.Single(x => x.TrimStart("0123456789".ToCharArray()) == name + ".sql"));
            // The user-defined type is scripted first, ahead of Customer, whose Code column uses
            // it.
            Assert.Equal("CustomerCode.sql", order[0]);
            Assert.Contains("CREATE TABLE [dbo].[Orders]", Script("Orders"));
            Assert.Contains("[OrderId] int IDENTITY(1, 1) NOT NULL", Script("Orders"));
            Assert.Contains("[Code] CustomerCode NOT NULL", Script("Customer"));
            // Views and functions are scripted in the same dependency order that the scan test
            // checks.
            Assert.True(order.IndexOf("ActiveCustomers.sql") < order.IndexOf("CustomerTotals.sql") && order.IndexOf("CustomerTotals.sql") < order.IndexOf("BigCustomers.sql"));
            Assert.Contains("INSERT INTO", Script("TR_Orders_Audit"));
            Assert.Contains("UNIQUE NONCLUSTERED", Script("UQ_Customer_Code"));
            Assert.Contains("Database Name: ", Text("info.txt"));
            Assert.Contains("RETURNS @result TABLE", Script("LargeOrders"));
            // Each of the three data entries deserializes to a single table holding three rows.
            var rows = new[] { "Customer", "Orders", "AuditLog" }.Select(t => ProtoBuf.Data.DataSerializer.Deserialize(new MemoryStream(entries["data/" + t + ".data"])).Single().Rows.Count);
            Assert.Equal(new[] { 3, 3, 3 }, rows);
            // Without a SourceConnectionString the backup refuses to start.
            Assert.Throws<InvalidOperationException>(() => new DatabaseBackupToStream().StartMigration());
        }

        [Fact]
        public async Task BcpExportThenImportRoundTripsTable()
        {
            // Prepending the stub folder puts its bcp program ahead of any other program of that
            // name on this process's PATH.
            Environment.SetEnvironmentVariable("PATH", ScanDatabases.Find("stubs/Bcp") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var file = Path.GetTempFileName();
            // Partial is used so that row changes here leave Full unchanged, since the backup test
            // checks Full's row counts.
            var bcp = new BCPWrapper { ConnectionString = new SqlConnectionStringBuilder(dbs.Partial) };
            bcp.Export("Customer", file);
            // The rows captured right after export are the expected result of the import.
            var before = Rows(dbs.Partial);
            using (var db = new DatabaseHelper(dbs.Partial)) db.RunSQLCode("DELETE FROM Orders\nGO\nDELETE FROM Customer");
            bcp.Import("Customer", file);
            Assert.Equal(before, Rows(dbs.Partial));
            // MaxCopy 1 limits the export to one row, so after re-import only the first row by
            // CustomerId remains.
            bcp.MaxCopy = 1;
            bcp.Export("Customer", file);
            using (var db = new DatabaseHelper(dbs.Partial)) db.RunSQLCode("DELETE FROM Customer");
            bcp.Import("Customer", file);
            Assert.Equal(before.Take(1), Rows(dbs.Partial));
            // Assert.Throws matches the exact type, so the import failure must be a plain
            // Exception.
            Assert.Throws<Exception>(() => bcp.Import("NoSuchTable", file));
            var noisy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A script that writes 200000 bytes of Error lines to standard error is run as the bcp
            // program, and chmod makes it executable.
            File.WriteAllText(noisy, "#!/bin/sh\nyes Error | head -c 200000 >&2\n");
            using (var chmod = System.Diagnostics.Process.Start("chmod", "+x " + noisy)) chmod.WaitForExit();
            var export = Task.Run(() => new BCPWrapper(noisy) { ConnectionString = bcp.ConnectionString }.Export("Customer", file));
            // The export must finish within 30 seconds despite that much error output. Awaiting it
            // afterwards rethrows anything it raised.
            Assert.Same(export, await Task.WhenAny(export, Task.Delay(30000)));
            await export;
            File.Delete(noisy);
        }

        /// <summary>
        /// Each Customer row, ordered by CustomerId, becomes its columns joined with | in invariant
        /// formatting. This lets the lists compare equal across export and import regardless of
        /// culture.
        /// </summary>
        static List<string> Rows(string cs)
        {
            var rows = new List<string>();
            using (var db = new DatabaseHelper(cs))
            using (var cmd = db.CreateSQLCommand())
            {
                cmd.CommandText = "SELECT CustomerId, Code, Name, Email, Active, Credit FROM Customer ORDER BY CustomerId";
                using (var rd = cmd.ExecuteReader()) while (rd.Read()) rows.Add(string.Join("|", Enumerable.Range(0, rd.FieldCount).Select(i => Convert.ToString(rd[i], System.Globalization.CultureInfo.InvariantCulture))));
            }
            return rows;
        }
    }
}
