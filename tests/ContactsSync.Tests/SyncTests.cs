/*
 * SyncFixture writes a users file and starts a MailboxServer on a port got by briefly opening a
 * loopback listener on port 0. It then creates a randomly named database through the admin
 * connection and runs Schema.sql on it, batch by batch. xUnit builds the fixture once for the
 * class and a SyncTests instance for each test. Each constructor empties the tables and reseeds
 * SysVal, so rows don't carry over between tests. Mailboxes are not cleared, which is why each
 * test uses its own users. Tests seed accounts and resources, put items in mailboxes through
 * Service, run Program.Serve for some passes and check contact tags and Ress rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ContactsSync.Helper;
using Independentsoft.Exchange;
using log4net;
using Xunit;

namespace ContactsSync.Tests
{
    /// <summary>A mailbox server on a free port and a new database with the schema, laid once for all tests.</summary>
    public sealed class SyncFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "contactsync-" + Guid.NewGuid().ToString("N"));
        readonly string adminConnection = Environment.GetEnvironmentVariable("CONTACTSSYNC_DB")
            ?? "Data Source=127.0.0.1,14330;Initial Catalog=wbMaster;User ID=wb;Password=wb";
        /// <summary>
        /// "wbtest" plus 12 hex digits of a new GUID, so two runs on one server get different
        /// databases.
        /// </summary>
        readonly string database = "wbtest" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly string ConnectionString;
        public readonly int Port;
        public readonly MailboxServer Server;

        public SyncFixture()
        {
            Directory.CreateDirectory(Dir);
            // Lines are user:password. Every user but hal has pw-user, which is what Mailbox logs
            // in with.
            File.WriteAllLines(Path.Combine(Dir, "users.txt"), new[] { "anna:pw-anna", "bo:pw-bo", "cy:pw-cy", "dan:pw-dan", "eve:pw-eve",
                "fay:pw-fay", "gus:pw-gus", "hal:7fxhpa8j84ei51etwklkzxp789v2i7mr" });
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new MailboxServer(Port, Path.Combine(Dir, "users.txt"), Path.Combine(Dir, "store"));
            Server.Start();
            Admin("CREATE DATABASE " + database);
            ConnectionString = new SqlConnectionStringBuilder(adminConnection) { InitialCatalog = database }.ConnectionString;
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
                // A batch ends at a newline followed by GO. Batches that are only whitespace are
                // skipped.
                foreach (var batch in schema.Split(new[] { "\nGO" }, StringSplitOptions.None).Where(b => b.Trim().Length > 0))
                    new SqlCommand(batch, conn).ExecuteNonQuery();
            }
        }

        void Admin(string sql)
        {
            using (var conn = new SqlConnection(adminConnection))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            // Pooled connections to the test database are closed first, since SQL Server refuses
            // to drop a database that is in use.
            SqlConnection.ClearAllPools();
            Admin("DROP DATABASE " + database);
            Directory.Delete(Dir, true);
        }
    }

    public class SyncTests : IClassFixture<SyncFixture>
    {
        readonly SyncFixture fixture;

        public SyncTests(SyncFixture fixture)
        {
            this.fixture = fixture;
            // Only database rows are cleared; items made in the mail store stay for the fixture's
            // lifetime.
            Exec("DELETE FROM dbo.ConversationComments; DELETE FROM dbo.Conversations; DELETE FROM dbo.SysVal; DELETE FROM dbo.UserResourceContact; DELETE FROM dbo.CalenderSyncResourceContactList; DELETE FROM dbo.Ress");
            // MaxFailedLogin is 3 and SystemIsClosed is 0 unless a test updates them.
            // MailServiceUrl points the service at the fixture's server.
            Exec("INSERT INTO dbo.SysVal (Number, Name, Value) VALUES (877, 'MaxFailedLogin', @p0), (878, 'MailServiceUrl', @p1), (900, 'SystemIsClosed', @p2)",
                "3", $"http://127.0.0.1:{fixture.Port}/", "0");
        }

        /// <summary>
        /// Gives the first column of the first row, or null when the batch returns no row.
        /// </summary>
        object Exec(string sql, params object[] args) => Row(sql, args)?[0];

        object[] Row(string sql, params object[] args)
        {
            using (var conn = new SqlConnection(fixture.ConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                // Arguments bind to @p0, @p1 and so on by position, so SQL may use one several
                // times. A null argument is sent as DBNull.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                using (var r = cmd.ExecuteReader())
                {
                    // Skips any leading results that have no columns, so the row read is the first
                    // from a result set that has columns.
                    while (r.FieldCount == 0 && r.NextResult()) { }
                    if (!r.Read()) return null;
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    return row;
                }
            }
        }

        /// <summary>
        /// The user name serves both as resource name and as import login. The SELECT returns the
        /// new RessID as an int.
        /// </summary>
        int AddAccount(string user, string password) => Convert.ToInt32(Exec(
            "INSERT INTO dbo.Ress (RessNavn, RessTypeID, CalendarImportUser, CalendarImportPassword, CalendarImportType, CalendarImportSyncAction, RessAktiv, CalenderImportLastSyncSuccessful, CalendarImportFailedLoginAttemptCount) " +
            "VALUES (@p0, 1, @p0, @p1, 2, 1, 1, 0, 0); SELECT CAST(SCOPE_IDENTITY() AS int)", user, password));

        void AddResource(int id, string name, int owner) => Exec(
            "INSERT INTO dbo.CalenderSyncResourceContactList (ResourceId, ResourceName, ResourceTypeId, Email, ResourceLastUpdated) VALUES (@p0, @p1, 1, @p2, @p3); " +
            "INSERT INTO dbo.UserResourceContact (UID, ResourceId) VALUES (@p4, @p0)", id, name, name.Replace(' ', '.') + "@example.org", new DateTime(2024, 1, 1), owner);

        Service Mailbox(string user) => new Service($"http://127.0.0.1:{fixture.Port}/EWS/Exchange.asmx", new NetworkCredential(user, "pw-" + user));

        /// <summary>
        /// The RessID goes in the wbRessIdProp extended property, which GetRessId reads back in
        /// Tags.
        /// </summary>
        static Contact Tagged(int ressId, string name)
        {
            var c = new Contact { DisplayName = name };
            c.ExtendedProperties.Add(new ExtendedProperty(Util.wbRessIdProp, ressId));
            return c;
        }

        /// <summary>
        /// Reads only the first 1000 folder items and keeps those that are Contact, so a plain Item
        /// is left out.
        /// </summary>
        static List<Contact> Contacts(Service box) => box.FindItem(StandardFolder.Contacts, new PropertyPathCollection(), null, new IndexedPageView(0, IndexBasePoint.Beginning, 1000)).Items.OfType<Contact>().ToList();

        /// <summary>
        /// Untagged contacts give no id above zero and are left out; duplicates stay, so {401, 401}
        /// shows two copies.
        /// </summary>
        static int[] Tags(Service box) => Contacts(box).Select(c => c.GetRessId()).Where(x => x > 0).OrderBy(x => x).ToArray();

        /// <summary>The account synced before, in an earlier run of the service, which stored the mailbox's sync state.</summary>
        void SyncedBefore(int account, Service box) => Exec("UPDATE dbo.Ress SET ContactSyncKey = @p0 WHERE RessID = @p1",
            box.SyncItems(StandardFolder.Contacts, new PropertyPathCollection(), null).State, account);

        /// <summary>A password encrypted as the product stores it: TripleDES (ECB) with the MD5 of the passphrase as key.</summary>
        static string Encrypted(string password)
        {
            // MD5 gives 16 bytes, which TripleDES takes as a two-part key.
            byte[] key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("DECRYPTION_KEY_PLACEHOLDER"));
            var des = new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB };
            byte[] plain = Encoding.UTF8.GetBytes(password);
            // With the default PKCS7 padding and 8-byte blocks, the 32-byte password encrypts to
            // 40 bytes, that is 56 base64 characters.
            return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }

        /// <summary>Passes with the server answering one operation as busy.</summary>
        void RunServiceWhileBusy(string operation)
        {
            fixture.Server.BusyOperation = operation;
            // Reset in finally so a failing pass doesn't leave the shared server busy for later
            // tests.
            try { RunService(); } finally { fixture.Server.BusyOperation = null; }
        }

        /// <summary>Passes of the service as its start runs them: the loop of Program, in this one process.</summary>
        void RunService(int passes = 1) => Program.Serve(new Engine { Log = LogManager.GetLogger(typeof(Engine)) }, fixture.ConnectionString, 0, passes);

        [Fact]
        public void PassesMakeTheMailboxMatchTheDatabase()
        {
            int anna = AddAccount("anna", "pw-anna");
            AddResource(101, "Ann Smith", anna);
            AddResource(102, "Bob Jones", anna);
            AddResource(103, "Cy Brown", anna);
            var box = Mailbox("anna");
            box.CreateItem(new Contact { DisplayName = "Private" });
            box.CreateItem(Tagged(999, "Stale"));
            // A second account on its first sync rebuilds its tagged contacts too.
            Exec("INSERT INTO dbo.UserResourceContact (UID, ResourceId) VALUES (@p0, 101)", AddAccount("dan", "pw-dan"));
            Mailbox("dan").CreateItem(Tagged(101, "Old name"));

            RunService();
            // One pass adds 101 to 103, deletes the 999 contact that no resource matches and keeps
            // the untagged Private contact.
            Assert.Equal(new[] { 101, 102, 103 }, Tags(box));
            Assert.Equal("Ann Smith", Contacts(Mailbox("dan")).Single().DisplayName);
            Assert.Contains(Contacts(box), c => c.DisplayName == "Private");
            string key = (string)Exec("SELECT ContactSyncKey FROM dbo.Ress WHERE RessID = @p0", anna);
            Assert.False(string.IsNullOrEmpty(key));

            // A later ResourceLastUpdated marks 102 as changed. Removing the link of 103 makes its
            // contact stale, and 521 adds a second copy of 101.
            Exec("UPDATE dbo.CalenderSyncResourceContactList SET ResourceName = @p0, ResourceLastUpdated = @p1 WHERE ResourceId = 102", "Bob Jones-Hall", DateTime.Now.AddHours(1));
            Exec("DELETE FROM dbo.UserResourceContact WHERE ResourceId = 103");
            box.CreateItem(Tagged(101, "Ann Smith"));
            // A contact group, an item that is no contact, changes in the folder too.
            box.CreateItem(new Item { DisplayName = "Team" });
            // The running service sees that copy once a pass has created a contact (104) and reloaded the mailbox.
            AddResource(104, "Di Moss", anna);

            RunService(2);
            Assert.Equal(new[] { 101, 102, 104 }, Tags(box));
            Assert.Equal("Bob Jones-Hall", Contacts(box).Single(c => c.GetRessId() == 102).DisplayName);
            // Passes that change the folder store a new sync key.
            Assert.NotEqual(key, (string)Exec("SELECT ContactSyncKey FROM dbo.Ress WHERE RessID = @p0", anna));

            // An update whose read-back fails keeps its contact cached, so the next pass adds no second copy.
            Exec("UPDATE dbo.CalenderSyncResourceContactList SET ResourceLastUpdated = @p0 WHERE ResourceId = 101", DateTime.Now.AddHours(2));
            // The pass updates 101 while GetItem answers busy; the plain pass after it must not
            // add another 101.
            RunServiceWhileBusy("GetItem");
            RunService();
            Assert.Equal(new[] { 101, 102, 104 }, Tags(box));
        }

        [Fact]
        public void DuplicatesAreRemovedWhereverTheyLieAndAFailedDeleteAddsNoCopy()
        {
            int fay = AddAccount("fay", "pw-fay");
            AddResource(401, "Fay Hill", fay);
            var fayBox = Mailbox("fay");
            fayBox.CreateItem(new ItemCollection { Tagged(401, "Fay Hill"), Tagged(401, "Fay Hill") });
            SyncedBefore(fay, fayBox);
            // With DeleteItem busy neither copy goes away, and the pass must not add a third copy
            // either.
            RunServiceWhileBusy("DeleteItem");
            Assert.Equal(new[] { 401, 401 }, Tags(fayBox));

            // Copies that lie past the first 1000 contacts.
            int gus = AddAccount("gus", "pw-gus");
            AddResource(402, "Gil Park", gus);
            var gusBox = Mailbox("gus");
            var items = new ItemCollection();
            // 1000 tags, 5000 to 5999, made before the two copies of 402, put those copies past
            // the first 1000 contacts. None of those tags has a resource, so the pass deletes
            // them.
            items.AddRange(Enumerable.Range(5000, 1000).Select(i => Tagged(i, "Gone")));
            items.Add(Tagged(402, "Gil Park"));
            items.Add(Tagged(402, "Gil Park"));
            gusBox.CreateItem(items);
            SyncedBefore(gus, gusBox);
            RunService();
            // The pass without a busy operation removes fay's extra copy too.
            Assert.Equal(new[] { 401 }, Tags(fayBox));
            Assert.Equal(new[] { 402 }, Tags(gusBox));
        }

        [Fact]
        public void WrongPasswordCountsFailedLoginsAndAtTheLimitWritesNoticeAndStopsSync()
        {
            Exec("UPDATE dbo.SysVal SET Value = '2' WHERE Number = 877");
            int bo = AddAccount("bo", "not-the-password");
            // The right password stored encrypted, its plain form being base64 of whole cipher blocks.
            int hal = AddAccount("hal", Encrypted("7fxhpa8j84ei51etwklkzxp789v2i7mr"));
            // A server that can't be reached is reported, and counts no failed login.
            int ivy = AddAccount("ivy", "pw-ivy");
            Exec("UPDATE dbo.Ress SET CalenderSyncServerURL = 'http://127.0.0.1:1/' WHERE RessID = @p0", ivy);
            // Gives "failed count/sync action/notices", where notices counts conversations with
            // the max-failed-login code for that account.
            Func<int, string> state = id => string.Join("/", Row("SELECT r.CalendarImportFailedLoginAttemptCount, r.CalendarImportSyncAction, " +
                "(SELECT COUNT(*) FROM dbo.Conversations c WHERE c.UID = r.RessID AND c.CodeComment = 'ContactSyncMaxFailedLoginAttempt') FROM dbo.Ress r WHERE r.RessID = @p0", id));

            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured to check the unreachable server is reported. Console.Out
            // is restored in finally.
            Console.SetOut(output);
            try { RunService(); } finally { Console.SetOut(console); }
            // The first pass gives bo 1 failed login under the limit of 2. hal's encrypted
            // password logs in, and ivy's unreachable server counts no failure.
            Assert.Equal("1/1/0", state(bo));
            Assert.Equal("0/1/0", state(hal));
            Assert.Equal("0/1/0", state(ivy));
            Assert.Contains("ConnectFailure", output.ToString());
            RunService();
            // The second failure reaches the limit: the sync action becomes 0 and one notice is
            // written.
            Assert.Equal("2/0/1", state(bo));
        }

        [Fact]
        public void NothingIsSyncedWhileTheSystemIsClosed()
        {
            Exec("UPDATE dbo.SysVal SET Value = '1' WHERE Name = 'SystemIsClosed'");
            int cy = AddAccount("cy", "pw-cy");
            AddResource(201, "Dee Lane", cy);
            var box = Mailbox("cy");
            box.CreateItem(Tagged(999, "Stale"));

            RunService();
            // While the system is closed, the stale 999 contact stays and no sync key is stored.
            Assert.Equal(new[] { 999 }, Tags(box));
            Assert.Equal(DBNull.Value, Exec("SELECT ContactSyncKey FROM dbo.Ress WHERE RessID = @p0", cy));
        }

        [Fact]
        public void ARenameInTheMailboxIsOverwrittenByALaterPassOfTheSameProcess()
        {
            AddResource(301, "Eve Ward", AddAccount("eve", "pw-eve"));
            var box = Mailbox("eve");
            RunService();
            var props = new PropertyCollection { new Property(ItemPropertyPath.DisplayName, "Renamed") };
            // Renames the one contact in the mailbox after the first pass has created it.
            // ResourceLastUpdated stays as it was.
            box.UpdateItem(Contacts(box).Single().ItemId, props, ConflictResolution.AlwaysOverwrite);

            RunService(2);
            // Two further passes in one process still restore the database name.
            Assert.Equal("Eve Ward", Contacts(box).Single().DisplayName);
        }
    }
}
