/*
 * Tests local helpers that need no database. They cover command-line parameters, the connection
 * string control, site offline switching and folder copy, delete and lock checks. They also cover
 * image crop and resize, log4net message events, Workbook file errors, web download, zipping and
 * web.config rewriting. Each file test works in its own folder from NewDir and deletes it at the
 * end. LoopbackServer gives the download test a real HTTP endpoint on a free local port, and a
 * background thread serves whatever text the handler returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using WorkBook;
using WorkBook.CommandLine;
using WorkBook.Dialogs;
using WorkBook.Log4net;
using WorkBook.Update;
using Xunit;

namespace WorkBook.Tests
{
    public class LocalJobTests
    {
        /// <summary>
        /// A GUID-named folder under temp, so tests never share files.
        /// </summary>
        static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "wbt" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ParametersDefineReadAndHelp()
        {
            var p = new ParameterHelper();
            p.AddParamter("port", "Port to use", typeof(int), 80);
            p.AddParamter("name", "Site name", typeof(string));
            // Parameter names match case-insensitively: PORT sets port, overriding its default of
            // 80.
            p.SetParamterValue("PORT", "8080");
            Assert.Equal(8080, p.GetParamter<int>("port"));
            // An unset parameter without a default reads as null, and an unknown one reads as
            // default(T). Setting an unknown parameter throws, and a value that does not parse as
            // the declared type throws FormatException.
            Assert.Null(p.GetParamter<string>("name"));
            Assert.Equal(0, p.GetParamter<int>("missing"));
            Assert.Throws<InvalidOperationException>(() => p.SetParamterValue("missing", "1"));
            Assert.Throws<FormatException>(() => p.SetParamterValue("port", "eighty"));
            var output = new StringWriter();
            var old = Console.Out;
            // Help text goes to Console.Out, which is swapped for a writer and restored in finally
            // even if printing throws.
            Console.SetOut(output);
            try { p.PrintConsoleHelpText(); } finally { Console.SetOut(old); }
            // Each help line shows the name, the type name, two tabs and the description.
            Assert.Contains("port = Int32 \t\tPort to use", output.ToString());
            Assert.Contains("name = String \t\tSite name", output.ToString());
        }

        [Fact]
        public void ConnectionStringControlRoundTrips()
        {
            using (var control = new ConnectionStringBuilderUserControl())
            {
                var seen = new List<string>();
                // Each change to the property raises ConnectionStringChanged, and the last event
                // must carry the final string.
                control.ConnectionStringChanged += (s, e) => seen.Add(e.ConnectionString);
                control.ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=WorkBook;User ID=sa;Password=secret";
                var read = new SqlConnectionStringBuilder(control.ConnectionString);
                Assert.Equal("127.0.0.1,1433", read.DataSource);
                Assert.Equal("WorkBook", read.InitialCatalog);
                Assert.Equal("sa", read.UserID);
                Assert.Equal("secret", read.Password);
                Assert.False(read.IntegratedSecurity);
                Assert.NotEmpty(seen);
                Assert.Equal(control.ConnectionString, seen.Last());

                // Switching to integrated security must clear the user and the password, so both
                // read as empty.
                control.ConnectionString = "Data Source=db2;Initial Catalog=Other;Integrated Security=True";
                read = new SqlConnectionStringBuilder(control.ConnectionString);
                Assert.Equal("db2", read.DataSource);
                Assert.True(read.IntegratedSecurity);
                Assert.Equal("", read.UserID + read.Password);
            }
        }

        [Fact]
        public void SiteGoesOfflineAndOnline()
        {
            var dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "app_online.htm"), "down");
            // Going offline renames app_online.htm to app_offline.htm and keeps its content.
            FileHandling.SetAppOnline(false, dir);
            Assert.True(File.Exists(Path.Combine(dir, "app_offline.htm")));
            Assert.False(File.Exists(Path.Combine(dir, "app_online.htm")));
            // Going online renames the file back. A second call while already online leaves
            // app_online.htm in place.
            FileHandling.SetAppOnline(true, dir);
            Assert.Equal("down", File.ReadAllText(Path.Combine(dir, "app_online.htm")));
            Assert.False(File.Exists(Path.Combine(dir, "app_offline.htm")));
            FileHandling.SetAppOnline(true, dir);
            Assert.True(File.Exists(Path.Combine(dir, "app_online.htm")));
            Assert.Throws<ArgumentNullException>(() => FileHandling.SetAppOnline(true, null));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FoldersAreCopiedAndDeleted()
        {
            var from = NewDir();
            var to = NewDir();
            Directory.CreateDirectory(Path.Combine(from, "a", "b"));
            File.WriteAllText(Path.Combine(from, "root.txt"), "r");
            File.WriteAllText(Path.Combine(from, "a", "b", "deep.txt"), "d");
            // Copies recursively. The relative paths, after stripping each root, must match in the
            // same order.
            FileHandling.CopyFilesAndDirectorysInDirectory(from, to);
            Assert.Equal(FileHandling.GetFilesRecursive(from).Select(x => x.Substring(from.Length)), FileHandling.GetFilesRecursive(to).Select(x => x.Substring(to.Length)));
            Assert.Equal("d", File.ReadAllText(Path.Combine(to, "a", "b", "deep.txt")));
            FileHandling.DeleteDirectoryWithContend(to);
            // A second delete of a folder that is already gone must not throw.
            FileHandling.DeleteDirectoryWithContend(to);
            Assert.False(Directory.Exists(to));
            // Both backslash and slash count as path separators.
            Assert.Equal("c.txt", FileHandling.Getfilename(@"C:\a\b/c.txt"));
            Environment.SetEnvironmentVariable("WBTEST(X86)", "C:\\$1 Files");
            // The variable is looked up with different case and a name containing parentheses. The
            // $1 in its value must appear literally, not as a regex group reference.
            Assert.Equal("in C:\\$1 Files", FileHandling.ReplaceCmdLikeVars("in %wbtest(x86)%"));
            Directory.Delete(from, true);
        }

        [Fact]
        public void LockedFileIsReported()
        {
            var dir = NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            var file = Path.Combine(dir, "sub", "locked.txt");
            File.WriteAllText(file, "x");
            string found;
            // found stays null when nothing is locked, and the search reaches files in subfolders.
            Assert.False(FileHandling.AnyFilesLocked(dir, out found));
            Assert.Null(found);
            // The file is held with FileShare.None during the check, and found reports its full
            // path.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.True(FileHandling.AnyFilesLocked(dir, out found));
            Assert.Equal(file, found);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ImagesCropAndResizeWithinBounds()
        {
            using (var img = new Bitmap(800, 600))
            {
                using (var g = Graphics.FromImage(img)) g.FillRectangle(Brushes.Red, 100, 100, 50, 50);
                // The crop starts at the red square's corner, so its pixel 25,20 is source pixel
                // 125,120, inside the 50x50 square.
                using (var crop = ImageManipulation.cropImage(img, new Rectangle(100, 100, 50, 40)))
                {
                    Assert.Equal(new Size(50, 40), crop.Size);
                    Assert.Equal(Color.Red.ToArgb(), ((Bitmap)crop).GetPixel(25, 20).ToArgb());
                }
                // A rectangle reaching past the 800-pixel width, 780 + 50, throws.
                Assert.ThrowsAny<Exception>(() => ImageManipulation.cropImage(img, new Rectangle(780, 0, 50, 50)));
                // Resizing keeps the aspect ratio inside the box: min(400/800, 400/600) = 0.5
                // gives 400x300.
                using (var small = ImageManipulation.ResizeImage(img, new Size(400, 400))) Assert.Equal(new Size(400, 300), small.Size);
                Assert.ThrowsAny<ArgumentException>(() => ImageManipulation.ResizeImage(img, new Size(400, 0)));
            }
        }

        [Fact]
        public void LogEventsAreRaisedFromLevel()
        {
            // Only events at Warn or above are raised. They arrive asynchronously, so the test
            // polls for up to 40 × 100 ms.
            var raiser = new LogEventRaiser { LogLevel = log4net.Core.Level.Warn };
            var messages = new List<string>();
            raiser.LogMessage += (s, e) => { lock (messages) messages.Add(e.Message); };
            var log = log4net.LogManager.GetLogger("LogEventTest");
            // The raiser's hash code tags each message, so events from other raisers or tests
            // cannot satisfy the checks.
            log.Warn("warned " + raiser.GetHashCode());
            log.Info("informed " + raiser.GetHashCode());
            for (int i = 0; i < 40 && !messages.Contains("warned " + raiser.GetHashCode()); i++) Thread.Sleep(100);
            Assert.Contains("warned " + raiser.GetHashCode(), messages);
            Assert.DoesNotContain("informed " + raiser.GetHashCode(), messages);

            // Messages logged while a tick still raises the earlier ones (a handler taking a millisecond each) all arrive.
            var tag = "burst " + raiser.GetHashCode() + " ";
            raiser.LogMessage += (s, e) => { if (e.Message.StartsWith(tag)) Thread.Sleep(1); };
            // Logs 2500 warnings about one per millisecond, while the second handler sleeps a
            // millisecond per message. The test then polls for up to ten seconds for all of them
            // to arrive.
            for (int i = 0; i < 2500; i++) { log.Warn(tag + i); Thread.Sleep(1); }
            Func<int> arrived = () => { lock (messages) return messages.Count(x => x.StartsWith(tag)); };
            for (int i = 0; i < 100 && arrived() < 2500; i++) Thread.Sleep(100);
            Assert.Equal(2500, arrived());
        }

        [Fact]
        public void FrontendThatCannotBeReadReportsItself()
        {
            // The path is in a fresh empty folder, so the file does not exist, and the exception
            // message must name it.
            var ex = Assert.ThrowsAny<Exception>(() => Workbook.GetConnectionStringFromWorkBookFile(Path.Combine(NewDir(), "workbook.mde")));
            Assert.Contains("workbook.mde", ex.Message);
        }

        [Fact]
        public void DownloadsAndPagesFromLoopback()
        {
            // The handler answers /file.txt with content and every other path with 404 and a body.
            using (var server = new LoopbackServer(ctx =>
            {
                if (ctx.Request.Url.AbsolutePath == "/file.txt") return "content";
                ctx.Response.StatusCode = 404;
                return "missing";
            }))
            {
                var target = Path.GetTempFileName();
                Assert.True(Web.DownloadFile(server.Url + "file.txt", target));
                Assert.Equal("content", File.ReadAllText(target));
                // GetTempFileName has already created the target. A download that gets 404 returns
                // false and leaves no file behind.
                Assert.False(Web.DownloadFile(server.Url + "none.txt", target));
                Assert.False(File.Exists(target));
                Assert.Equal("content", Web.GetWebSiteHtml(server.Url + "file.txt"));
                // A 404 page yields an empty string, not the error body.
                Assert.Equal(string.Empty, Web.GetWebSiteHtml(server.Url + "none.txt"));
            }
        }

        [Fact]
        public void ZipRoundTripWithFolderFilter()
        {
            var dir = NewDir();
            var a = Path.Combine(dir, "a.txt");
            var b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "alpha");
            File.WriteAllText(b, "beta");
            var zip = Path.Combine(dir, "pack.zip");
            // The second AddFileToZip adds to the existing archive, so both files are extracted.
            Zip.AddFileToZip(a, zip);
            Zip.AddFileToZip(b, zip);
            Zip.UnZip(zip, Path.Combine(dir, "out"));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "out", "b.txt")));

            var tree = Path.Combine(dir, "tree");
            Directory.CreateDirectory(Path.Combine(tree, "bin"));
            Directory.CreateDirectory(Path.Combine(tree, "logs"));
            File.WriteAllText(Path.Combine(tree, "bin", "x.dll"), "x");
            File.WriteAllText(Path.Combine(tree, "logs", "y.log"), "y");
            var treeZip = Path.Combine(dir, "tree.zip");
            // FastZip stores the tree recursively with no filter, keeping the bin and logs
            // prefixes in the entry names.
            new FastZip().CreateZip(treeZip, tree, true, null);
            // The regex is matched against entry names, so only entries starting with bin are
            // extracted.
            Zip.UnZip(treeZip, Path.Combine(dir, "filtered"), "^bin");
            Assert.True(File.Exists(Path.Combine(dir, "filtered", "bin", "x.dll")));
            Assert.False(File.Exists(Path.Combine(dir, "filtered", "logs", "y.log")));
            Assert.ThrowsAny<Exception>(() => Zip.UnZip(Path.Combine(dir, "none.zip"), dir));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WebConfigsAreUpdated()
        {
            var dir = NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "api"));
            File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration><connectionStrings><add name=\"WB\" connectionString=\"old\" /></connectionStrings><system.web><compilation debug=\"false\" /></system.web></configuration>");
            File.WriteAllText(Path.Combine(dir, "api", "web.config"), "<configuration><connectionStrings><add name=\"WB\" connectionString=\"old\" /></connectionStrings></configuration>");
            string decryption = null, validation = "AB";
            // A null decryption key is generated, 48 characters long, while the supplied
            // validation key is kept. Both files, including the one in api, get the connection
            // string and a machineKey; the machineKey is created even where system.web did not
            // exist.
            WebSiteCommon.UpdateWebConfigs(dir, "Data Source=127.0.0.1;Initial Catalog=WB;Integrated Security=True", false, ref decryption, ref validation);
            Assert.Equal(48, decryption.Length);
            Assert.Equal("AB", validation);
            foreach (var file in new[] { Path.Combine(dir, "web.config"), Path.Combine(dir, "api", "web.config") })
            {
                var doc = new XmlDocument();
                doc.Load(file);
                Assert.Equal("Data Source=127.0.0.1;Initial Catalog=WB;Integrated Security=True", doc.SelectSingleNode("//connectionStrings/add/@connectionString").Value);
                Assert.Equal(decryption, doc.SelectSingleNode("/configuration/system.web/machineKey/@decryptionKey").Value);
            }

            // Points the compilation tempDirectory at a folder ending in WBATF plus the site
            // folder's name, and creates that folder.
            WebSiteCommon.UpdateWebConfigAfterCopy(dir);
            var root = new XmlDocument();
            root.Load(Path.Combine(dir, "web.config"));
            var temp = root.SelectSingleNode("//compilation/@tempDirectory").Value;
            Assert.EndsWith(Path.Combine("WBATF", Path.GetFileName(dir)), temp);
            Assert.True(Directory.Exists(temp));

            // Adds ConfiguredForHTTPS with the value True when no such key exists. A missing
            // folder throws a plain Exception.
            WebSiteCommon.SetClientSSLForReverseProxy(dir);
            root.Load(Path.Combine(dir, "web.config"));
            Assert.Equal("True", root.SelectSingleNode("//appSettings/add[@key='ConfiguredForHTTPS']/@value").Value);
            Assert.Throws<Exception>(() => WebSiteCommon.SetClientSSLForReverseProxy(Path.Combine(dir, "none")));

            // When the key already exists as false behind a clear element, its value is rewritten
            // to lowercase true.
            File.WriteAllText(Path.Combine(dir, "api", "web.config"),
                "<configuration><appSettings><clear /><add key=\"ConfiguredForHTTPS\" value=\"false\" /></appSettings></configuration>");
            WebSiteCommon.SetClientSSLForReverseProxy(Path.Combine(dir, "api"));
            root.Load(Path.Combine(dir, "api", "web.config"));
            Assert.Equal("true", root.SelectSingleNode("//appSettings/add[@key='ConfiguredForHTTPS']/@value").Value);
            Directory.Delete(dir, true);
        }
    }

    /// <summary>An HttpListener on a free loopback port answering with the handler's text.</summary>
    sealed class LoopbackServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<string> Cookies = new List<string>();

        public LoopbackServer(Func<HttpListenerContext, string> handler)
        {
            // A free port is found by binding a TcpListener to port 0 and releasing it, and
            // HttpListener then takes that port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The background thread serves requests one at a time. GetContext throws once Dispose
            // closes the listener, which ends the loop.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    // The Cookie header of every request is recorded, as an empty string when
                    // absent, under a lock because the list may be read from other threads.
                    lock (Cookies) Cookies.Add(ctx.Request.Headers["Cookie"] ?? "");
                    // The handler may set the status code before the body is written, and the body
                    // is its text encoded as UTF-8.
                    var body = System.Text.Encoding.UTF8.GetBytes(handler(ctx));
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }
}
