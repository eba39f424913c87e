/*
 * Exercises Updater's update check, install and download-folder cleanup, using installers laid out
 * in a temporary folder or served by a local HTTP listener. Each test gets its own uniquely named
 * folder, which Dispose deletes with everything in it. The tests name installer files
 * Name_major_minor_patch.exe and assert which version and path CheckForUpdate stores on the
 * source. The PerformUpdate tests subscribe to the static ApplicationCanBeShutDown event and wait
 * for it. They then read the .args file written by a compiled stub installer to see the command
 * line it received. The event is static, so handlers are removed in finally blocks and later tests
 * do not see them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FenriLin;
using Microsoft.CSharp;
using Xunit;

namespace FenriLin.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets a fresh
        /// folder name.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "fenrilin-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests() => Directory.CreateDirectory(root);

        /// <summary>
        /// xUnit creates a new instance for each test, so this recursive delete runs after every
        /// test.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);

        // A tiny managed installer that writes its arguments next to itself.
        string MakeInstaller(string dir, string name)
        {
            // CodeDom compiles the source into a real executable so that PerformUpdate has
            // something to launch. Asserting no compile errors makes a broken stub fail here
            // instead of in WaitForArgs' 20-second wait.
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // The stub joins its arguments with spaces and writes them to its own path plus
            // ".args", so WaitForArgs can find them from the installer path alone.
            var code = "class P { static void Main(string[] a) { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".args\", string.Join(\" \", a)); } }";
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = path }, code);
            Assert.False(result.Errors.HasErrors);
            return path;
        }

        static string WaitForArgs(string installer)
        {
            // The installer runs as a separate process, so this polls up to 200 times at 100 ms,
            // about 20 seconds. If the file never appears, ReadAllText throws
            // FileNotFoundException and the test fails.
            for (var i = 0; i < 200 && !File.Exists(installer + ".args"); i++) Thread.Sleep(100);
            // The extra pause gives the stub time to finish writing after the file first appears,
            // so a half-written file is not read.
            Thread.Sleep(200);
            return File.ReadAllText(installer + ".args");
        }

        /// <summary>
        /// A source for software "Soft" at the given version whose local search folder is the test
        /// root; no remote path is set.
        /// </summary>
        SoftwareUpdateSource Local(string version) =>
            new SoftwareUpdateSource { SoftwareName = "Soft", SoftwareVersion = version, LocalPath = root };

        [Fact]
        public void LocalCheckPicksNewestAboveCurrentInSubFolders()
        {
            // Other_9_0_0 has the highest version but the wrong name, so it must be ignored.
            // Soft_1_2_0 is below the current 1.5.0. Soft_2_0_1, which must win, lies only in a
            // sub folder, so the search has to go below the root.
            foreach (var n in new[] { "Soft_1_2_0.exe", "Soft_1_10_0.exe", "Other_9_0_0.exe" }) File.WriteAllText(Path.Combine(root, n), "");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "sub", "Soft_2_0_1.exe"), "");
            var source = Local("1.5.0");

            Updater.CheckForUpdate(new List<SoftwareUpdateSource> { source });

            Assert.Equal("2.0.1", source.UpdateVersion);
            // UpdatePath holds a URI string, so it is turned back into a local path before
            // comparing.
            Assert.Equal(Path.Combine(root, "sub", "Soft_2_0_1.exe"), new Uri(source.UpdatePath).LocalPath);
            Assert.True(source.IsUpdateAvailable);
        }

        [Fact]
        public void NothingNewerLeavesUpdatePathNull()
        {
            File.WriteAllText(Path.Combine(root, "Soft_1_2_0.exe"), "");
            var current = Local("1.2.0");
            // A local folder that does not exist must not throw; that source simply gets no
            // update.
            var noFolder = new SoftwareUpdateSource { SoftwareName = "Soft", SoftwareVersion = "1.0.0", LocalPath = Path.Combine(root, "missing") };

            // The only installer has the same version as current (1.2.0), so an equal version must
            // not count as newer.
            Updater.CheckForUpdate(new List<SoftwareUpdateSource> { current, noFolder });

            Assert.Null(current.UpdatePath);
            Assert.Null(noFolder.UpdatePath);
            Assert.False(current.IsUpdateAvailable);
        }

        [Fact]
        public void LocalUpdateStartsInstallerWithDirAndRaisesShutDown()
        {
            // The stub is named as version 1.3.0, above the 1.0.0 the source reports, so the check
            // selects it.
            var installer = MakeInstaller(root, "Soft_1_3_0.exe");
            var source = Local("1.0.0");
            Updater.CheckForUpdate(source);
            // A wait handle with a 10-second timeout works whichever thread raises the event, and
            // it fails the test instead of hanging if the event never comes.
            var raised = new ManualResetEventSlim();
            EventHandler handler = (s, e) => raised.Set();
            Updater.ApplicationCanBeShutDown += handler;
            try
            {
                // A null progress handler is passed; a local update has nothing to download.
                Updater.PerformUpdate(source, null);
                Assert.True(raised.Wait(10000));
            }
            finally { Updater.ApplicationCanBeShutDown -= handler; }

            // The installer must receive exactly one argument: /DIR= followed by this process's
            // base directory.
            Assert.Equal("/DIR=" + AppDomain.CurrentDomain.BaseDirectory, WaitForArgs(installer));
        }

        [Fact]
        public void RemoteCheckAndUpdateDownloadFromListing()
        {
            // The served folder holds the 3.1.0 stub and an empty 2.0.0 file. Serve's listing also
            // links a notes.txt, which does not match the name pattern.
            var served = Path.Combine(root, "served");
            MakeInstaller(served, "Soft_3_1_0.exe");
            File.WriteAllText(Path.Combine(served, "Soft_2_0_0.exe"), "");
            // FreePort asks the OS for a loopback port that is unused at that moment.
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/updates/");
            listener.Start();
            // A background thread does not keep the test process alive if Serve is still blocked.
            var serving = new Thread(() => Serve(listener, served)) { IsBackground = true };
            serving.Start();
            try
            {
                // The current version "2.5" has only two parts. LocalPath points at a missing
                // folder, so only the remote listing can supply the update.
                var source = new SoftwareUpdateSource
                {
                    SoftwareName = "Soft", SoftwareVersion = "2.5", LocalPath = Path.Combine(root, "none"),
                    RemotePath = $"http://127.0.0.1:{port}/updates/", DownloadPath = Path.Combine(root, "download")
                };
                Updater.CheckForUpdate(source);
                Assert.Equal("3.1.0", source.UpdateVersion);
                // The href in the listing is relative, so UpdatePath must be it resolved against
                // RemotePath.
                Assert.Equal($"http://127.0.0.1:{port}/updates/Soft_3_1_0.exe", source.UpdatePath);

                var progress = 0;
                var raised = new ManualResetEventSlim();
                EventHandler handler = (s, e) => raised.Set();
                Updater.ApplicationCanBeShutDown += handler;
                try
                {
                    // The handler counts progress events, and the test then requires at least one.
                    Updater.PerformUpdate(source, (s, e) => progress++);
                    Assert.True(raised.Wait(20000));
                }
                finally { Updater.ApplicationCanBeShutDown -= handler; }

                // The installer is downloaded into DownloadPath under its own file name, and this
                // copy is the one that runs and writes .args.
                var downloaded = Path.Combine(source.DownloadPath, "Soft_3_1_0.exe");
                Assert.True(progress > 0);
                Assert.StartsWith("/DIR=", WaitForArgs(downloaded));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void CleanupDeletesOnlyThisSoftwaresInstallers()
        {
            var download = Path.Combine(root, "download");
            Directory.CreateDirectory(download);
            // Only Soft's installers may go. Other_1_0_0.exe belongs to another software name, and
            // Soft.txt is not an .exe installer.
            foreach (var n in new[] { "Soft_1_0_0.exe", "Soft_2_0_0.exe", "Other_1_0_0.exe", "Soft.txt" }) File.WriteAllText(Path.Combine(download, n), "");

            Updater.CleanupDownloadFolder(new List<SoftwareUpdateSource> { new SoftwareUpdateSource { SoftwareName = "Soft", DownloadPath = download } });

            // Sorting with an ordinal comparer makes the comparison independent of the order
            // GetFiles returns.
            Assert.Equal(new[] { "Other_1_0_0.exe", "Soft.txt" }, Directory.GetFiles(download).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
        }

        static int FreePort()
        {
            // Binding port 0 lets the OS assign a free port. The listener is stopped at once so
            // that HttpListener can bind that port afterwards.
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Serve(HttpListener listener, string dir)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is stopped, which ends the loop and the
                // thread.
                try { ctx = listener.GetContext(); } catch { return; }
                var name = Path.GetFileName(ctx.Request.Url.AbsolutePath);
                var links = Directory.GetFiles(dir).Select(f => $"<a href=\"{Path.GetFileName(f)}\">{Path.GetFileName(f)}</a>");
                // An empty file name means the folder itself was requested, which is answered with
                // an HTML page of links. Any other name is served as that file's bytes.
                var body = name.Length == 0
                    ? Encoding.UTF8.GetBytes("<a href=\"notes.txt\">notes</a> | " + string.Join(" | ", links))
                    : File.ReadAllBytes(Path.Combine(dir, name));
                ctx.Response.ContentLength64 = body.Length;
                // HEAD requests get the Content-Length but no body.
                if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
