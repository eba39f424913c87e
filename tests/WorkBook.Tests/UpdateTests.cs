/*
 * Drives the update components end to end. Access files built on the fly by Mdb and zipped by Pack
 * play the release list, the patch set, the static data, the backend package and the front end.
 * Each test that needs SQL Server gets a fresh database from NewDatabase and drops it in finally.
 * Downloads are answered by DownloadHost, which the code reaches because it replaces the process's
 * default web proxy. Folders from NewDir are deleted in Dispose, which xUnit calls after each test
 * because it builds a new instance per test. Run starts a full update, answers its prompts and
 * waits for it to finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using WorkBook.Access;
using WorkBook.SQL;
using WorkBook.Update;
using Xunit;

namespace WorkBook.Tests
{
    /// <summary>Update packages, front-end file and full update on the Jet and SQL Server stand-ins; downloads come from DownloadHost.</summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Every folder handed out by NewDir, deleted recursively in Dispose.
        /// </summary>
        readonly List<string> dirs = new List<string>();
        /// <summary>
        /// Has no Initial Catalog, so callers append the database they want, master included.
        /// </summary>
        static readonly string Server = Environment.GetEnvironmentVariable("WORKBOOK_TEST_SERVER") ?? "Data Source=127.0.0.1,14330;User ID=x;Password=x";
        /// <summary>
        /// Eight placeholders, matching the eight columns of UpdPackReleasePatchList in order.
        /// </summary>
        const string Release = "INSERT INTO UpdPackReleasePatchList VALUES (?, ?, ?, ?, ?, ?, ?, ?)";
        /// <summary>
        /// Seven placeholders: PatchId, BuildNo, BuildPatch, SqlCode, Comment, AllowError and
        /// BeforeStatic. UpdateNo, CreateDate, CreatedBy and MdeOnly are fixed.
        /// </summary>
        const string PatchRow = "INSERT INTO UpdPatchMaster VALUES (?, ?, 1, ?, ?, ?, ?, #2026-01-02#, 'dev', false, ?)";
        /// <summary>
        /// GetSysVal matches a row by Name or by Number written as text. SystemIsClosed is 1 only
        /// when the SystemIsClosed value is exactly '1'. NewDatabase creates both functions, and
        /// the backend package's update procedure recreates them in the database it produces.
        /// </summary>
        static readonly string[] SysValFunctions = {
            "CREATE FUNCTION dbo.GetSysVal(@NameOrNumber nvarchar(255))\nRETURNS nvarchar(max)\nAS\nBEGIN\n    RETURN (SELECT TOP 1 Value FROM dbo.SysVal WHERE Name = @NameOrNumber OR CAST(Number AS nvarchar(255)) = @NameOrNumber)\nEND",
            "CREATE FUNCTION dbo.SystemIsClosed()\nRETURNS bit\nAS\nBEGIN\n    RETURN (SELECT CAST(CASE WHEN dbo.GetSysVal(N'SystemIsClosed') = N'1' THEN 1 ELSE 0 END AS bit))\nEND" };

        string NewDir()
        {
            // The "N" format gives 32 hex digits, so parallel tests never share a folder.
            var dir = Path.Combine(Path.GetTempPath(), "wbu" + Guid.NewGuid().ToString("N"));
            dirs.Add(dir);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose() { foreach (var dir in dirs) Directory.Delete(dir, true); }

        /// <summary>An ".mdb" made by running the statements, each followed by the values of its ? parameters.</summary>
        static string Mdb(string path, params object[] script)
        {
            // Truncating the file to zero bytes discards anything a previous call left at this
            // path.
            File.WriteAllBytes(path, new byte[0]);
            using (var conn = new AccessHelper(path).CreateConnection())
                for (int i = 0; i < script.Length; i++)
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = (string)script[i];
                        // Counts the '?' marks in the statement and takes that many following
                        // script items as values, naming them @p0, @p1 and so on, while moving i
                        // past them. Release, for example, has eight marks, so the eight values
                        // after it are consumed and the loop resumes at the next statement. A '?'
                        // inside a literal would be counted too.
                        for (int n = cmd.CommandText.Count(ch => ch == '?'); n > 0; n--) cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, script[++i]);
                        cmd.ExecuteNonQuery();
                    }
            return path;
        }

        /// <summary>A package: the file (or a folder's content) zipped.</summary>
        static string Pack(string path)
        {
            var zip = path + ".zip";
            // Any earlier zip at this path is removed first, so a rebuilt package never keeps old
            // entries.
            File.Delete(zip);
            // A folder is zipped recursively with entry names relative to it. A single file goes
            // through the Zip helper.
            if (Directory.Exists(path)) new FastZip().CreateZip(zip, path, true, null);
            else Zip.AddFileToZip(path, zip);
            return zip;
        }

        /// <summary>The first column of every row, joined by commas.</summary>
        static string Scalar(string cs, string sql)
        {
            var values = new List<string>();
            using (var h = new DatabaseHelper(cs))
            using (var cmd = h.CreateSQLCommand())
            {
                cmd.CommandText = sql;
                // Convert.ToString turns a NULL into an empty string, so a NULL row shows up as an
                // empty item between commas.
                using (var rd = cmd.ExecuteReader()) while (rd.Read()) values.Add(Convert.ToString(rd[0]));
            }
            return string.Join(",", values);
        }

        /// <summary>A database at the given build and patch, with system variables, the close flag and a table of its own.</summary>
        static string NewDatabase(int build, int patch, params string[] sysVars)
        {
            var name = "wbupd" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Exception ex = null;
            using (var master = new DatabaseHelper(Server + ";Initial Catalog=master"))
                Assert.True(master.CreateDatabase(name, null, ref ex), ex?.Message);
            var cs = Server + ";Initial Catalog=" + name;
            using (var h = new DatabaseHelper(cs))
            {
                // Batches are separated by GO lines. Customer is data that only this database has,
                // which later shows whether the original database is the one left in place.
                h.RunSQLCode("CREATE TABLE wbVersion (BuildNo int NOT NULL, BuildPatch int NOT NULL)\nGO\nCREATE TABLE dbo.SysVal (Number int NOT NULL PRIMARY KEY, Name nvarchar(255) NOT NULL, Value nvarchar(max) NULL)\nGO\n" +
                    string.Join("\nGO\n", SysValFunctions) + "\nGO\nCREATE TABLE Customer (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL)");
                h.AddBuild(build);
                h.SetBuildPatch(build, patch);
                // sysVars is read as name/value pairs. For example, ("ProductionDatabase", "1",
                // "791", "0") sets two variables, and an odd trailing item is ignored.
                for (int i = 0; i + 1 < sysVars.Length; i += 2) h.SetSysVariable(sysVars[i], sysVars[i + 1]);
            }
            // Clearing the pools leaves no idle connection attached to the new database, which
            // would block renaming or dropping it later.
            SqlConnection.ClearAllPools();
            return cs;
        }

        static void Drop(string cs)
        {
            // Pooled connections are released first for the same reason before the drop.
            SqlConnection.ClearAllPools();
            using (var master = new DatabaseHelper(Server + ";Initial Catalog=master")) master.DropDatabase(new SqlConnectionStringBuilder(cs).InitialCatalog);
        }

        static string PackList(string dir)
        {
            // Holds two releases: 803006.2, active with status 1 and buildable from 803000, and
            // 803007.0, inactive with status 2 and NULL date, comment and version. It also holds
            // one check procedure for moving from 803005 to 803006.
            return Pack(Mdb(Path.Combine(dir, "packlist.mdb"),
                "CREATE TABLE UpdPackReleasePatchList (BuildNo LONG, BuildPatch LONG, BuildDate DATETIME, FromMinBuildNo LONG, Comment TEXT(255), IsActive YESNO, StatusId LONG, SLVersion TEXT(50))",
                Release, 803006, 2, new DateTime(2026, 3, 1), 803000, "March", true, 1, "8.3.6.2",
                Release, 803007, 0, DBNull.Value, 803006, DBNull.Value, false, 2, DBNull.Value,
                "CREATE TABLE UpdPackCheckProcedure (FromBuildNo LONG, ToBuildNo LONG, SpName TEXT(50), SpCode MEMO, IsActive YESNO, UpdateDate DATETIME, UpdateType LONG)",
                "INSERT INTO UpdPackCheckProcedure VALUES (?, ?, ?, ?, true, #2026-03-01#, 1)", 803005, 803006, "CheckUpdate", "CREATE PROCEDURE CheckUpdate AS SELECT 0"));
        }

        /// <summary>Patches of build 803006: 1 before static data (a table and the deploy procedure), 2 after it.</summary>
        static string Patches(string dir, string lastPatch)
        {
            // Rows go in as PatchId 2, 1, 3, so a result ordered 1, 2, 3 proves the wrapper sorts
            // them. lastPatch becomes patch 2's code. Patch 3 is not valid SQL but allows errors,
            // and it shares BuildPatch 2.
            return Pack(Mdb(Path.Combine(dir, "patch.mdb"),
                "CREATE TABLE UpdPatchMaster (PatchId LONG, BuildNo LONG, UpdateNo LONG, BuildPatch LONG, SqlCode MEMO, Comment TEXT(255), AllowError YESNO, CreateDate DATETIME, CreatedBy TEXT(50), MdeOnly YESNO, BeforeStatic YESNO)",
                PatchRow, 2, 803006, 2, lastPatch, "general update", false, false,
                PatchRow, 1, 803006, 1, "CREATE TABLE Lookup (Id int NOT NULL, Name nvarchar(50) NULL)\nGO\nCREATE PROCEDURE StaticDataDeploy AS UPDATE Lookup SET Name = UPPER(Name)", "lookup", false, true,
                PatchRow, 3, 803006, 2, "THIS IS NOT SQL", "allowed to fail", true, false));
        }

        static string StaticData(string dir)
        {
            // Both names are lower case, so StaticDataDeploy's UPPER shows whether the deploy
            // procedure ran after the copy.
            return Pack(Mdb(Path.Combine(dir, "static.mdb"), "CREATE TABLE Lookup (Id LONG, Name TEXT(50))", "INSERT INTO Lookup VALUES (1, 'alpha')", "INSERT INTO Lookup VALUES (2, 'beta')"));
        }

        /// <summary>The backend package: the rename and update procedures (the update returns the given code) and the tables of the new database.</summary>
        static string UpdatePackage(string dir, int code)
        {
            // The update procedure's SysVal functions are embedded inside an N'...' literal for
            // EXEC, so their own quotes are doubled. It writes one progress row naming the old
            // database, then selects code as its result. The package's wbVersion starts at
            // 803005.3 and its SysVal has Updated set to 'no'.
            return Pack(Mdb(Path.Combine(dir, "package.mdb"),
                "CREATE TABLE tmpReleasePackage (ObjName TEXT(128), SqlCODE MEMO)",
                "INSERT INTO tmpReleasePackage VALUES ('UTL_RenameDB', ?)", "CREATE PROCEDURE UTL_RenameDB @From sysname, @To sysname AS BEGIN DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@From) + N' MODIFY NAME = ' + QUOTENAME(@To); EXEC (@sql) END",
                "INSERT INTO tmpReleasePackage VALUES ('BackendUpdateExecute', ?)", "CREATE PROCEDURE BackendUpdateExecute @Old sysname, @BuildNo int, @ExcludeBackup bit, @Encrypt bit AS BEGIN " + string.Concat(SysValFunctions.Select(f => "EXEC (N'" + f.Replace("'", "''") + "'); ")) + "INSERT INTO tmpUpdateProgress (RecId, ExecDescr, RaiseMsg) VALUES (1, 'Copied from ' + @Old, 1); SELECT " + code + " END",
                "CREATE TABLE wbVersion (BuildNo LONG NOT NULL, BuildPatch LONG NOT NULL)", "INSERT INTO wbVersion VALUES (803005, 3)",
                "CREATE TABLE SysVal (Number LONG NOT NULL, Name TEXT(255) NOT NULL, [Value] MEMO)", "INSERT INTO SysVal VALUES (1, 'Updated', 'no')",
                "CREATE TABLE tmpUpdateProgress (RecId LONG NOT NULL, ExecDescr TEXT(255), RaiseMsg YESNO NOT NULL)"));
        }

        [Fact]
        public void FrontendFileIsLocatedAndRead()
        {
            var desktop = NewDir();
            var old = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            // The front end is looked for on the desktop named by XDG_DESKTOP_DIR; the old value
            // is restored in finally.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                Mdb(Path.Combine(desktop, "workbook.mde"), "CREATE TABLE StartupConnStr (ConnStr MEMO)", "INSERT INTO StartupConnStr VALUES (?)", "DRIVER=SQL Server;SERVER=127.0.0.1,14330;DATABASE=WB;UID=wb;PWD=secret",
                    "CREATE TABLE ConnStringUID (UID LONG)", "INSERT INTO ConnStringUID VALUES (3)", "INSERT INTO ConnStringUID VALUES (7)");
                var path = Workbook.LocateFrontend();
                // The located path is expected to join the folder and file name with a backslash.
                Assert.Equal(desktop + @"\workbook.mde", path);
                // The ODBC-style SERVER/DATABASE/UID/PWD text stored in the file comes back in
                // SqlClient key names.
                Assert.Equal("Data Source=127.0.0.1,14330;Initial Catalog=WB;User ID=wb;Password=secret", Workbook.GetConnectionStringFromWorkBookFile(path));
                // With rows 3 and 7 in ConnStringUID, the reported UID is 7.
                Assert.Equal(7, Workbook.GetLastLoggedeInUID(path));
                // A file that does not exist gives 0 rather than an error.
                Assert.Equal(0, Workbook.GetLastLoggedeInUID(Path.Combine(desktop, "none.mde")));
            }
            finally { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", old); }
        }

        [Fact]
        public void ReleaseListIsDownloadedAndRead()
        {
            var dir = NewDir();
            using (var host = new DownloadHost())
            {
                // The parameterless wrapper is expected to download the list from this key through
                // the proxy.
                host.Files["http://files.example/packlist.zip"] = File.ReadAllBytes(PackList(dir));
                var list = new UpdatePackListWrapper();
                // Status 1 reads as Stable and status 2 as Preview, and rows keep the table's
                // order.
                Assert.Equal(new[] { "803006.2 Stable", "803007.0 Preview" }, list.UpdatePackReleaseList.Select(r => r.BuildNo + "." + r.BuildPatch + " " + r.Status));
                Assert.Equal(new DateTime(2026, 3, 1), list.UpdatePackReleaseList[0].BuildDate);
                // A NULL Comment stays null after loading.
                Assert.Null(list.UpdatePackReleaseList[1].Comment);
                Assert.Equal("CheckUpdate", list.UpdatePackCheckProcudureList.Single().SPName);
                File.WriteAllText(Path.Combine(dir, "bad.mdb"), "no database");
                // A zip that holds something other than an Access database is refused as an
                // invalid file.
                Assert.Throws<UpdatePackListWrapper.UpdatePackInvalidFileException>(() => new UpdatePackListWrapper(Pack(Path.Combine(dir, "bad.mdb"))));
                // A URL the host does not know gets a 404 reply, which surfaces as a load
                // exception.
                Assert.Throws<UpdatePackListWrapper.UpdatePackLoadExecption>(() => new UpdatePackListWrapper(new Uri("http://files.example/no.zip")));
            }
        }

        [Fact]
        public void PatchesAndStaticDataApplyInOrder()
        {
            var dir = NewDir();
            // The database starts at build 803006, patch 0.
            var cs = NewDatabase(803006, 0);
            try
            {
                using (var pw = new PatchWrapper(Patches(dir, "INSERT INTO Lookup (Id, Name) VALUES (3, 'gamma')")))
                using (var sd = new StaticDataWrapper(StaticData(dir)))
                using (var dbh = new DatabaseHelper(cs))
                using (var trans = dbh.BeginTransaction())
                {
                    Assert.Equal(new[] { 1, 2, 3 }, pw.GetPatches().Select(p => p.PatchId));
                    // Passing true applies only the patches marked BeforeStatic, here patch 1, so
                    // the build patch becomes 1.
                    pw.PatchDatabase(dbh, 0, true);
                    Assert.Equal(1, dbh.GetDatabaseBuildPatchNo());
                    // Copying static data is expected to run StaticDataDeploy, the procedure patch
                    // 1 created, which upper-cases alpha and beta.
                    sd.CopyStaticData(dbh);
                    // Passing false applies patches 2 and 3. Patch 3 fails but allows errors, and
                    // both set BuildPatch 2.
                    pw.PatchDatabase(dbh, 0, false);
                    trans.Commit();
                }
                Assert.Equal("2", Scalar(cs, "SELECT MAX(BuildPatch) FROM wbVersion"));
                // gamma is inserted by patch 2 after the deploy ran, so it keeps its lower case:
                // ALPHA,BETA,gamma.
                Assert.Equal("ALPHA,BETA,gamma", Scalar(cs, "SELECT Name FROM Lookup ORDER BY Id"));
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void PackageOfTwoFilesIsRefusedAndRemoved()
        {
            var dir = NewDir();
            var name = Path.GetFileName(dir);
            Directory.CreateDirectory(Path.Combine(dir, "two"));
            // Both files are named after the unique test folder, so the search at the end cannot
            // match another test's files.
            File.WriteAllText(Path.Combine(dir, "two", name + ".a"), "a");
            File.WriteAllText(Path.Combine(dir, "two", name + ".b"), "b");
            var zip = Pack(Path.Combine(dir, "two"));
            // Each wrapper type must refuse a package holding more than one file.
            Assert.Throws<InvalidOperationException>(() => new PatchWrapper(zip));
            Assert.Throws<InvalidOperationException>(() => new StaticDataWrapper(zip));
            Assert.Throws<InvalidOperationException>(() => new UpdatePackageWrapper(zip));
            // No folder under the temp path may still hold the extracted file, so every refusing
            // wrapper removes what it unpacked.
            Assert.DoesNotContain(Directory.GetDirectories(Path.GetTempPath()), d => File.Exists(Path.Combine(d, name + ".a")));
        }

        [Fact]
        public void ObjectCodeIsLookedUpInDownloadedPackage()
        {
            var dir = NewDir();
            using (var host = new DownloadHost())
            {
                // Packages are looked up by build number and patch number; only patch 2 of build
                // 803006 is served here.
                host.Files["http://files.example/803006/UpdatePackage_2.c"] = File.ReadAllBytes(Pack(Mdb(Path.Combine(dir, "package.mdb"),
                    "CREATE TABLE tmpReleasePackage (ObjName TEXT(128), SqlCODE MEMO)", "INSERT INTO tmpReleasePackage VALUES ('UTL_RenameDB', 'CREATE PROCEDURE UTL_RenameDB AS RETURN 0')")));
                using (var package = new UpdatePackageWrapper(803006, 2))
                {
                    // Object names are matched without regard to case.
                    Assert.Equal("CREATE PROCEDURE UTL_RenameDB AS RETURN 0", package.GetSQLCodeFromObjName("utl_renamedb"));
                    Assert.Null(package.GetSQLCodeFromObjName("Missing"));
                }
                // Patch 3 is not served, so opening it fails with this exception type.
                Assert.Throws<UpdatePackageWrapper.StaticDataWrapperOpenExecption>(() => new UpdatePackageWrapper(803006, 3));
            }
        }

        [Fact]
        public void FrontendIsLinkedHiddenAndConnected()
        {
            var dir = NewDir();
            // Build 7040, patch 4, a build number unrelated to the release list.
            var cs = NewDatabase(7040, 4);
            try
            {
                // Customer starts as a local table. StartupConnStr holds 'old', and sysUpdate has
                // both flags set and wbSubVersion 6.
                var zip = Pack(Mdb(Path.Combine(dir, "workbook.mde"), "CREATE TABLE Customer (Id LONG, Name TEXT(50))", "CREATE TABLE StartupConnStr (ConnStr MEMO)", "INSERT INTO StartupConnStr VALUES ('old')",
                    "CREATE TABLE sysUpdate (wbReconnect YESNO, wbCloseNow YESNO, wbSubVersion LONG)", "INSERT INTO sysUpdate VALUES (true, true, 6)"));
                using (var front = new FrontendWrapper(zip))
                {
                    front.LinkAllTables(cs);
                    front.HideAllTables();
                    front.SetConnectionString(cs);
                    front.SetFrontendReady();
                    front.SyncPatchNumberWithServer(cs);
                    using (var conn = new AccessHelper(front.FileName).CreateConnection())
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Name, Type, Flags, ForeignName FROM MSysObjects WHERE Name IN ('Customer', 'wbVersion', 'sysUpdate') ORDER BY Name";
                        var rows = new List<string>();
                        using (var rd = cmd.ExecuteReader()) while (rd.Read()) rows.Add(string.Join(":", rd[0], rd[1], rd[2], rd[3]));
                        // Customer and wbVersion are expected as type-4 entries pointing at their
                        // dbo tables. sysUpdate stays local with type 1, and all three carry the
                        // same Flags value.
                        Assert.Equal(new[] { "Customer:4:8:dbo.Customer", "sysUpdate:1:8:", "wbVersion:4:8:dbo.wbVersion" }, rows);
                        cmd.CommandText = "SELECT COUNT(*) FROM sysUpdate WHERE wbReconnect = false AND wbCloseNow = false";
                        // SetFrontendReady must have cleared both wbReconnect and wbCloseNow.
                        Assert.Equal(1, Convert.ToInt32(cmd.ExecuteScalar()));
                    }
                    // SyncPatchNumberWithServer copies wbSubVersion 6 into the server's
                    // BuildPatch, replacing 4.
                    Assert.Equal("6", Scalar(cs, "SELECT BuildPatch FROM wbVersion"));
                    Assert.Equal(new SqlConnectionStringBuilder(cs).InitialCatalog, new SqlConnectionStringBuilder(Workbook.GetConnectionStringFromWorkBookFile(front.FileName)).InitialCatalog);
                    // Only the exact Exception type passes Assert.Throws, not a subclass.
                    Assert.Throws<Exception>(() => new FrontendWrapper(Path.Combine(dir, "none.mde"), false).HideAllTables());
                }
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void WebAccessGetsItsConnectionString()
        {
            var dir = NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "site", "webaccess", "wbinet"));
            // The template sets cnStr to GConnString; the wrapper writes its result to cnstr.asp
            // next to it.
            File.WriteAllText(Path.Combine(dir, "site", "webaccess", "wbinet", "cnstrNew.asp"), "<%\ncnStr = GConnString\n%>");
            var waw = new WebAccessWrapper(Pack(Path.Combine(dir, "site")));
            Assert.EndsWith("webaccess", waw.FolderName);
            waw.SetConnectionString("Data Source=db1;Initial Catalog=WB;User ID=wb;Password=pw");
            // The SqlClient string is rewritten in the SQLOLEDB provider form, with its keys in
            // this order.
            Assert.Contains("cnStr = \"Provider=SQLOLEDB.1;Persist Security Info=False;User ID=wb;password=pw;Initial Catalog=WB;Data Source=db1\"", File.ReadAllText(Path.Combine(waw.FolderName, "wbinet", "cnstr.asp")));
            File.WriteAllText(Path.Combine(dir, "other.txt"), "x");
            // A package whose content has no webaccess folder is refused.
            Assert.Throws<WebAccessWrapper.WebAccessWrapperOpenExecption>(() => new WebAccessWrapper(Pack(Path.Combine(dir, "other.txt"))));
        }

        [Fact]
        public void LightSiteAndV9PackageAreDownloadedAndExtracted()
        {
            var dir = NewDir();
            var site = Path.Combine(dir, "site");
            Directory.CreateDirectory(Path.Combine(site, "API"));
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><appSettings><add key=\"SilverlightCDN\" value=\"false\" /></appSettings></configuration>");
            File.WriteAllText(Path.Combine(site, "API", "web.config"), "<configuration />");
            using (var host = new DownloadHost())
            {
                host.Files["http://files.example/803006/silverlight_2.zip"] = host.Files["http://downloads.example/803006/workbookv9_2.zip"] = File.ReadAllBytes(Pack(site));
                using (var slw = new SilverlightWrapper(new Version(8, 3, 6, 2)))
                {
                    slw.EnableCDN();
                    Assert.Contains("value=\"true\"", File.ReadAllText(Path.Combine(slw.FolderName, "web.config")));
                    // Writing a clear element ahead of the setting checks that EnableCDN still
                    // finds and flips the value.
                    File.WriteAllText(Path.Combine(slw.FolderName, "web.config"),
                        "<configuration><appSettings><clear /><add key=\"SilverlightCDN\" value=\"false\" /></appSettings></configuration>");
                    slw.EnableCDN();
                    Assert.Contains("value=\"true\"", File.ReadAllText(Path.Combine(slw.FolderName, "web.config")));
                }
                var target = Path.Combine(dir, "v9");
                using (var v9 = new WorkBookV9PackageWrapper(new Version(8, 3, 6, 2))) v9.ExtractTo(target);
                // Extraction keeps subfolders, so the nested API web.config lands under the
                // target.
                Assert.True(File.Exists(Path.Combine(target, "API", "web.config")));
                var served = host.Files["http://files.example/803006/silverlight_2.zip"];
                // No temp file may still hold the downloaded zip's exact bytes, so each download
                // is deleted after use.
                Assert.DoesNotContain(new DirectoryInfo(Path.GetTempPath()).GetFiles("tmp*.tmp"),
                    f => f.Length == served.Length && File.ReadAllBytes(f.FullName).SequenceEqual(served));
                // Patch 3 is not served, so opening that version throws.
                Assert.ThrowsAny<Exception>(() => new WorkBookV9PackageWrapper(new Version(8, 3, 6, 3)));
            }
        }

        /// <summary>Runs a full update to the end and returns its completion; prompts are answered with the given response.</summary>
        static RunWorkerCompletedEventArgs Run(FullUpdateWrapper update, List<string> prompts, bool response = true)
        {
            RunWorkerCompletedEventArgs done = null;
            using (var finished = new ManualResetEvent(false))
            {
                // Prompts are raised from the worker thread, so the list is locked, and each
                // answer is set on the event args.
                update.UserPrompt += (s, e) => { lock (prompts) prompts.Add(e.Message); e.Response = response; };
                update.RunCompleted += (s, e) => { done = e; finished.Set(); };
                // Keeps the run from reporting its version to an outside service.
                update.ReportUpdateToWorkBookSoftware = false;
                update.StartWorkAsync();
                // Fails the test if no completion arrives within three minutes.
                Assert.True(finished.WaitOne(TimeSpan.FromMinutes(3)));
            }
            // Releases pooled connections so the caller's checks and the final drop are not
            // blocked.
            SqlConnection.ClearAllPools();
            return done;
        }

        [Fact]
        public void FullUpdateMovesOldBuildToRelease()
        {
            var dir = NewDir();
            // Starts at 803005.3, the build the package's check procedure moves from.
            var cs = NewDatabase(803005, 3);
            var site = Path.Combine(dir, "site");
            var v9 = Path.Combine(dir, "v9");
            Directory.CreateDirectory(site);
            Directory.CreateDirectory(Path.Combine(v9, "old"));
            File.WriteAllText(Path.Combine(site, "app_online.htm"), "on");
            File.WriteAllText(Path.Combine(site, "old.txt"), "old");
            File.WriteAllText(Path.Combine(v9, "old", "old.txt"), "old");
            Directory.CreateDirectory(Path.Combine(v9, "m", "n"));
            // The mobile location page sits two levels down in the v9 folder; the update must keep
            // it while removing other old content.
            File.WriteAllText(Path.Combine(v9, "m", "n", "mobilelocation.htm"), "kept");
            Directory.CreateDirectory(Path.Combine(dir, "light"));
            // The light site's web.config carries one placeholder connection string for the update
            // to overwrite.
            File.WriteAllText(Path.Combine(dir, "light", "web.config"), "<configuration><connectionStrings><add name=\"WB\" connectionString=\"x\" /></connectionStrings></configuration>");
            try
            {
                using (var host = new DownloadHost())
                {
                    host.Files["http://downloads.example/803006/workbookv9_2.zip"] = File.ReadAllBytes(Pack(Path.Combine(dir, "light")));
                    var packList = PackList(dir);
                    var update = new FullUpdateWrapper(cs, new UpdatePackListWrapper(packList).UpdatePackReleaseList[0])
                    {
                        Backend = true, PatchData = true, StaticData = true, Frontend = true, Silverlight = true, UpdateV9 = true, UseLocalDataFiles = true,
                        NewSilverlightPath = site, NewV9WebsiteDirectory = v9, LocalDataUpdatePackList = packList, LocalDataPatchData = Patches(dir, "CREATE PROCEDURE GenerelUpdate @Force int AS UPDATE dbo.SysVal SET Value = 'run' WHERE Name = 'Updated'"),
                        LocalDataStaticData = StaticData(dir), LocalDataSilverlight = Pack(Path.Combine(dir, "light")),
                        LocalDataUpdatePack = UpdatePackage(dir, 0)
                    };
                    var prompts = new List<string>();
                    var done = Run(update, prompts);
                    Assert.Null(done.Error);
                    Assert.False(update.DidRollback);
                    // With Frontend requested but no front end supplied, the run only reports
                    // through a prompt that it skips that step.
                    Assert.Contains(prompts, p => p.Contains("Frontend will be skiped"));
                }
                // The highest build in wbVersion must now be 803006 at patch 2.
                Assert.Equal("803006.2", Scalar(cs, "SELECT CONVERT(varchar(20), BuildNo) + '.' + CONVERT(varchar(10), BuildPatch) FROM wbVersion WHERE BuildNo = (SELECT MAX(BuildNo) FROM wbVersion)"));
                Assert.Equal("ALPHA,BETA", Scalar(cs, "SELECT Name FROM Lookup ORDER BY Id"));
                // GenerelUpdate, defined by patch 2, set Updated to 'run', and the system is not
                // left closed.
                Assert.Equal("run|False", Scalar(cs, "SELECT dbo.GetSysVal('Updated')") + "|" + Scalar(cs, "SELECT dbo.SystemIsClosed()"));
                // In LIKE, '_' matches any one character, so this counts any database named after
                // the test database plus at least one more character. None may be left behind.
                Assert.Equal("0", Scalar(Server + ";Initial Catalog=master", "SELECT COUNT(*) FROM sys.databases WHERE name LIKE '" + new SqlConnectionStringBuilder(cs).InitialCatalog + "_%'"));
                foreach (var config in new[] { Path.Combine(site, "web.config"), Path.Combine(v9, "web.config") })
                    Assert.Equal(new SqlConnectionStringBuilder(cs).ConnectionString, new XmlDocument { InnerXml = File.ReadAllText(config) }.SelectSingleNode("//connectionStrings/add/@connectionString").Value);
                Assert.True(File.Exists(Path.Combine(site, "app_online.htm")));
                // app_online.htm is kept, while the old site file and the old v9 folder are gone.
                Assert.False(File.Exists(Path.Combine(site, "old.txt")) || Directory.Exists(Path.Combine(v9, "old")));
                Assert.True(File.Exists(Path.Combine(v9, "m", "n", "mobilelocation.htm")));
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void FailingPatchRollsBackTheRun()
        {
            var dir = NewDir();
            var cs = NewDatabase(803006, 0);
            try
            {
                var packList = PackList(dir);
                // Patch 2 inserts into a table that does not exist and does not allow errors.
                var update = new FullUpdateWrapper(cs, new UpdatePackListWrapper(packList).UpdatePackReleaseList[0]) { PatchData = true, UseLocalDataFiles = true, LocalDataUpdatePackList = packList, LocalDataPatchData = Patches(dir, "INSERT INTO Missing VALUES (1)") };
                var done = Run(update, new List<string>());
                Assert.Contains("Patch: 2 failed", done.Error.Message);
                Assert.True(update.DidRollback);
                // Rollback leaves BuildPatch at 0 and removes the Lookup table that patch 1 had
                // created.
                Assert.Equal("0|0", Scalar(cs, "SELECT MAX(BuildPatch) FROM wbVersion") + "|" + Scalar(cs, "SELECT COUNT(*) FROM sys.objects WHERE name = 'Lookup'"));
                using (var pw = new PatchWrapper(Patches(dir, "RAISERROR('No {Lookup} rows', 16, 1)")))
                {
                    // Patching through a connection string rather than a helper still raises the
                    // typed failure.
                    var failed = Assert.Throws<PatchWrapper.PatchWrapperPatchFailedException>(() => pw.PatchDatabase(cs, 0, false));
                    // The server's error text, braces included, must reach the exception message
                    // unchanged.
                    Assert.Contains("No {Lookup} rows", failed.Message);
                }
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void OldBuildCopiesStaticDataAndRemovesIt()
        {
            var dir = NewDir();
            // Build 802050 is older than any release in the list.
            var cs = NewDatabase(802050, 0);
            var name = Path.GetFileName(dir) + ".mdb";
            try
            {
                // Lookup and its deploy procedure are created directly, as no patches run in this
                // test.
                using (var h = new DatabaseHelper(cs))
                    h.RunSQLCode("CREATE TABLE Lookup (Id int NOT NULL, Name nvarchar(50) NULL)\nGO\n" +
                        "CREATE PROCEDURE StaticDataDeploy AS UPDATE Lookup SET Name = UPPER(Name)\nGO\n" +
                        "CREATE PROCEDURE GenerelUpdate @Force int AS RETURN 0");
                var packList = PackList(dir);
                // A release built by hand targets 802050.2, matching the database's own build.
                var release = new UpdatePackListWrapper.UpdatePackRelease
                    { BuildNo = 802050, BuildPatch = 2, Status = UpdatePackListWrapper.UpdatePackRelease.StatusCode.Stable };
                var update = new FullUpdateWrapper(cs, release) { StaticData = true, UseLocalDataFiles = true, LocalDataUpdatePackList = packList };
                update.LocalDataStaticData = Pack(Mdb(Path.Combine(dir, name),
                    "CREATE TABLE Lookup (Id LONG, Name TEXT(50))", "INSERT INTO Lookup VALUES (1, 'a')"));
                Assert.Null(Run(update, new List<string>()).Error);
                // The copied 'a' is upper-cased by the deploy procedure, and BuildPatch becomes 2.
                Assert.Equal("A|2", Scalar(cs, "SELECT Name FROM Lookup") + "|" + Scalar(cs, "SELECT BuildPatch FROM wbVersion"));
                // The extracted static data file may remain only in the test's own folder.
                Assert.DoesNotContain(Directory.GetDirectories(Path.GetTempPath()), d => d != dir && File.Exists(Path.Combine(d, name)));
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void FailedBackendUpdateRenamesOriginalBack()
        {
            var dir = NewDir();
            var cs = NewDatabase(803005, 3);
            try
            {
                var packList = PackList(dir);
                var update = new FullUpdateWrapper(cs, new UpdatePackListWrapper(packList).UpdatePackReleaseList[0])
                { Backend = true, PatchData = true, StaticData = true, UseLocalDataFiles = true, LocalDataUpdatePackList = packList, LocalDataUpdatePack = UpdatePackage(dir, 3) };
                var done = Run(update, new List<string>());
                Assert.Contains("ErrorCode: 3", done.Error.Message);
                Assert.True(update.DidRollback);
                // Build 803005 and a readable Customer table show the original database is back
                // under its name; the package's copy has no Customer table.
                Assert.Equal("803005,0", Scalar(cs, "SELECT MAX(BuildNo) FROM wbVersion") + "," + Scalar(cs, "SELECT COUNT(*) FROM Customer"));
                // No renamed or copied database may remain after the rollback.
                Assert.Equal("0", Scalar(Server + ";Initial Catalog=master", "SELECT COUNT(*) FROM sys.databases WHERE name LIKE '" + new SqlConnectionStringBuilder(cs).InitialCatalog + "_%'"));
            }
            finally { Drop(cs); }
        }

        [Fact]
        public void PreviewReleaseIsRefusedOnProductionDatabase()
        {
            var dir = NewDir();
            // ProductionDatabase is set to 1 and the variable named 791 to 0.
            var cs = NewDatabase(803006, 0, "ProductionDatabase", "1", "791", "0");
            try
            {
                // Index 1 is the 803007.0 release, which the list reports as Preview.
                var update = new FullUpdateWrapper(cs, new UpdatePackListWrapper(PackList(dir)).UpdatePackReleaseList[1]) { Backend = true, PatchData = true, StaticData = true };
                var prompts = new List<string>();
                var done = Run(update, prompts);
                Assert.Contains("AllowPreviewReleases (791)", done.Error.Message);
                Assert.True(update.DidRollback);
                // The refusal happens before any prompt is shown.
                Assert.Empty(prompts);
                Assert.Equal("803006", Scalar(cs, "SELECT MAX(BuildNo) FROM wbVersion"));
            }
            finally { Drop(cs); }
        }
    }

    /// <summary>The download hosts the code names: a loopback HTTP proxy (the process's default web proxy while it lives) answering from Files by URL.</summary>
    sealed class DownloadHost : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, read back below.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The previous default proxy, restored by Dispose.
        /// </summary>
        readonly IWebProxy saved = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Replies are looked up by the absolute URL of the request line, the form a client sends
        /// to a proxy.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public DownloadHost()
        {
            listener.Start();
            // Passing true bypasses the proxy for local addresses.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, true);
            new Thread(() =>
            {
                try
                {
                    // Serves one request per connection and closes it afterwards, as the
                    // Connection: close header announces.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var url = reader.ReadLine().Split(' ')[1];
                            // Reads and discards request headers up to the blank line; any request
                            // body is ignored.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            byte[] body;
                            bool found = Files.TryGetValue(url, out body);
                            // A miss gets 404 with a zero length, so the caller sees an HTTP error
                            // instead of waiting.
                            var head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", found ? "200 OK" : "404 Not Found", found ? body.Length : 0));
                            stream.Write(head, 0, head.Length);
                            if (found) stream.Write(body, 0, body.Length);
                        }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // The proxy is restored before the listener stops, so later requests do not go to a
            // closed port.
            WebRequest.DefaultWebProxy = saved;
            listener.Stop();
        }
    }
}
